/*
 * Represents one phantom I/O point of a node, defined by its analog, input and raw flags, item
 * number, node and address, and turns it into one comma-separated row for the tag text. The
 * constructor sets display defaults, setLabel replaces them all at once, and buildTag picks one of
 * ten row layouts from those flags. buildTag stores the fields in CommaSeperatedTagInfo and sets
 * Name, plus bitLocation for discrete points. Raw rows fix most range and format fields, so of the
 * setLabel values only the label, the description and, for analog points, scaleAs reach them.
 */
using System;
using System.ComponentModel;

namespace DalsaNex
{
    public class PhantomTag
    {
        /// <summary>
        /// These values are fixed at construction. Together they choose the row layout in buildTag
        /// and form the tag name.
        /// </summary>
        private bool IsRaw;
        private bool IsAnalog;
        private bool IsInput;
        private int Node;
        private int itemNumber;

        public string readValue { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Only buildTag sets this, and only for discrete points; analog points keep the default of
        /// 0.
        /// </summary>
        public int bitLocation { get; set; }
        public string Name { get; set; }
        public string label { get; set; }
        public string desc { get; set; }
        public string dataTo { get; set; }
        public string dataFrom { get; set; }
        public string displayTo { get; set; }
        public string displayFrom { get; set; }
        public string On { get; set; }
        public string Off { get; set; }
        public string digitsBefore { get; set; }
        public string digitsAfter { get; set; }
        public string scaleAs { get; set; }
        public string Units { get; set; }
        /// <summary>
        /// Becomes true once setLabel has run; nothing in this class resets it.
        /// </summary>
        public bool LabelSet;
        /// <summary>
        /// Null until buildTag fills it. DataTagList joins it with commas into one row.
        /// </summary>
        public string[] CommaSeperatedTagInfo;

        /// <summary>
        /// Column names in the same order as the 24 fields of a discrete row from buildTag. For
        /// example, the fourth field, Bit Array Little-Endian, falls under FlagTreatAs, and the
        /// fifth, Bit n, under TakeBit.
        /// </summary>
        private string[] DiscreteCategories = 
         {"Name","Value","Extent", "FlagTreatAs","TakeBit","Manipulate","Access","Sim","OnWrite",
         "HasSP","Label","Desc","Class","FormType","Format / On","Format / Off", "ColType","Color / On",
         "Color / Off","Event1 / Mode","Event2 / Mode","Trigger1 / Mode","Trigger2 / Mode","Sec / Access"};

        /// <summary>
        /// Column names matching the 37 fields of an analog row by position. The 11th and 12th
        /// fields fall under DispMin and DispMax, and the 13th (500 for inputs, empty for outputs)
        /// falls under Sim.
        /// </summary>
        private string[] AnalogCategories = 
         {"Name","Value","Extent","Manipulate","TreatAs","Access","RdMode","ScaleTo",
         "DataMin","DataMax","DispMin","DispMax","Sim","OnWrite","HasSP", "Label","Desc","Class","FormType","LimitMin",
         "LimitMax","LimitType","Format / Radix","Format / Signed","Format / Before","Format / After",
         "Format / Leading","Format / Group","Format / Prefix","Format / Units","ColType",
         "Event1 / Mode","Event2 / Mode","Trigger1 / Mode","Trigger2 / Mode","QuickPlot / Mode",  "Sec / Access"};

        /// <summary>
        /// The defaults give a formatted analog point a data range of 0 to 10000, shown as 400 to
        /// 2000 with two digits before and after the point and units " mA". On and Off texts
        /// default to On and Off, and the label to Spare, until setLabel replaces them.
        /// </summary>
        public PhantomTag(bool israw, bool isanalog, bool isinput, int itemnum, int nodeNum, string address)
        {
            label = "Spare";
            this.desc = "";
            this.dataTo = "10000";
            this.dataFrom = "0";
            this.displayTo = "2000";
            this.displayFrom = "400";
            this.On = "On";
            this.Off = "Off";
            this.digitsBefore = "2";
            this.digitsAfter = "2";
            this.Units = " mA";
            IsRaw = israw;
            IsAnalog = isanalog;
            IsInput = isinput;
            itemNumber = itemnum;
            this.Address = address;
            this.Node = nodeNum;
            this.scaleAs = "Scale to Integer";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; none of the auto-properties here
        /// raise it themselves.
        /// </summary>
        public void OnPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Overwrites every display setting at once and sets LabelSet. Each range is passed as its
        /// from value then its to value, and the new values appear at the next buildTag call.
        /// </summary>
        public void setLabel(string newDesc, string newLab, 
            string datafrom, string datato, string displayfrom, string displayto, 
            string on, string off,
            string digitsBef, string digitsAft, string units, string scaleas)
        {
            this.desc = newDesc;
            this.label = newLab;
            this.dataFrom = datafrom;
            this.dataTo = datato;
            this.displayFrom = displayfrom;
            this.displayTo = displayto;
            this.On = on;
            this.Off = off;
            this.digitsBefore = digitsBef;
            this.digitsAfter = digitsAft;
            this.Units = units;
            this.LabelSet = true;
            this.scaleAs = scaleas;
        }

        public string[] buildTag()
        {
            string file;
            string Modbus;
            // Only the exact text Scale to Integer selects 400 and 2000 for raw analog rows; any
            // other scaleAs, including null, selects 4 and 20. These two values feed only the
            // DispMin and DispMax fields of raw rows.
            if (scaleAs == "Scale to Integer") 
            {
                file = "2000";
                Modbus = "400";
            }
            else
            {
                file = "20";
                Modbus = "4";
            }

            if (IsAnalog)
            {
                if (IsInput)
                {
                    // The local desc hides the field. The Desc column gets the AI.n prefix only
                    // when a description exists, so item 2 with description Flow gives AI.2 Flow,
                    // and otherwise the column stays empty. The Label column always carries AI.n
                    // plus the label.
                    string desc = "";
                    if (!string.IsNullOrEmpty(this.desc))
                    {
                        desc = "AI." + this.itemNumber + " " + this.desc;
                    }
                    if (IsRaw)
                    {
                        // Node 2, item 3 gives the name MIRINIA.IO.N2.AI3_UNF; the formatted row below
                        // ends in _FMT instead.
                        CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".AI" + this.itemNumber + "_UNF", 
                        "[MIRINIA." + this.Address + "]", "0", "None", "Default Integer", "Read Only", "", this.scaleAs,
                        "0", "10000",
                        Modbus,file, "500", "", "No", "AI." + this.itemNumber + " " + this.label, desc, "", "Numeric", "", "", "Automatic", "Decimal", 
                        "Soft Sign","2", "2", "None", "No", "", " mA", "General", "Disabled", "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };
                        this.Name = "MIRINIA.IO.N" + this.Node + ".AI" + this.itemNumber + "_UNF";
                    }
                    else
                    {
                        // Formatted rows take their ranges, digit counts and units from the
                        // settings. Raw rows fix them at 0 to 10000, two and two digits, and "
                        // mA".
                        CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".AI" + this.itemNumber + "_FMT", "[MIRINIA." + this.Address + "]", 
                        "0", "None", "Default Integer", "Read Only", "", this.scaleAs, this.dataFrom, this.dataTo, 
                        this.displayFrom, this.displayTo, "500", "", "No", 
                        "AI." + this.itemNumber + " " + this.label, desc, "", "Numeric", "", "", "Automatic", "Decimal", 
                        "Soft Sign", this.digitsBefore, this.digitsAfter, "None", "No", "", this.Units, "General", "Disabled", "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };
                        this.Name = "MIRINIA.IO.N" + this.Node + ".AI" + this.itemNumber + "_FMT";
                    }
                }
                else
                {
                    // Output rows mirror the input rows, except for the AO prefix and an empty Sim
                    // field where inputs have 500.
                    string desc = "";
                    if (!string.IsNullOrEmpty(this.desc))
                    {
                        desc = "AO." + this.itemNumber + " " + this.desc;
                    }
                    if (IsRaw)
                    {
                        CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".AO" + this.itemNumber + "_UNF", 
                        "[MIRINIA." + this.Address + "]", "0", "None", "Default Integer", "Read Only", "", this.scaleAs,
                        "0", "10000",
                        Modbus,file,"",
                        "", "No", "AO." + this.itemNumber + " " + this.label, desc, "", "Numeric", "", "", "Automatic", "Decimal", "Soft Sign",
                        "2", "2", "None", "No", "", " mA", "General", "Disabled",
                        "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };
                        this.Name = "MIRINIA.IO.N" + this.Node + ".AO" + this.itemNumber + "_UNF";
                    }
                    else
                    {
                        CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".AO" + this.itemNumber + "_FMT", "[MIRINIA." + this.Address + "]", 
                        "0", "None", "Default Integer", "Read Only", "", this.scaleAs, this.dataFrom, this.dataTo, 
                        this.displayFrom, this.displayTo,"","","No", "AO." + this.itemNumber + " " + this.label, desc, "", "Numeric", "", "", "Automatic", "Decimal", "Soft Sign",
                        this.digitsBefore, this.digitsAfter, "None", "No", "", this.Units, "General", "Disabled",
                        "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };
                        this.Name = "MIRINIA.IO.N" + this.Node + ".AO" + this.itemNumber + "_FMT";
                    }
                }
            }
            else
            {
                if (IsInput)
                {
                    string desc = "";
                    if (!string.IsNullOrEmpty(this.desc))
                    {
                        desc = "DI." + itemNumber + " " + this.desc;
                    }
                    // Discrete inputs 1 to 16 map to bits 0 to 15, so item 1 gives Bit 0 and item
                    // 16 gives Bit 15. Higher items restart at bit 0 from item 17, so item 20
                    // gives Bit 3. The same number goes into both the TakeBit field and
                    // bitLocation.
                    if (itemNumber <= 16)
                    {
                        if (IsRaw)
                        {
                            // Raw rows always show the literal On and Off texts, while formatted
                            // rows use the On and Off settings.
                            CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".DI" + this.itemNumber + "_UNF", "[MIRINIA." + this.Address + "]", "0", 
                        "Bit Array Little-Endian", "Bit " + (this.itemNumber - 1), "None", "Read Only", "", "", "No", 
                        "DI." + this.itemNumber + " " + this.label, desc, "", "Two-State", "On", "Off", "Two-State", "Lime on Black", "Red on Black", "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };

                            this.Name = "MIRINIA.IO.N" + Node + ".DI" + this.itemNumber + "_UNF";
                            this.bitLocation = this.itemNumber - 1;
                        }
                        else
                        {
                            CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".DI" + this.itemNumber + "_FMT", "[MIRINIA." + this.Address + "]", "0", 
                        "Bit Array Little-Endian", "Bit " + (this.itemNumber - 1), "None", "Read Only", "", "", "No", 
                        "DI." + this.itemNumber + " " + this.label, desc, "", "Two-State", this.On, this.Off, "Two-State", "Lime on Black", "Red on Black", "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };

                            this.Name = "MIRINIA.IO.N" + Node + ".DI" + this.itemNumber + "_FMT";
                            this.bitLocation = this.itemNumber - 1;
                        }
                    }
                    else
                    {
                        if (IsRaw)
                        {
                            CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".DI" + this.itemNumber + "_UNF", "[MIRINIA." + this.Address + "]", "0", 
                        "Bit Array Little-Endian", "Bit " + (this.itemNumber - 17), "None", "Read Only", "", "", "No", 
                        "DI." + this.itemNumber + " " + this.label, desc, "", "Two-State", "On", "Off", "Two-State", "Lime on Black", "Red on Black", "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };

                            this.Name = "MIRINIA.IO.N" + Node + ".DI" + this.itemNumber + "_UNF";
                            this.bitLocation = this.itemNumber - 17;
                        }
                        else
                        {
                            CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".DI" + this.itemNumber + "_FMT", "[MIRINIA." + this.Address + "]", "0", 
                        "Bit Array Little-Endian", "Bit " + (this.itemNumber - 17), "None", "Read Only", "", "", "No", 
                        "DI." + this.itemNumber + " " + this.label, desc, "", "Two-State", this.On, this.Off, "Two-State", "Lime on Black", "Red on Black", "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };

                            this.Name = "MIRINIA.IO.N" + Node + ".DI" + this.itemNumber + "_FMT";
                            this.bitLocation = this.itemNumber - 17;
                        }
                    }
                }
                else
                {
                    string desc = "";
                    if (!string.IsNullOrEmpty(this.desc))
                    {
                        desc = "RO." + itemNumber + " " + this.desc;
                    }
                    // Points on the RO branch sit four bits past their item number: item 1 gives
                    // Bit 5 and item 3 gives Bit 7, in both the TakeBit field and bitLocation.
                    if (IsRaw)
                    {
                        CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".RO" + this.itemNumber + "_UNF", "[MIRINIA." + this.Address + "]", "0", 
                        "Bit Array Little-Endian", "Bit " + (this.itemNumber + 4), "None", "Read Only", "", "", "No", 
                        "RO." + this.itemNumber + " " + this.label, desc, "", "Two-State", "On", "Off", "Two-State", "Lime on Black", "Red on Black", "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };

                        this.Name = "MIRINIA.IO.N" + Node + ".RO" + this.itemNumber + "_UNF";
                        this.bitLocation = this.itemNumber + 4;
                    }
                    else
                    {
                        CommaSeperatedTagInfo = new string[] { "MIRINIA.IO.N" + this.Node + ".RO" + this.itemNumber + "_FMT", "[MIRINIA." + this.Address + "]", "0", 
                        "Bit Array Little-Endian", "Bit " + (this.itemNumber + 4), "None", "Read Only", "", "", "No", 
                        "RO." + this.itemNumber + " " + this.label, desc, "", "Two-State", this.On, this.Off, "Two-State", "Lime on Black", "Red on Black", "Disabled", "Disabled", "Disabled", "Disabled", "Default for Object" };

                        this.Name = "MIRINIA.IO.N" + Node + ".RO" + this.itemNumber + "_FMT";
                        this.bitLocation = this.itemNumber + 4;
                    }
                }
            }
            // Returns the same array that CommaSeperatedTagInfo now holds, so changing the
            // returned array also changes the stored row.
            return CommaSeperatedTagInfo;
        }
    }
}
