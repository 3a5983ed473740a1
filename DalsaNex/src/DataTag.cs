/*
 * Models one data tag of a diagram: its source device and address, scaling, formatting and alarm
 * settings, plus the DesignerItem block that shows it on a canvas. The Name and Offpageable
 * setters keep that block in step: renaming rewrites the block's label by saving its XAML, editing
 * the Text attribute and loading the result back, and turning Offpageable on joins or creates the
 * OffPageConnector whose name matches the tag. The node manager that owns the connectors is taken
 * from the basic_settup singleton, or from the edit page when that is null. createTag reads the
 * settings and builds CompiledTag, a flat key/value map with one layout for numeric registers, one
 * for multi-state registers and one for bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.IO;
using System.Windows.Markup;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Controls;
using DalsaNex.Resources;

namespace DalsaNex
{
    public class DataTag
    {
        /// <summary>
        /// Both singletons are read once, when the tag is built; the Offpageable setter uses bas
        /// first and falls back to editPage only when bas is null.
        /// </summary>
        basic_settup bas = basic_settup.Instance;
        MIRINIAEditPage editPage = MIRINIAEditPage.Instance;
        /// <summary>
        /// This instance initializer can use the static converter because static field initializers
        /// run before any instance is created.
        /// </summary>
        public Brush defaultBrush = (Brush)converter.ConvertFromString("#FF16C15C");

        /// <summary>
        /// Cached by the Offpageable setter; cleanupOffPage reads it and does nothing while it is
        /// still null.
        /// </summary>
        private NodeManager NMtoUse;

        public static BrushConverter converter = new BrushConverter();

        private bool offpageable;
        private Int16 type;
        /// <summary>
        /// srcAddress is the raw address as typed; createTag pads or trims a copy of it and leaves
        /// this field unchanged.
        /// </summary>
        private string name, srcAddress;
        private Dictionary<string, string> thingsToInheritMap;

        // Outputs Dictionary to populate DataTag properties
        public Dictionary<string, string> CompiledTag = new Dictionary<string, string>();

        // Cleans up Offpages to call before destroying the data tag
        public void cleanupOffPage()
        {
            // The flag is cleared first, so it ends up false even when the block is not linked to
            // any connector.
            offpageable = false;
            // NMtoUse is set by the Offpageable setter; until then, as at a missing block, data
            // tag or name, there is nothing to clean up.
            if ((!(TagBlock == null)) && (!(TagBlock.dt == null)) && (!(TagBlock.dt.Name == null)) && (!(NMtoUse == null)) && NMtoUse.offpageconnectors.offpageconnectorNames.Contains(TagBlock.dt.Name))
            {
                // The block is taken out of its offscreen block's list only when it is really in
                // that list; the links below are cleared either way.
                if (!(TagBlock.offscreenBlock == null))
                {
                    //has an offscreen Block
                    if (TagBlock.offscreenBlock.theseOffpages.Contains(TagBlock))
                    {
                        //remove the item from the theseOffpage list
                        TagBlock.offscreenBlock.removeItem(TagBlock);
                    }
                }
                // Clearing these links, the off-page name and the source flag detaches the block.
                // This step is skipped when the tag's name is not a registered connector name.
                TagBlock.offscreenBlock = null;
                TagBlock.offscreeninout = null;
                TagBlock.OffPageName = "";
                TagBlock.isOffscreenSource = false;
            }
        }

        /// <summary>
        /// Setting true joins the connector named after TagBlock.dt.Name, or creates one, and makes
        /// the block its source; setting false runs cleanupOffPage. Both TagBlock and TagBlock.dt
        /// must be set before assigning true, or the name lookup throws.
        /// </summary>
        public bool Offpageable
        {
            get
            {
                return offpageable;
            }
            set
            {
                // The node manager is chosen again on each assignment, so later changes to either
                // singleton take effect on the next set.
                if (bas != null)
                {
                    NMtoUse = bas.thisNodeManager;
                }
                else
                {
                    NMtoUse = editPage.NMtoUse;
                }
                if (value == true)
                {
                    offpageable = true;
                    // An existing connector with the same name gets this block added to its items
                    // and takes it as the new source.
                    if (NMtoUse.offpageconnectors.offpageconnectorNames.Contains(TagBlock.dt.Name))
                    {
                        OffPageConnector offconn = NMtoUse.offpageconnectors.getOFFpageConnector(TagBlock.dt.Name);
                        offconn.addItem(TagBlock);
                        TagBlock.OffPageName = TagBlock.dt.Name;
                        TagBlock.isOffscreenSource = true;
                        offconn.Source = TagBlock;
                    }
                    else
                    {
                        // No connector has this name yet, so one is built around the block and the
                        // node manager's connector collection.
                        OffPageConnector offconn = new OffPageConnector(TagBlock, TagBlock.dt.Name, NMtoUse.offpageconnectors);
                        TagBlock.OffPageName = TagBlock.dt.Name;
                        TagBlock.isOffscreenSource = true;
                        offconn.Source = TagBlock;
                    }
                }
                else
                {
                    cleanupOffPage();
                }
            }
        }

        public DesignerItem TagBlock { get; set; }

        public int TagNode { get; set; }

        public string valueType { get; set; }
        public string valType { get; set; }

        /// <summary>
        /// Null assignments are ignored entirely. A new name first detaches the block from its
        /// connector, then updates the label shown in the block, stores the name and, when the tag
        /// was off-pageable, joins the connector for the new name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != null)
                {
                    string oldname = name;
                    // Saved before cleanupOffPage runs, because that call sets offpageable to
                    // false and the old state would be lost.
                    bool offpageablechanged = offpageable;
                    if (value != name)
                    {
                        if (TagBlock != null)
                        {
                            cleanupOffPage();
                            // The block content is serialised to a XAML string so its label can be
                            // changed by text replacement and then reloaded.
                            string blockXAML = XamlWriter.Save((TagBlock as DesignerItem).Content);
                            string blockXAMLmod = null;
                            // The new name goes through DesignerItem.XamlLabelText before it is
                            // put inside the attribute; the text assigned directly in the fourth
                            // case below is not passed through it.
                            string xamlValue = DesignerItem.XamlLabelText(value);
                            // The cases are tried in order: the placeholder text Tag, the old
                            // name, the old name padded with one space on each side, any other
                            // Text attribute, and finally no Text attribute at all.
                            if (blockXAML.Contains("Text=\"Tag\""))
                            {
                                blockXAMLmod = blockXAML.Replace("Text=\"Tag\"", "Text=\"" + xamlValue + "\"");
                            }
                            else if (blockXAML.Contains("Text=\"" + oldname + "\""))
                            {
                                blockXAMLmod = blockXAML.Replace("Text=\"" + oldname + "\"", "Text=\"" + xamlValue + "\"");
                            }
                            else if (blockXAML.Contains("Text=\" " + oldname + " \""))
                            {
                                blockXAMLmod = blockXAML.Replace("Text=\" " + oldname + " \"", "Text=\"" + xamlValue + "\"");
                            }
                            else if (blockXAML.Contains("Text=\""))
                            {
                                //force this tag to Tag Name
                                DesignerItem di = (TagBlock as DesignerItem);
                                // This branch sets the TextBlock directly and needs the content to
                                // be a Border whose child is a TextBlock; any other shape makes a
                                // cast throw.
                                Border brd = (Border)di.Content;
                                TextBlock tb = (TextBlock)brd.Child;
                                tb.Text = value;
                                brd.Child = tb;
                                di.Content = brd;
                                blockXAMLmod = XamlWriter.Save(TagBlock.Content);

                            }
                            else
                            {
                                //strip the closing tags and append Text="Name"
                                blockXAMLmod = blockXAML.Substring(0, blockXAML.Length - 11);
                                blockXAMLmod = blockXAMLmod + "Text=\"" + xamlValue + "\"/></Border>";
                            }

                            // Parsing the edited string creates a fresh object tree, and it
                            // replaces the block's content rather than changing the old one.
                            var read = System.Xml.XmlReader.Create(new StringReader(blockXAMLmod));
                            object newBlock = System.Windows.Markup.XamlReader.Load(read);
                            TagBlock.Content = newBlock;
                        }
                    }
                    // The name is stored after the block is updated, so oldname above still held
                    // the previous value while the label was being matched.
                    name = value;
                    if (offpageablechanged)
                    {
                        // The tag re-registers through the setter after the name change, so it
                        // joins the connector for the new name. This also runs when the name did
                        // not change.
                        Offpageable = true;
                    }
                }
            }
        }
        public Boolean blockInput { get; set; }
        public string sourceDevice { get; set; }
        public string sourceAddress
        {
            get
            {
                return srcAddress;
            }
            set
            {
                if (value != srcAddress)
                {
                    srcAddress = value;
                }
            }
        }
        public string manipulation { get; set; }
        public string treatAs { get; set; }
        public string access { get; set; }
        public string scaling { get; set; }
        public string dataFrom { get; set; }
        public string dataTo { get; set; }
        public string displayFrom { get; set; }
        public string displayTo { get; set; }
        public string dataLabel { get; set; }
        public string dataDescription { get; set; }
        public string minValue { get; set; }
        public string maxValue { get; set; }
        public String signMode { get; set; }
        public String digitsbeforeDP { get; set; }
        public String digitsafterDP { get; set; }
        public string Units { get; set; }


        public string Alarm1EventName { get; set; }
        public string Alarm2EventName { get; set; }
        public string OnState { get; set; }
        public string OffState { get; set; }
        public string localRemote { get; set; }
        public string readValue { get; set; }

        public bool referencing { get; set; }

        //#FormatType: 0 = Numeric; otherwise Multi-State
        public int FormatType { get; set; }

        public string Limit { get; set; }
        public string Default { get; set; }

        //#MatchType: 0 = Discrete; 1 = Ranged
        public int MatchType { get; set; }

        /// <summary>
        /// Each entry's key numbers a state in the compiled output; index 0 of the array is the
        /// data value and index 1 is the display text.
        /// </summary>
        public Dictionary<int, string[]> multiStates { get; set; }

        /// <summary>
        /// The getter creates an empty map when none exists, so callers never get null back;
        /// assigning null just makes the next read create a new empty map.
        /// </summary>
        public Dictionary<string, string> thingsToInherit
        {
            get
            {
                if (thingsToInheritMap == null)
                {
                    thingsToInheritMap = new Dictionary<string, string>();
                }
                return thingsToInheritMap;
            }
            set
            {
                if (thingsToInheritMap != value)
                {
                    thingsToInheritMap = value;
                }
            }
        }
        /// <summary>
        /// Default constructor for standard manipulations.
        /// </summary>
        /// <param name="vT">the valuetype ("register" or "bit")</param>
        /// <param name="specificValType">Specific valtype ("SR","DR", "IR" or "MBR", "SRSWRITE")</param>
        public DataTag(string vT, string specificValType)
        {
            // Any vT other than "register" is treated as a bit and gets the On/Off defaults in
            // place of the scaling defaults.
            valueType = vT;
            valType = specificValType;
            if (valueType == "register")
            {
                sourceDevice = "MIRINIA";
                access = "Read Only";
                manipulation = "None";
                // Only a valType beginning with an uppercase U selects unsigned; every other
                // register type, including those in the summary, gets Default Integer.
                if (specificValType.StartsWith("U"))
                {
                    treatAs = "Unsigned Integer";
                }
                else
                {
                    treatAs = "Default Integer";
                }
                // Data and display ranges both default to 0 to 10000, so the value is shown
                // unscaled. Limits and units are not set here.
                scaling = "Scale to Integer";
                dataFrom = "0";
                dataTo = "10000";
                displayFrom = "000";
                displayTo = "10000";
                signMode = "SoftSign";
                digitsbeforeDP = "5";
                digitsafterDP = "0";
                localRemote = "0";
            }
            else
            {
                sourceDevice = "MIRINIA";
                access = "Read Only";
                manipulation = "None";
                treatAs = "Single Bit";
                OnState = "On";
                OffState = "Off";
                localRemote = "0";
            }
        }

        public void OffpageTag()
        {
            // The cast needs the block's direct parent to be a DesignerCanvas, otherwise it
            // throws.
            DesignerCanvas dc = (DesignerCanvas)TagBlock.Parent;
            List<Connector> attConns = new List<Connector>();
            List<Connection> lstConns = new List<Connection>();
            dc.GetConnectors(TagBlock, attConns);
        }

        public void resolveTreatAs()
        { 
            
        }

        /// <summary>
        /// Builds CompiledTag from the current settings. sourceAddress must be set, since its
        /// Length is read, and Name, labels and the other fields are copied as they stand.
        /// </summary>
        public void createTag()
        {
            // A new dictionary is made on each call, because Add throws on a duplicate key and a
            // second call would otherwise collide with the first call's keys.
            CompiledTag = new Dictionary<string, string>();
            // This local shadows the property, so the padding below changes only the compiled
            // copy.
            string sourceAddress = this.sourceAddress;
            if (valueType == "register")
            {
                // Numeric layout: scaling ranges, limits and decimal digit counts. minValue,
                // maxValue, dataFrom, dataTo, displayFrom, displayTo and the digit fields must not
                // be null, since ToString is called on each of them.
                if (FormatType == 0)
                {
                    CompiledTag.Add("Name", this.Name);
                    // The address is cut or padded to exactly three digits and given the prefix
                    // 40. For example, "12345" keeps its last three characters and becomes
                    // "40345".
                    if (sourceAddress.Length > 3)
                    {
                        sourceAddress = "40" + sourceAddress.Remove(0, sourceAddress.Length - 3);
                    }
                    else
                    {
                        if (sourceAddress.Length == 3)
                        {

                            sourceAddress = "40" + sourceAddress;
                        }
                        else if (sourceAddress.Length < 3)
                        {
                            // Left-pads with zeros up to three characters. For example, "7"
                            // becomes "007" and then "40007", and an empty address becomes
                            // "40000".
                            do
                            {
                                sourceAddress = "0" + sourceAddress;
                            } while (sourceAddress.Length < 3);
                            sourceAddress = "40" + sourceAddress;
                        }
                    }
                    // With the default device this gives a value such as "[MIRINIA.40345]".
                    CompiledTag.Add("Value", "[" + sourceDevice + "." + sourceAddress + "]");
                    CompiledTag.Add("Extent", "0");
                    CompiledTag.Add("Manipulate", "None");
                    CompiledTag.Add("TreatAs", this.treatAs);
                    CompiledTag.Add("Access", this.access);
                    CompiledTag.Add("ScaleTo", this.scaling);
                    CompiledTag.Add("DataMin", this.dataFrom.ToString());
                    CompiledTag.Add("DataMax", this.dataTo.ToString());
                    CompiledTag.Add("DispMin", this.displayFrom.ToString());
                    CompiledTag.Add("DispMax", this.displayTo.ToString());
                    CompiledTag.Add("Sim", "");
                    CompiledTag.Add("OnWrite", "");
                    CompiledTag.Add("HasSP", "No");
                    CompiledTag.Add("Label", this.dataLabel);
                    CompiledTag.Add("Desc", this.dataDescription);
                    CompiledTag.Add("Class", "");
                    CompiledTag.Add("FormType", "Numeric");
                    CompiledTag.Add("LimitMin", this.minValue.ToString());
                    CompiledTag.Add("LimitMax", this.maxValue.ToString());
                    CompiledTag.Add("LimitType", "Automatic");
                    CompiledTag.Add("Format / Radix", "Decimal");
                    CompiledTag.Add("Format / Signed", this.signMode);
                    CompiledTag.Add("Format / Before", this.digitsbeforeDP.ToString());
                    CompiledTag.Add("Format / After", this.digitsafterDP.ToString());
                    CompiledTag.Add("Format / Leading", "None");
                    CompiledTag.Add("Format / Group", "No");
                    CompiledTag.Add("Format / Prefix", "");
                    CompiledTag.Add("Format / Units", this.Units);
                    CompiledTag.Add("ColType", "General");
                    CompiledTag.Add("Event1 / Mode", "Disabled");
                    CompiledTag.Add("Event2 / Mode", "Disabled");
                    CompiledTag.Add("Trigger1 / Mode", "Disabled");
                    CompiledTag.Add("Trigger2 / Mode", "Disabled");
                    CompiledTag.Add("QuickPlot / Mode", "Disabled");
                    CompiledTag.Add("Sec / Access", "Default for Object");
                }
                else
                {
                    // Multi-state layout: same address rules and header keys as the numeric case,
                    // followed by a state count, limit, default, match mode and one Data/Text pair
                    // per state.
                    CompiledTag.Add("Name", this.Name);
                    if (sourceAddress.Length > 3)
                    {
                        sourceAddress = "40" + sourceAddress.Remove(0, sourceAddress.Length - 3);
                    }
                    else
                    {
                        if (sourceAddress.Length == 3)
                        {

                            sourceAddress = "40" + sourceAddress;
                        }
                        else if (sourceAddress.Length < 3)
                        {
                            do
                            {
                                sourceAddress = "0" + sourceAddress;
                            } while (sourceAddress.Length < 3);
                            sourceAddress = "40" + sourceAddress;
                        }
                    }
                    CompiledTag.Add("Value", "[" + sourceDevice + "." + sourceAddress + "]");
                    CompiledTag.Add("Extent", "0");
                    CompiledTag.Add("Manipulate", "None");
                    CompiledTag.Add("TreatAs", this.treatAs);
                    CompiledTag.Add("Access", this.access);
                    CompiledTag.Add("ScaleTo", this.scaling);
                    CompiledTag.Add("DataMin", this.dataFrom.ToString());
                    CompiledTag.Add("DataMax", this.dataTo.ToString());
                    CompiledTag.Add("DispMin", this.displayFrom.ToString());
                    CompiledTag.Add("DispMax", this.displayTo.ToString());
                    CompiledTag.Add("Sim", "");
                    CompiledTag.Add("OnWrite", "");
                    CompiledTag.Add("HasSP", "No");
                    CompiledTag.Add("Label", this.dataLabel);
                    CompiledTag.Add("Desc", this.dataDescription);
                    CompiledTag.Add("Class", "");
                    CompiledTag.Add("FormType", "Multi-State");
                    // multiStates must be non-null here. The count written is the number of
                    // entries, whatever their keys are.
                    CompiledTag.Add("Format / Count", this.multiStates.Count.ToString());
                    CompiledTag.Add("Format / Limit", this.Limit);
                    CompiledTag.Add("Format / Default", this.Default);
                    if (this.MatchType == 0)
                    {
                        CompiledTag.Add("Format / Range", "Discrete");
                    }
                    else
                    {
                        CompiledTag.Add("Format / Range", "Ranged");
                    }
                    // Keys come out in the dictionary's enumeration order. For example, an entry 2
                    // → ["1","Running"] yields "Format List 2 / Data" = "1" and "Format List 2 /
                    // Text" = "Running".
                    foreach (int MSState in multiStates.Keys)
                    {
                        // Each array needs at least two elements, or the index 1 read throws.
                        CompiledTag.Add("Format List " + MSState + " / Data", multiStates[MSState][0]);
                        CompiledTag.Add("Format List " + MSState + " / Text", multiStates[MSState][1]);
                    }
                    CompiledTag.Add("ColType", "General");
                    CompiledTag.Add("Event1 / Mode", "Disabled");
                    CompiledTag.Add("Event1 / Label", "");
                    CompiledTag.Add("Event1 / Value", "");
                    CompiledTag.Add("Event1 / Enable", "");
                    CompiledTag.Add("Event1 / Trigger", "");
                    CompiledTag.Add("Event1 / Delay", "");
                    CompiledTag.Add("Event1 / OnActive", "");
                    CompiledTag.Add("Event1 / OnAccept", "");
                    CompiledTag.Add("Event2 / Mode", "Disabled");
                    CompiledTag.Add("Trigger1 / Mode", "Disabled");
                    CompiledTag.Add("Trigger2 / Mode", "Disabled");
                    CompiledTag.Add("QuickPlot / Mode", "Disabled");
                    CompiledTag.Add("Sec / Access", "Default for Object");
                }
            }
            else
            {
                // Bit layout: no TreatAs or scaling keys, On/Off texts with fixed colours, and
                // both event blocks disabled with empty fields.
                CompiledTag.Add("Name", this.Name);
                // Bits use the same three-digit rule with the prefix 00, so "12" becomes "012" and
                // then "00012".
                if (sourceAddress.Length > 3)
                {
                    sourceAddress = "00" + sourceAddress.Remove(0, sourceAddress.Length - 3);
                }
                else
                {
                    if (sourceAddress.Length == 3)
                    {

                        sourceAddress = "00" + sourceAddress;
                    }
                    else if (sourceAddress.Length < 3)
                    {
                        do
                        {
                            sourceAddress = "0" + sourceAddress;
                        } while (sourceAddress.Length < 3);
                        sourceAddress = "00" + sourceAddress;
                    }
                }
                // Extent and Manipulate are written as fixed values here and in both register
                // layouts; the manipulation property is not read.
                CompiledTag.Add("Value", "[" + sourceDevice + "." + sourceAddress + "]");
                CompiledTag.Add("Extent", "0");
                CompiledTag.Add("Manipulate", "None");
                CompiledTag.Add("Access", this.access);
                CompiledTag.Add("Sim", "");
                CompiledTag.Add("OnWrite", "");
                CompiledTag.Add("HasSP", "No");
                CompiledTag.Add("Label", this.dataLabel);
                CompiledTag.Add("Desc", this.dataDescription);
                CompiledTag.Add("Class", "");
                CompiledTag.Add("FormType", "Two-State");
                CompiledTag.Add("Format / On", this.OnState);
                CompiledTag.Add("Format / Off", this.OffState);
                CompiledTag.Add("ColType", "Two-State");
                CompiledTag.Add("Color / On", "Lime on Black");
                CompiledTag.Add("Color / Off", "Red on Black");
                CompiledTag.Add("Event1 / Mode", "Disabled");
                CompiledTag.Add("Event1 / Label", "");
                CompiledTag.Add("Event1 / Enable", "");
                CompiledTag.Add("Event1 / Trigger", "");
                CompiledTag.Add("Event1 / Delay", "");
                CompiledTag.Add("Event1 / Accept", "");
                CompiledTag.Add("Event1 / Priority", "");
                CompiledTag.Add("Event1 / Siren", "");
                CompiledTag.Add("Event1 / OnActive", "");
                CompiledTag.Add("Event1 / OnAccept", "");
                CompiledTag.Add("Event1 / OnClear", "");
                CompiledTag.Add("Event2 / Mode", "Disabled");
                CompiledTag.Add("Event2 / Label", "");
                CompiledTag.Add("Event2 / Enable", "");
                CompiledTag.Add("Event2 / Trigger", "");
                CompiledTag.Add("Event2 / Delay", "");
                CompiledTag.Add("Event2 / Accept", "");
                CompiledTag.Add("Event2 / Priority", "");
                CompiledTag.Add("Event2 / Siren", "");
                CompiledTag.Add("Event2 / OnActive", "");
                CompiledTag.Add("Event2 / OnAccept", "");
                CompiledTag.Add("Event2 / OnClear", "");
                CompiledTag.Add("Trigger1 / Mode", "Disabled");
                CompiledTag.Add("Trigger2 / Mode", "Disabled");
                CompiledTag.Add("Sec / Access", "Default for Object");
            }
        }
    }
}
