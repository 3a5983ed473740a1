/*
 * A WPF dialog that creates or edits a data tag standing on one side of a designer connection, as
 * either a register (numeric or multistate) or a bit (coil). The first constructor builds a fresh
 * DataTag for a new connection: it picks the value type from whichever end is a Block, fills the
 * fields from tag defaults and the block's limits, and proposes the next free Modbus address. The
 * second constructor loads an existing tag. The OK handler writes the fields back, books the
 * Modbus address in the shared usedRegs or usedCoils map, resizes the tag item and closes with
 * DialogResult true only if the address was accepted. Import and export move the multistate table
 * to and from tab-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.IO;
using BelviLia;


namespace DalsaNex.Resources
{
    /// <summary>
    /// Interaction logic for DataTagPage.xaml
    /// </summary>
    public partial class DataTagPage : Window
    {
        /// <summary>
        /// Holds the connection passed to the new-tag constructor; the edit constructor leaves it
        /// empty.
        /// </summary>
        private List<Connection> thisConnections = new List<Connection>();
        /// <summary>
        /// Connectors whose connections get their source arrow set when the dialog is confirmed.
        /// The new-tag constructor fills it with the new connection's two ends; the edit
        /// constructor rebuilds it from the tag item.
        /// </summary>
        private List<Connector> connectors = new List<Connector>();
        /// <summary>
        /// Shared settings singleton; its node manager owns the Modbus address maps and the
        /// inheritance manager used on OK.
        /// </summary>
        private basic_settup bas = basic_settup.Instance;
        /// <summary>
        /// Number of multistate rows now on multistateGrid. It starts at 0 and is updated only by
        /// statesTB_TextChanged, which compares against it to decide whether to add or remove rows.
        /// </summary>
        private int previousNumberofStates;
        /// <summary>
        /// The tag being built or edited. Every field on the page reads from it on open and writes
        /// back to it on OK.
        /// </summary>
        public DataTag newDT;
        /// <summary>
        /// Set to newDT on OK, just before createTag runs, for callers to read after the dialog
        /// closes.
        /// </summary>
        public DataTag thispageTag;
        /// <summary>
        /// The designer item that stands for the tag, meaning the end of the connection that is not
        /// a Block. Its Modbus address is booked under this item, and OK resizes it to fit its
        /// text.
        /// </summary>
        private DesignerItem sinkBlocktoTag;
        /// <summary>
        /// Canvas that holds the tag item; OK copies its Node onto the tag.
        /// </summary>
        private DesignerCanvas dc;
        /// <summary>
        /// True when the block feeds the tag. It makes "Read and Write" available and marks the tag
        /// as not off-pageable on OK.
        /// </summary>
        private bool BlockInput;
        private string previousName;
        /// <summary>
        /// True only from the new-connection constructor. It tells OK to attach the finished tag
        /// and its value type to the tag item.
        /// </summary>
        private bool newConnection;
        /// <summary>
        /// Either "Bit" or "register". It is set only by the new-connection constructor and drives
        /// which group boxes are shown.
        /// </summary>
        public string valueType;

        //create new datatag from the block page
        public DataTagPage(DesignerItem sourceblock, MIRINIAItem inout, DesignerItem sinkblock, bool blockInput, Connection newConn)
        {
            // Both constructors parent the window to the settings singleton so it opens centred on
            // it.
            basic_settup bas = basic_settup.Instance;
            this.Owner = bas; ;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            // Handlers are wired before any field is filled. Setting statesTB.Text below therefore
            // builds the state rows at once, and setting formatTypeCB.SelectedIndex switches the
            // visible panel.
            formatTypeCB.SelectionChanged += new SelectionChangedEventHandler(formatTypeCB_SelectionChanged);
            statesTB.TextChanged += new TextChangedEventHandler(statesTB_TextChanged);
            thisConnections.Add(newConn);
            connectors.Add(newConn.Source);
            connectors.Add(newConn.Sink);
            // The canvas is taken from the source item's parent, so the source must be placed
            // directly on a DesignerCanvas or the cast fails.
            dc =(DesignerCanvas) sourceblock.Parent;
            // The value type comes from the block's input or output when either end is a Block.
            // When two tags are joined, it comes from the source item. Any valType other than
            // "Bit" counts as a register.
            if (sourceblock.itemType == "Block")
            {
                if (inout.valType == "Bit")
                {
                    valueType = "Bit";
                }
                else
                {
                    valueType = "register";
                }
            }
            else if (sinkblock.itemType == "Block")
            {
                if (inout.valType == "Bit")
                {
                    valueType = "Bit";
                }
                else
                {
                    valueType = "register";
                }
            }
            else//two datatags connected
            {
                if (sourceblock.valType == "Bit")
                {
                    valueType = "Bit";
                }
                else
                {
                    valueType = "register";
                }
            }
            // Creates the tag with default field values. The scaling, inheritance and multistate
            // checks below read those defaults.
            newDT = new DataTag(valueType,inout.valType);
            BlockInput = blockInput;
            if (valueType == "register")
            {
                registerfields1.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Visible;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Hidden;
                formatTypeCB.IsEnabled = true;
                formatTypeCB.SelectedIndex = 0;
                text1.Text = newDT.Name;
                previousName = newDT.Name;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                // A block feeding the tag makes it writable by default and selects index 1.
                // Otherwise "Read and Write" is taken out, so "Read Only" is the only choice, at
                // index 0.
                if (BlockInput)// source is a block
                {
                    if (!comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Add("Read and Write");
                    }
                    newDT.access = "Read and Write";
                    comboBox1.SelectedIndex = 1;
                }
                else
                {
                    if (comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Remove("Read and Write");
                    }
                    newDT.access = "Read Only";
                    comboBox1.SelectedIndex = 0;
                }
                // Maps the stored scaling text to the combo index. Any other text leaves scaleasCB
                // unchanged.
                switch (newDT.scaling)
                {
                    case "Do Not Scale":
                        scaleasCB.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        scaleasCB.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        scaleasCB.SelectedIndex = 2;
                        break;
                }
                //Data From - this value represents one or both Limit Values.
                if (newDT.thingsToInherit != null)
                {
                    if (newDT.thingsToInherit.ContainsKey("dataFrom"))
                    {
                        text3.Text = "Copied From : " + newDT.thingsToInherit["dataFrom"];
                        text3.IsEnabled = false;
                    }
                    else
                    {
                        text3.Text = newDT.dataFrom;
                    }
                    if (newDT.thingsToInherit.ContainsKey("dataTo"))
                    {
                        text4.Text = "Copied From : " + newDT.thingsToInherit["dataTo"];
                        text4.IsEnabled = false;
                    }
                    else
                    {
                        text4.Text = newDT.dataTo;
                    }
                    if (newDT.thingsToInherit.ContainsKey("displayFrom"))
                    {
                        text5.Text = "Copied From : " + newDT.thingsToInherit["displayFrom"];
                        text5.IsEnabled = false;
                    }
                    else
                    {
                        text5.Text = newDT.displayFrom;
                    }
                    if (newDT.thingsToInherit.ContainsKey("displayTo"))
                    {
                        text6.Text = "Copied From : " + newDT.thingsToInherit["displayTo"];
                        text6.IsEnabled = false;
                    }
                    else
                    {
                        text6.Text = newDT.displayTo;
                    }
                }
                else
                {
                    text3.Text = newDT.dataFrom;
                    text4.Text = newDT.dataTo;
                    text5.Text = newDT.displayFrom;
                    text6.Text = newDT.displayTo;
                }
                if (blockInput)//Source is a block
                {
                    // When the block is the input side, inout must be an Input, and Min1/Max1 give
                    // the range. Otherwise it is cast to Output and Min/Max are used. A mismatched
                    // type throws InvalidCastException.
                    newDT.minValue = ((Input)inout).Min1;
                    newDT.maxValue = ((Input)inout).Max1;
                    if (((MIRINIAItem)((Input)inout)).decptpos != null)
                    {
                        newDT.digitsafterDP = ((MIRINIAItem)((Input)inout)).decptpos;
                        // The digits before the decimal point fill the rest of a five-digit field.
                        // For example, decptpos "2" gives digitsbeforeDP "3". A non-numeric
                        // decptpos makes Convert.ToInt16 throw.
                        newDT.digitsbeforeDP = (5 - Convert.ToInt16(newDT.digitsafterDP)).ToString();
                    }
                }
                else//Sink is a block
                {
                    newDT.minValue = ((Output)inout).Min;
                    newDT.maxValue = ((Output)inout).Max;
                    if (((MIRINIAItem)((Output)inout)).decptpos != null)
                    {
                        newDT.digitsafterDP = ((MIRINIAItem)((Output)inout)).decptpos;
                        newDT.digitsbeforeDP = (5 - Convert.ToInt16(newDT.digitsafterDP)).ToString();
                    }
                }
                text7.Text = newDT.minValue;
                text8.Text = newDT.maxValue;
                text9.Text = newDT.digitsbeforeDP;
                text10.Text = newDT.digitsafterDP;
                text11.Text = newDT.Units;
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                textmod.Text = newDT.sourceAddress;
                // The proposed address is the next register free in the shared map. It is only
                // booked when OK is pressed.
                textmod.Text = bas.thisNodeManager.MDBList.findnextavailableRegister().ToString();
                // Assigning the stored index raises formatTypeCB_SelectionChanged, so the numeric
                // or multistate panel matches the tag.
                formatTypeCB.SelectedIndex = newDT.FormatType;
                limitTB.Text = newDT.Limit;
                defaultTB.Text = newDT.Default;
                matchTypeCB.SelectedIndex = newDT.MatchType;

                // Setting the count makes statesTB_TextChanged create rows 1..n, each with a data
                // box and a text box tagged like "1data" and "1text". The loop then finds each
                // pair by tag and copies in element 0 (data) and element 1 (text).
                if (newDT.multiStates != null)
                {
                    statesTB.Text = newDT.multiStates.Count.ToString();
                    foreach (int i in newDT.multiStates.Keys)//i = 1,2,3   "1data" , "1text"
                    {
                        List<TextBox> multistateTBs = new List<TextBox>();
                        foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>())
                        {
                            multistateTBs.Add(tb);
                        }
                        foreach (TextBox tb in multistateTBs)
                        {
                            if (tb.Tag != null)
                            {
                                if ((string)tb.Tag == i + "data")
                                {
                                    tb.Text = newDT.multiStates[i][0];
                                }
                                if ((string)tb.Tag == i + "text")
                                {
                                    tb.Text = newDT.multiStates[i][1];
                                }
                            }
                        }
                    }
                }
            }
            else//Binary Data Tag
            {
                registerfields1.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Hidden;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Visible;
                formatTypeCB.IsEnabled = false;
                text1.Text = newDT.Name;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                if (BlockInput)// source is a block
                {
                    if (!comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Add("Read and Write");
                    }
                    newDT.access = "Read and Write";
                    comboBox1.SelectedIndex = 1;
                }
                else
                {
                    if (comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Remove("Read and Write");
                    }
                    newDT.access = "Read Only";
                    comboBox1.SelectedIndex = 0;
                }
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                text16.Text = newDT.OnState;
                text17.Text = newDT.OffState;
                textmod.Text = newDT.sourceAddress;
                // Bit tags propose the next free coil instead of a register.
                textmod.Text = bas.thisNodeManager.MDBList.findnextavailableCoil().ToString();
            }
            
            // The tag item is whichever end is not a Block. If neither end is a Block, both
            // sinkBlocktoTag and TagBlock stay unset.
            if (sourceblock.itemType == "Block")
            {
                sinkBlocktoTag = sinkblock;
                newDT.TagBlock = sinkBlocktoTag;
            }
            else if (sinkblock.itemType == "Block")
            {
                sinkBlocktoTag = sourceblock;
                newDT.TagBlock = sinkBlocktoTag;
            }
            newConnection = true;
        }

        /// <summary>
        /// Checks only ASCII '0' to '9', so signs, spaces and other digit characters fail. An empty
        /// string returns true, which is why callers test for "" separately.
        /// </summary>
        bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds or removes multistate rows so that the grid always shows exactly the number typed.
        /// Text that is empty or not all digits is ignored, and the previous count is kept. A
        /// number too large for Int16 makes Convert.ToInt16 throw.
        /// </summary>
        private void statesTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool s = IsDigitsOnly(statesTB.Text);
            if (s && statesTB.Text != "")
            {
                //find number of states the user wants
                int currentNumberofStates = Convert.ToInt16(statesTB.Text);
                // Growing from 2 to 5, for example, adds rows 3, 4 and 5. Each row is placed 25
                // units lower per index, below matchtypeLab's margin, with the data box 40 and the
                // text box 60 units to the right of the label.
                if (currentNumberofStates > previousNumberofStates)//adding new state controls
                {
                    for (int i = previousNumberofStates + 1; i <= currentNumberofStates; i++)
                    {
                        double numX = matchtypeLab.Margin.Left;
                        double numY = matchtypeLab.Margin.Top + (i * 25);
                        Label setnumber = new Label();

                        TextBox tbdata = new TextBox();
                        tbdata.Text = "";

                        TextBox tbtext = new TextBox();
                        tbtext.Text = "";

                        tbdata.Margin = new Thickness(numX + 40, numY, 0, 0);
                        tbtext.Margin = new Thickness(numX + 60, numY, 0, 0);
                        setnumber.Content = i.ToString() + " :";
                        setnumber.Margin = new Thickness(numX, numY, 0, 0);

                        // The label's Tag is the int index, while the boxes use strings like
                        // "3data". Removal and all later lookups match on these exact forms.
                        setnumber.Tag = i;
                        tbdata.Tag = i + "data";
                        tbtext.Tag = i + "text";

                        multistateGrid.Children.Add(setnumber);
                        multistateGrid.Children.Add(tbdata);
                        multistateGrid.Children.Add(tbtext);
                    }
                }
                else//removing state controls
                {
                    //remove these controls
                    for (int i = previousNumberofStates; i > currentNumberofStates; i--)
                    {
                        List<Label> states = new List<Label>();
                        foreach (Label l in multistateGrid.Children.OfType<Label>())
                        {
                            states.Add(l);
                        }
                        foreach (Label st in states)
                        {
                            if (st.Tag != null)
                            {
                                if ((int)st.Tag == i)
                                {
                                    multistateGrid.Children.Remove(st);
                                }
                            }
                        }

                        List<TextBox> multistateTBs = new List<TextBox>();
                        foreach (TextBox te in multistateGrid.Children.OfType<TextBox>())
                        {
                            multistateTBs.Add(te);
                        }
                        foreach (TextBox t in multistateTBs)
                        {
                            if (t.Tag != null)
                            {
                                if ((string)t.Tag == i + "data")
                                {
                                    multistateGrid.Children.Remove(t);
                                }
                            }
                        }
                        foreach (TextBox t in multistateTBs)
                        {
                            if (t.Tag != null)
                            {
                                if ((string)t.Tag == i + "text")
                                {
                                    multistateGrid.Children.Remove(t);
                                }
                            }
                        }
                    }
                }
                // Recorded only after a valid number, so the next change is measured against the
                // rows that actually exist.
                previousNumberofStates = currentNumberofStates;
            }
        }

       /// <summary>
       /// Index 0 shows the numeric formatting box and index 1 the multistate box. Any other index
       /// leaves visibility as it was.
       /// </summary>
       private void formatTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formatTypeCB.SelectedIndex == 0)//Numeric Format data
            {
                multistateGroupBox.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Visible;
            }
            else if (formatTypeCB.SelectedIndex == 1)//Multistate Format data
            {
                multistateGroupBox.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Hidden;
            }
        }
               
        /// <summary>
        /// Opens an existing tag for editing. The tag's TagBlock must be set and must sit on a
        /// DesignerCanvas, because the canvas and connectors are both found through it.
        /// </summary>
        public DataTagPage(DataTag dt, bool blockInput)
        {
            basic_settup bas = basic_settup.Instance; 
            this.Owner = bas;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            formatTypeCB.SelectionChanged += new SelectionChangedEventHandler(formatTypeCB_SelectionChanged);
            statesTB.TextChanged += new TextChangedEventHandler(statesTB_TextChanged);
            this.sinkBlocktoTag = dt.TagBlock;
            this.dc = (DesignerCanvas)sinkBlocktoTag.Parent;
            // The tag item's valType is brought in line with the tag's own valueType before
            // anything else reads it.
            this.sinkBlocktoTag.valType = dt.valueType;
            this.newDT = dt;
            BlockInput = blockInput;
            previousName = newDT.Name;
            // A fresh list is passed to GetConnectors for the tag item, so OK can reach that
            // item's connections when setting arrows.
            connectors = new List<Connector>();
            ((DesignerCanvas)sinkBlocktoTag.Parent).GetConnectors(sinkBlocktoTag, connectors);
            if (dt.valueType == "register")
            {
                registerfields1.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Visible;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Hidden;
                formatTypeCB.IsEnabled = true;
                formatTypeCB.SelectedIndex = 0;
                text1.Text = newDT.Name;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                if (BlockInput)// source is a block
                {
                    if (!comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Add("Read and Write");
                    }
                    // When the block feeds the tag, the stored access is kept. Otherwise access is
                    // forced to "Read Only".
                    if (newDT.access == "Read and Write")
                    {
                        comboBox1.SelectedIndex = 1;
                    }
                    else
                    {
                        comboBox1.SelectedIndex = 0;
                    }
                }
                else
                {
                    if (comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Remove("Read and Write");
                    }
                    newDT.access = "Read Only";
                    comboBox1.SelectedIndex = 0;
                }
                //Data From - this value represents one or both Limit Values.
                if (newDT.thingsToInherit != null)
                {
                    if (newDT.thingsToInherit.ContainsKey("dataFrom"))
                    {
                        text3.Text = "Copied From : " + newDT.thingsToInherit["dataFrom"];
                        text3.IsEnabled = false;
                    }
                    else
                    {
                        text3.Text = newDT.dataFrom;
                    }

                    if (newDT.thingsToInherit.ContainsKey("dataTo"))
                    {
                        text4.Text = "Copied From : " + newDT.thingsToInherit["dataTo"];
                        text4.IsEnabled = false;
                    }
                    else
                    {
                        text4.Text = newDT.dataTo;
                    }

                    if (newDT.thingsToInherit.ContainsKey("displayFrom"))
                    {
                        text5.Text = "Copied From : " + newDT.thingsToInherit["displayFrom"];
                        text5.IsEnabled = false;
                    }
                    else
                    {
                        text5.Text = newDT.displayFrom;
                    }

                    if (newDT.thingsToInherit.ContainsKey("displayTo"))
                    {
                        text6.Text = "Copied From : " + newDT.thingsToInherit["displayTo"];
                        text6.IsEnabled = false;
                    }
                    else
                    {
                        text6.Text = newDT.displayTo;
                    }
                }
                else
                {
                    text3.Text = newDT.dataFrom;
                    text4.Text = newDT.dataTo;
                    text5.Text = newDT.displayFrom;
                    text6.Text = newDT.displayTo;
                }
                text7.Text = newDT.minValue;
                text8.Text = newDT.maxValue;
                text9.Text = newDT.digitsbeforeDP;
                text10.Text = newDT.digitsafterDP;
                text11.Text = newDT.Units;
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                formatTypeCB.SelectedIndex = newDT.FormatType;
                limitTB.Text = newDT.Limit;
                defaultTB.Text = newDT.Default;
                matchTypeCB.SelectedIndex = newDT.MatchType;
                switch (newDT.scaling)
                {
                    case "Do Not Scale":
                        scaleasCB.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        scaleasCB.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        scaleasCB.SelectedIndex = 2;
                        break;
                }
                
                 if (newDT.multiStates != null)
                {
                    statesTB.Text = newDT.multiStates.Count.ToString();
                    foreach (int i in newDT.multiStates.Keys)//i = 1,2,3   "1data" , "1text"
                    {
                        List<TextBox> multistateTBs = new List<TextBox>();
                        foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>())
                        {
                            multistateTBs.Add(tb);
                        }
                        foreach (TextBox tb in multistateTBs)
                        {
                            if (tb.Tag != null)
                            {
                                if ((string)tb.Tag == i + "data")
                                {
                                    tb.Text = newDT.multiStates[i][0];
                                }
                                if ((string)tb.Tag == i + "text")
                                {
                                    tb.Text = newDT.multiStates[i][1];
                                }
                            }
                        }
                    }
                }
                // Stored addresses may carry a prefix, and only the last three digits are shown.
                // For example, "40012" becomes "012" and then "12". A non-numeric tail makes
                // Convert.ToInt16 throw.
                if(newDT.sourceAddress.Length > 3)//keep only the last 3 digits of the tag full address
                {
                    newDT.sourceAddress = Convert.ToInt16(newDT.sourceAddress.Remove(0,newDT.sourceAddress.Length - 3)).ToString();
                }
                textmod.Text = newDT.sourceAddress;
            }
            else//Binary datatag
            {
                registerfields1.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Hidden;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Visible;
                formatTypeCB.IsEnabled = false;
                text1.Text = newDT.Name;
                switch (newDT.scaling)
                {
                    case "Do Not Scale":
                        scaleasCB.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        scaleasCB.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        scaleasCB.SelectedIndex = 2;
                        break;
                }
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                // For bit tags fed by a block, access is always reset to "Read and Write", so
                // index 1 is selected.
                if (BlockInput)// source is a block
                {
                    if (!comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Add("Read and Write");
                    }

                    newDT.access = "Read and Write";
                    if (newDT.access == "Read and Write")
                    {
                        comboBox1.SelectedIndex = 1;
                    }
                    else
                    {
                        comboBox1.SelectedIndex = 0;
                    }
                }
                else
                {
                    if (comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Remove("Read and Write");
                    }
                    newDT.access = "Read Only";
                    comboBox1.SelectedIndex = 0;
                }
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                text16.Text = newDT.OnState;
                text17.Text = newDT.OffState;
                if(newDT.sourceAddress.Length > 3)//keep only the last 3 digits of the tag full address
                {
                    newDT.sourceAddress = Convert.ToInt16(newDT.sourceAddress.Remove(0, newDT.sourceAddress.Length - 3)).ToString();
                }
                textmod.Text = newDT.sourceAddress;
            }
            // Marks this as an edit, so OK leaves the tag item's dt and valType as they are.
            newConnection = false;

         }

        /// <summary>
        /// Applies the page to the tag. Name, access, arrows and on/off states are written before
        /// the address is checked, so they stay changed on the tag even when an invalid address
        /// returns early.
        /// </summary>
        private void K_Button_Click(object sender, RoutedEventArgs e)
        {
            bool allowmodbuschange = true;
            newDT.Name = text1.Text;
            newDT.access = comboBox1.Text;
            // A writable tag puts an arrow at the source end of every connection on the tracked
            // connectors. A read-only tag removes it.
            if (newDT.access == "Read and Write")
            {
                foreach (Connector connector in connectors)
                {
                    foreach (Connection con in connector.Connections)
                    {
                        con.SourceArrowSymbol = ArrowSymbol.Arrow;
                    }
                }
            }
            else
            {
                foreach (Connector connector in connectors)
                {
                    foreach (Connection con in connector.Connections)
                    {
                        con.SourceArrowSymbol = ArrowSymbol.None;
                    }
                }
            }
            newDT.blockInput = BlockInput;
            newDT.OnState = text16.Text;
            newDT.OffState = text17.Text;
            // An empty or non-digit address stops here, and the dialog stays open.
            if (textmod.Text == "" || !IsDigitsOnly(textmod.Text))
            {
                System.Windows.MessageBox.Show("Modbus address must be a number", "Modbus address", System.Windows.MessageBoxButton.OK);
                return;
            }
            // Long entries keep their last three digits, the same way stored addresses are trimmed
            // on open. For example, "40105" becomes "105".
            if (textmod.Text.Length > 3)
            {
                textmod.Text = Convert.ToInt16(textmod.Text.Remove(0, textmod.Text.Length - 3)).ToString();
            }
            if (newDT.valueType == "register")
            {
                //Validation of Modbus address
                //Check if you are changing the modbus address of an existing sink,if yes remove it from the dictionary
                // The old address is kept while the new one belongs to another block.
                bool regTaken = bas.thisNodeManager.MDBList.usedRegs.ContainsKey(Convert.ToInt16(textmod.Text)) && bas.thisNodeManager.MDBList.usedRegs[Convert.ToInt16(textmod.Text)] != sinkBlocktoTag;
                // The old address is freed only when the new one is not held by another item and
                // the old one belongs to this tag item. Keeping address 12 removes and re-adds 12.
                // Moving to a free 15 releases 12 and books 15.
                if (newDT.sourceAddress != null && !regTaken && bas.thisNodeManager.MDBList.usedRegs.ContainsKey(Convert.ToInt16(newDT.sourceAddress)) && bas.thisNodeManager.MDBList.usedRegs[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag)
                {
                    bas.thisNodeManager.MDBList.usedRegs.Remove(Convert.ToInt16(newDT.sourceAddress));
                }
                if (!bas.thisNodeManager.MDBList.usedRegs.ContainsKey(Convert.ToInt16(textmod.Text)))
                {
                    bas.thisNodeManager.MDBList.usedRegs.Add(Convert.ToInt16(textmod.Text), sinkBlocktoTag);
                    newDT.sourceAddress = textmod.Text;
                }
                else
                {
                    // When another item holds the address, the old booking stays and textmod is
                    // filled with the next free register. allowmodbuschange then keeps the dialog
                    // open, but the rest of the method still updates the tag.
                    if (regTaken)
                    {
                        System.Windows.MessageBox.Show("Modbus address already in use, choose another", "Repeat Modbus address", System.Windows.MessageBoxButton.OK);
                        textmod.Text = bas.thisNodeManager.MDBList.findnextavailableRegister().ToString();
                        allowmodbuschange = false;
                    }
                }
            }
            else//coil
            {
                //Validation of Modbus address
                //Check if you are changing the modbus address of an existing sink,if yes remove it from the dictionary
                bool coilTaken = bas.thisNodeManager.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)) && bas.thisNodeManager.MDBList.usedCoils[Convert.ToInt16(textmod.Text)] != sinkBlocktoTag;
                // Same booking rules as for registers, applied to the coil map.
                if (newDT.sourceAddress != null && !coilTaken && bas.thisNodeManager.MDBList.usedCoils.ContainsKey(Convert.ToInt16(newDT.sourceAddress)) && bas.thisNodeManager.MDBList.usedCoils[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag)
                {
                    bas.thisNodeManager.MDBList.usedCoils.Remove(Convert.ToInt16(newDT.sourceAddress));
                }
                if (!bas.thisNodeManager.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)))
                {
                    bas.thisNodeManager.MDBList.usedCoils.Add(Convert.ToInt16(textmod.Text), sinkBlocktoTag);
                    newDT.sourceAddress = textmod.Text;
                }
                else
                {
                    if (coilTaken)
                    {
                        System.Windows.MessageBox.Show("Modbus address already in use, choose another", "Repeat Modbus address", System.Windows.MessageBoxButton.OK);
                        textmod.Text = bas.thisNodeManager.MDBList.findnextavailableCoil().ToString();
                        allowmodbuschange = false;
                    }
                }
            }
            // Inherited limit fields are skipped. Each remaining field is stored as typed, and any
            // letter in it marks the tag as referencing. Nothing here sets referencing back to
            // false.
            if (newDT.thingsToInherit != null)
            {
                if (!newDT.thingsToInherit.ContainsKey("dataFrom"))
                {
                    int i = Regex.Matches(text3.Text, "[a-zA-Z]").Count;//check to see if the string has characters - aplha
                    if (i <= 0)
                    {
                        newDT.dataFrom = text3.Text;
                    }
                    else
                    {
                        newDT.referencing = true;
                        newDT.dataFrom = text3.Text;
                    }
                }
                if (!newDT.thingsToInherit.ContainsKey("dataTo"))
                {
                    int i = Regex.Matches(text4.Text, "[a-zA-Z]").Count;//check to see if the string has characters - aplha
                    if (i <= 0)
                    {
                        newDT.dataTo = text4.Text;
                    }
                    else
                    {
                        newDT.referencing = true;
                        newDT.dataTo = text4.Text;
                    }
                }
                if (!newDT.thingsToInherit.ContainsKey("displayFrom"))
                {
                    int i = Regex.Matches(text5.Text, "[a-zA-Z]").Count;//check to see if the string has characters - aplha
                    if (i <= 0)
                    {
                        newDT.displayFrom = text5.Text;
                    }
                    else
                    {
                        newDT.referencing = true;
                        newDT.displayFrom = text5.Text;
                    }
                }
                if (!newDT.thingsToInherit.ContainsKey("displayTo"))
                {
                    int i = Regex.Matches(text6.Text, "[a-zA-Z]").Count;//check to see if the string has characters - aplha
                    if (i <= 0)
                    {
                        newDT.displayTo = text6.Text;
                    }
                    else
                    {
                        newDT.referencing = true;
                        newDT.displayTo = text6.Text;
                    }
                }
            }
            else
            {
                // Without inheritance data, all four limit fields are written, with the same
                // letter check setting the referencing flag.
                int i = Regex.Matches(text3.Text, "[a-zA-Z]").Count;//check to see if the string has characters - aplha
                if (i <= 0)
                {
                    newDT.dataFrom = text3.Text;
                }
                else
                {
                    newDT.referencing = true;
                    newDT.dataFrom = text3.Text;
                }
                int j = Regex.Matches(text4.Text, "[a-zA-Z]").Count;//check to see if the string has characters - aplha
                if (j <= 0)
                {
                    newDT.dataTo = text4.Text;
                }
                else
                {
                    newDT.referencing = true;
                    newDT.dataTo = text4.Text;
                }
                int k = Regex.Matches(text5.Text, "[a-zA-Z]").Count;//check to see if the string has characters - aplha
                if (k <= 0)
                {
                    newDT.displayFrom = text5.Text;
                }
                else
                {
                    newDT.referencing = true;
                    newDT.displayFrom = text5.Text;
                }
                int l = Regex.Matches(text6.Text, "[a-zA-Z]").Count;//check to see if the string has characters - aplha
                if (l <= 0)
                {
                    newDT.displayTo = text6.Text;
                }
                else
                {
                    newDT.referencing = true;
                    newDT.displayTo = text6.Text;
                }
            }
            // Only register tags store the format type, because the combo is disabled for bit
            // tags.
            if (newDT.valueType == "register")
            {
                newDT.FormatType = formatTypeCB.SelectedIndex;
            }
            newDT.Limit = limitTB.Text;
            newDT.Default = defaultTB.Text;
            newDT.MatchType = matchTypeCB.SelectedIndex;
            // States are rebuilt from the grid only when the count holds no letters and is not
            // empty. Otherwise the tag keeps its previous multiStates.
            int k1 = Regex.Matches(statesTB.Text, "[a-zA-Z]").Count;
            if (k1 == 0 && statesTB.Text != "")
            {
                newDT.multiStates = getMultiStates();
            }
            newDT.minValue = text7.Text;
            newDT.maxValue = text8.Text;
            newDT.digitsbeforeDP = text9.Text;
            newDT.digitsafterDP = text10.Text;
            newDT.Units = text11.Text;
            newDT.dataLabel = text12.Text;
            newDT.dataDescription = text13.Text;
            // After an address conflict, textmod already holds the suggested free address, so that
            // value is what gets stored here.
            newDT.sourceAddress = textmod.Text;
            //find to which node this tag belongs using the node property of the designer canvas.
            newDT.TagNode = dc.Node;
            thispageTag = newDT;
            thispageTag.createTag();
            // Only a new connection attaches the tag and its value type to the tag item. An edit
            // relies on the link made when the tag was created.
            if(newConnection)
            {
                sinkBlocktoTag.dt = thispageTag;
                sinkBlocktoTag.valType = valueType;
            }
            //resize the datatag sink so that it's text all fits.
            Border b = (Border)sinkBlocktoTag.Content;
            TextBlock t = (TextBlock)b.Child;
            t.VerticalAlignment = VerticalAlignment.Center;
            FormattedText formattedText = new FormattedText(
            t.Text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch),
            t.FontSize,
            System.Windows.Media.Brushes.Black);
            System.Windows.Size s = new System.Windows.Size(formattedText.Width, formattedText.Height);
            // Width is rounded up in 20-unit steps plus 5, with a fixed height of 25. For example,
            // text measuring 47.6 rounds to 48, 48/20 gives 2, adding one makes 3, and the width
            // becomes 65.
            int extraSpace = Convert.ToInt32(s.Width) / 20;
            extraSpace++;//add some padding at the end of the character width to make things look better;
            t.Width = s.Width;
            t.Height = s.Height;
            b.Width = 20 * extraSpace + 5;
            b.Height = 25.0;
            sinkBlocktoTag.Width = b.Width;
            sinkBlocktoTag.Height = b.Height;
            sinkBlocktoTag.updateToolTip();
            // Writes the scaling text back from the combo index, the reverse of the mapping used
            // when the page opened.
            switch (scaleasCB.SelectedIndex)
            {
                case 0:
                    newDT.scaling = "Do Not Scale";
                    break;
                case 1:
                    newDT.scaling = "Scale to Integer";
                    break;
                case 2:
                    newDT.scaling = "Scale to Floating Point";
                    break;
            }
            // Tags that do not take their value from a block are marked off-pageable.
            if (!BlockInput)
            {
                newDT.Offpageable = true;
            }
            else
            {
                newDT.Offpageable = false;
            }
            // Inheritance is applied after every field is stored, so other tags copy the final
            // values.
            bas.thisNodeManager.inheritanceManager.applyInheritance(newDT);
            // The dialog closes with a positive result only when the Modbus address was accepted.
            // After a conflict the user stays on the page with the suggested address.
            if (allowmodbuschange == true)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Builds a map from state number to a two-element array of [data, text], for numbers 1
        /// through the typed count. It reads the boxes by their "Ndata" and "Ntext" tags, and a
        /// missing box leaves a null in its slot. A count of 0 gives an empty map.
        /// </summary>
        private Dictionary<int, string[]> getMultiStates()
        {
            int numberofStates = Convert.ToInt16(statesTB.Text);
            Dictionary<int, string[]> thismultistateDT = new Dictionary<int, string[]>();
            for (int i = 1; i <= numberofStates; i++)
            {
                string[] statesarray = new string[2];
                List<TextBox> multistateTBs = new List<TextBox>();
                foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>())
                {
                    multistateTBs.Add(tb);
                }
                foreach (TextBox tb in multistateTBs)
                {
                    if (tb.Tag != null)
                    {
                        if ((string)tb.Tag == i + "data")
                        {
                            statesarray[0] = tb.Text;
                        }
                        if ((string)tb.Tag == i + "text")
                        {
                            statesarray[1] = tb.Text;
                        }
                    }
                }
                thismultistateDT.Add(i, statesarray);
            }
            return thismultistateDT;
        }

        /// <summary>
        /// Loads a multistate table. The first line is a header, and each later line is data, a
        /// tab, then quoted text. If the file dialog is cancelled the content stays empty, splits
        /// into a single element, and nothing changes.
        /// </summary>
        private void importstButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            string fileContent = "";
            openFileDialog.Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                using (StreamReader reader = new StreamReader(openFileDialog.FileName))
                {
                        fileContent = reader.ReadToEnd();
                    
                }
            }
            string[] multistateList = fileContent.Split('\n');//split the lines at return
            if (multistateList.Length > 1)
            {
                // A file ending in a newline leaves one empty element. For example,
                // "hdr\n1\t\"On\"\n2\t\"Off\"\n" splits into 4 parts with an empty last part, so
                // the count is 2.
                if (multistateList[multistateList.Length - 1].Length > 0)//this accounts for two ways of ending a text file - some have an extra blank line at the end.
                {
                    // Setting the count first makes the TextChanged handler create the rows, so
                    // the boxes collected just below already include them.
                    statesTB.Text = (multistateList.Length - 1).ToString();
                }
                else
                {
                    statesTB.Text = (multistateList.Length - 2).ToString();
                }
                List<TextBox> multistateTBs = new List<TextBox>();
                foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>())
                {
                    multistateTBs.Add(tb);
                }
                for (int i = 1; i < multistateList.Length; i++)//list start at 1 - ignore the top part of the table
                {
                    string[] newline = multistateList[i].Split('\t');//split at tab
                    // Lines without a tab, such as a trailing empty line, are skipped.
                    if (newline.Length > 1)
                    {
                        foreach (TextBox tb in multistateTBs)
                        {
                            if (tb.Tag != null)
                            {
                                if ((string)tb.Tag == i + "data")
                                {
                                    tb.Text = newline[0];
                                }
                                if ((string)tb.Tag == i + "text")
                                {
                                    // Drops the first and last characters of the text cell, which
                                    // are the surrounding quotes.
                                    tb.Text = newline[1].Substring(1, newline[1].Length - 2);
                                    // With "\r\n" line endings the cell ends in '\r'. For example,
                                    // "\"On\"\r" loses its outer characters to become On" and this
                                    // step then removes the remaining quote.
                                    if (tb.Text.Length > 0 && tb.Text.Substring(tb.Text.Length - 1, 1) == "\"")//with fileIO extra "" is added at the end   
                                    {
                                        tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the table in the format that import reads: a header line, then data, a tab and
        /// the quoted text for each state, joined with "\n". Nothing is written unless the count is
        /// non-empty and has no letters.
        /// </summary>
        private void exportstButton_Click(object sender, RoutedEventArgs e)
        {
            int k1 = Regex.Matches(statesTB.Text, "[a-zA-Z]").Count;
            if (k1 == 0 && statesTB.Text != "")
            {
                // The array holds the header line plus one line per state. An empty count is
                // skipped.
                string[] multistateList = new string[Convert.ToInt16(statesTB.Text) + 1];
                multistateList[0] = "Data    Text";
                    List<TextBox> multistateTBs = new List<TextBox>();
                    foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>())
                    {
                        multistateTBs.Add(tb);
                    }

              
                
                for (int i = 1; i < multistateList.Length; i++)//list start at 1 - ignore the top part of the table
                {
                    string[] newline = new string[2];
                    foreach (TextBox tb in multistateTBs)
                    {
                        if (tb.Tag != null)
                        {
                            if ((string)tb.Tag == i + "data")
                            {
                                newline[0] = tb.Text;
                            }
                            if ((string)tb.Tag == i + "text")
                            {
                                newline[1] = "\"" + tb.Text + "\"";
                            }
                        }
                    }
                    multistateList[i] = string.Join("\t", newline);
                }
                string totalText = string.Join("\n", multistateList);
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";
                if (saveFileDialog.ShowDialog() == true)
                {
                    // Nothing is written if the save dialog is cancelled.
                    FileIO.WriteToTextFile(saveFileDialog.FileName, totalText);
                }
            }
        }
    }
}
