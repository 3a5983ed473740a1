/*
 * Holds the settings of one two-state alarm point and compiles them into flat key/value
 * dictionaries. CompiledTag covers the point and its two events, and CompiledStringTag covers an
 * optional companion string tag. CompileTag fills in the siren and action strings and the event
 * labels, and then calls createCompiledTag, which copies those fields. The Name and Offpageable
 * setters also update the designer block: renaming rewrites the label text in the block's XAML,
 * and toggling off-page attaches the block to, or detaches it from, an off-page connector keyed by
 * the block's at.Name. Offpageable must be set once before cleanupOffPage does anything beyond
 * clearing its flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DalsaNex
{
    public class AlarmTag
    {
        /// <summary>
        /// One converter is shared by every instance, and each new AlarmTag parses its own
        /// defaultBrush from the hex colour string through it.
        /// </summary>
        public static BrushConverter converter = new System.Windows.Media.BrushConverter();
        public Brush defaultBrush = (Brush)converter.ConvertFromString("#FF910808");

        public string valueType = "Bit";
        /// <summary>
        /// Stays null until createCompiledTag runs, and each compile replaces it with a fresh
        /// dictionary instead of updating it.
        /// </summary>
        public Dictionary<string, string> CompiledTag;
        /// <summary>
        /// Only the createCompiledStringTag methods fill this, and each call replaces the previous
        /// dictionary, so it holds at most one string tag.
        /// </summary>
        public Dictionary<string, string> CompiledStringTag;

        /// <summary>
        /// Both singletons are captured when the tag is built. NMtoUse stays null until the
        /// Offpageable setter picks one of them.
        /// </summary>
        basic_settup bas = basic_settup.Instance;
        NodeManager NMtoUse;
        DalsaNex.Resources.MIRINIAEditPage editPage = DalsaNex.Resources.MIRINIAEditPage.Instance;
        bool offpageable = false;
        
        /// <summary>
        /// The designer block this tag drives. Its at.Name is the key used to look up off-page
        /// connectors.
        /// </summary>
        public DesignerItem TagBlock { get; set; }
        public int AlarmNode { get; set; }

        /// <summary>
        /// Backing field for Name, starting empty. The Name setter compares new values against it
        /// to decide whether the block's label must be rewritten.
        /// </summary>
        public string name = "";
        public string alarmLabel { get; set; }
        public bool blockInput { get; set; }
        public string sourceDevice { get; set; }
        public string sourceAddress { get; set; }
        public string treatAs { get; set; }
        public string access { get; set; }
        public string dataLabel { get; set; }
        public string dataDescription { get; set; }
        public string Alarm1EventName { get; set; }
        public string Alarm2EventName { get; set; }
        public string Alarm1EventMode { get; set; }
        public string Alarm2EventMode { get; set; }
        public string Alarm1Enable { get; set; }
        public string Alarm2Enable { get; set; }
        public string Alarm1Trigger{ get; set; }
        public string Alarm2Trigger { get; set; }
        public string Alarm1Siren { get; set; }
        public string Alarm1Accept { get; set; }
        public string Alarm2Siren { get; set; }
        public string Alarm2Accept { get; set; }
        public string Alarm1onActive { get; set; }
        public string Alarm1onClear { get; set; }
        public string Alarm2onActive { get; set; }
        public string Alarm2onClear { get; set; }
        public string onState { get; set; }
        public string offState { get; set; }
        public string localRemote { get; set; }
        public bool FieldEditable { get; set; }
        public bool isOldStyle { get; set; }
        public string readValue { get; set; }

        /// <summary>
        /// Defaults for a new point: local, "On"/"Off" state text, read-only access and an "MIRINIA"
        /// source device.
        /// </summary>
        public AlarmTag()
        {
            localRemote = "0";
            onState = "On";
            offState = "Off";
            access = "Read Only";
            sourceDevice = "MIRINIA";
        }

        /// <summary>
        /// Always clears the flag. It only detaches the block when a node manager has been chosen
        /// and the block's at.Name is a registered connector name. Before Offpageable has ever been
        /// set, NMtoUse is null, so the block is left untouched.
        /// </summary>
        public void cleanupOffPage()
        {
            offpageable = false;

            if (TagBlock != null
                && TagBlock.at != null
                && TagBlock.at.Name != null
                && NMtoUse != null
                && NMtoUse.offpageconnectors.offpageconnectorNames.Contains(TagBlock.at.Name))
            {
                // The block is removed from its connector only if that connector still lists it.
                // The block's own off-page fields are reset either way.
                if(TagBlock.offscreenBlock!=null&&TagBlock.offscreenBlock.theseOffpages.Contains(TagBlock))
                {
                    TagBlock.offscreenBlock.removeItem(TagBlock);
                }
                TagBlock.offscreenBlock = null;
                TagBlock.offscreeninout = null;
                TagBlock.OffPageName = "";
                TagBlock.isOffscreenSource = false;
            }
        }
        
        public bool Offpageable
        {
            get { return offpageable; }
            // Setting this property also chooses the node manager: the basic_settup instance when
            // it is present, otherwise the edit page's. Until it is set, cleanupOffPage has nothing
            // to clean up.
            set{
                if (bas != null)
                {
                    NMtoUse = bas.thisNodeManager;
                }
                else
                {
                    NMtoUse = editPage.NMtoUse;
                }
                // Setting true assumes TagBlock, TagBlock.at and the chosen node manager are all
                // non-null.
                if(value)
                {//mark as offpageable
                    offpageable = true;

                    // If a connector with this block's name already exists, the block joins it.
                    // Either way, the block becomes that connector's source.
                    if(NMtoUse.offpageconnectors.offpageconnectorNames.Contains(TagBlock.at.Name))//is BEING ADDED to existing
                    {
                        OffPageConnector tempOffPage = NMtoUse.offpageconnectors.getOFFpageConnector(TagBlock.at.Name);
                        tempOffPage.addItem(TagBlock);
                        TagBlock.OffPageName = TagBlock.at.Name;
                        TagBlock.isOffscreenSource = true;
                        tempOffPage.Source = TagBlock; 
                    }
                    else//is NEWly paged
                    {
                        // The new connector receives the node manager's connector collection, and
                        // the block is marked as its source just as in the existing-connector
                        // branch.
                        OffPageConnector tempOffPage = new OffPageConnector(TagBlock, TagBlock.at.Name, NMtoUse.offpageconnectors);                        
                        TagBlock.OffPageName = TagBlock.at.Name;
                        TagBlock.isOffscreenSource = true;
                        tempOffPage.Source = TagBlock;
                    }

                }
                else//mark as NOT offpageable
                {
                    cleanupOffPage();
                }
                    
                }
            
        }        
        
        public string Name
		{
			get{return name;}
			set{
                // A null value is ignored entirely, so both the name and the block stay as they
                // were.
                if(value!=null)
                {
                    string oldname = name;                    
                    // The off-page state is read before cleanupOffPage clears it, so the block can
                    // be reattached once the name has changed.
                    bool oldPage = Offpageable;
                    if (value!=oldname&&TagBlock!=null)
                    {
                        cleanupOffPage();

                        // The block's content is serialized to XAML text so its label can be
                        // rewritten by string replacement and then parsed back.
                        string regsave2 = System.Windows.Markup.XamlWriter.Save(TagBlock.Content);
                        string regsav2 = null;
                        // Both names pass through DesignerItem.XamlLabelText, so the search text
                        // and the replacement are built in the same form.
                        string xamlValue = DesignerItem.XamlLabelText(value);
                        string xamlOldname = DesignerItem.XamlLabelText(oldname);
                        // The patterns are tried in order: the "Alarm Tag" placeholder, then the
                        // old name as is, then the old name padded with one space on each side.
                        // Only the first match is replaced.
                        if (regsave2.Contains("Text=\"Alarm Tag\""))
                        {
                            regsav2 = regsave2.Replace("Text=\"Alarm Tag\"", "Text=\"" + xamlValue + "\"");                        
                        }
                        else if (regsave2.Contains("Text=\"" + xamlOldname + "\""))
                        {
                            regsav2 = regsave2.Replace("Text=\"" + xamlOldname + "\"", "Text=\"" + xamlValue + "\"");                        
                        }
                        else if (regsave2.Contains("Text=\" " + xamlOldname + " \""))
                        {
                            regsav2 = regsave2.Replace("Text=\" " + xamlOldname + " \"", "Text=\"" + xamlValue + "\"");                        
                        }
                        else
                        {

                            // With no label to replace, the last 11 characters ("/></Border>") are
                            // cut off. The appended text restores them, so the Text attribute
                            // lands inside the last self-closing element. This relies on the
                            // serialized content ending in exactly that text.
                            regsav2 = regsave2.Substring(0, regsave2.Length - 11);//taking off the /Border> at the end
                            regsav2 = regsav2 + "Text=\"" + xamlValue + "\"/></Border>";
                        }

                        //convert string back to object to save
                        object c = System.Windows.Markup.XamlReader.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(regsav2)));
                        // The parsed XAML yields a new object tree, which replaces the block's
                        // previous content.
                        TagBlock.Content = c;
                    }                        
                    name = value;

                    // Reattachment runs whenever the tag was off-page before, even if the name did
                    // not change.
                    if (oldPage) { Offpageable = true; }
                }
			}
		}
        
        /// <summary>
        /// Chooses between four cases. New-style tags get siren "No" and the Alm.Set_AH/Alm.Rst_AH
        /// actions, except for "Edge Triggered Event" triggers, which get empty actions. Old-style
        /// tags get siren "Yes" and no actions. Event labels must be set before createCompiledTag,
        /// because it copies them.
        /// </summary>
        public void CompileTag()
        {
            
            if (FieldEditable)
            {
                if (!isOldStyle)
                {
                    Alarm1Siren = "No";
                    Alarm2Siren = "No";
                    if (Alarm1Trigger != "Edge Triggered Event")
                    {
                        Alarm1onActive = "Alm.Set_AH()";
                        Alarm1onClear = "Alm.Rst_AH()";
                    }
                    else
                    {
                        Alarm1onActive = "";
                        Alarm1onClear = "";
                    }

                    if (Alarm2Trigger != "Edge Triggered Event")
                    {
                        Alarm2onActive = "Alm.Set_AH()";
                        Alarm2onClear = "Alm.Rst_AH()";
                    }
                    else
                    {
                        Alarm2onActive = "";
                        Alarm2onClear = "";
                    }
                }
                else
                {
                    Alarm1Siren = "Yes";
                    Alarm2Siren = "Yes";
                    Alarm1onActive = "";
                    Alarm1onClear = "";
                    Alarm2onActive = "";
                    Alarm2onClear = "";
                }
                // For field-editable tags, event 1 is labelled by reference to a companion string
                // tag, so this call must run before createCompiledTag. Event 2 still gets a plain
                // label from eventnamechecks.
                createCompiledStringTagAlarm1();
                Alarm2EventName = eventnamechecks(2);
                createCompiledTag();
            }
            else
            {
                // Non-editable tags build no string tag, so CompiledStringTag keeps whatever an
                // earlier compile left in it.
                if(isOldStyle)
                {
                    Alarm1Siren = "Yes";
                    Alarm2Siren = "Yes";
                    Alarm1onActive = "";
                    Alarm1onClear = "";
                    Alarm2onActive = "";
                    Alarm2onClear = "";                                      
                    Alarm1EventName = eventnamechecks(1);
                    Alarm2EventName = eventnamechecks(2);
                    createCompiledTag();
                }
                else
                {
                    Alarm1Siren = "No";
                    Alarm2Siren = "No";
                    if (Alarm1Trigger != "Edge Triggered Event")
                    {
                        Alarm1onActive = "Alm.Set_AH()";
                        Alarm1onClear = "Alm.Rst_AH()";
                    }
                    else
                    {
                        Alarm1onActive = "";
                        Alarm1onClear = "";
                    }

                    if (Alarm2Trigger != "Edge Triggered Event")
                    {
                        Alarm2onActive = "Alm.Set_AH()";
                        Alarm2onClear = "Alm.Rst_AH()";
                    }
                    else
                    {
                        Alarm2onActive = "";
                        Alarm2onClear = "";
                    }
                    Alarm1EventName = eventnamechecks(1);
                    Alarm2EventName = eventnamechecks(2);
                    createCompiledTag();
                }
            }

            
        }

        /// <summary>
        /// Starts from dataLabel. The which argument only picks the mode field (1 for
        /// Alarm1EventMode, 2 for Alarm2EventMode). "Active On" appends onState when Alarm1Trigger
        /// is one of the three listed triggers, and "Active Off" appends offState when
        /// Alarm2Trigger is. For example, dataLabel "Pump" with mode "Active On" and Alarm1Trigger
        /// "Edge Triggered Alarm" gives "Pump On". Any other mode, or another value of which,
        /// returns dataLabel unchanged.
        /// </summary>
        public string eventnamechecks(int which)
        {
            string eventname = dataLabel;
            if (which == 1)
            {
                switch (Alarm1EventMode)
                {
                    case "Active On":
                        switch (Alarm1Trigger)
                        {
                            case "Level Triggered Alarm":
                                eventname = eventname + " " + onState;
                                break;
                            case "Edge Triggered Alarm":
                                eventname = eventname + " " + onState;
                                break;
                            case "Edge Triggered Event":
                                eventname = eventname + " " + onState;
                                break;
                        }
                        break;
                    case "Active Off":
                        switch (Alarm2Trigger)
                        {
                            case "Level Triggered Alarm":
                                eventname = eventname + " " + offState;
                                break;
                            case "Edge Triggered Alarm":
                                eventname = eventname + " " + offState;
                                break;
                            case "Edge Triggered Event":
                                eventname = eventname + " " + offState;
                                break;
                        }
                        break;
                }
            }
            if (which == 2)
            {
                switch (Alarm2EventMode)
                {
                    case "Active On":
                        switch (Alarm1Trigger)
                        {
                            case "Level Triggered Alarm":
                                eventname = eventname + " " + onState;
                                break;
                            case "Edge Triggered Alarm":
                                eventname = eventname + " " + onState;
                                break;
                            case "Edge Triggered Event":
                                eventname = eventname + " " + onState;
                                break;
                        }
                        break;
                    case "Active Off":
                        switch (Alarm2Trigger)
                        {
                            case "Level Triggered Alarm":
                                eventname = eventname + " " + offState;
                                break;
                            case "Edge Triggered Alarm":
                                eventname = eventname + " " + offState;
                                break;
                            case "Edge Triggered Event":
                                eventname = eventname + " " + offState;
                                break;
                        }
                        break;
                }
            }


            return eventname;
        }

        public void createCompiledTag()
        {
            CompiledTag = new Dictionary<string, string>();

            // The address is normalized to five characters: its last three digits, left-padded
            // with zeros and prefixed with "00". For example, "1234" becomes "00234", "12" becomes
            // "00012" and "" becomes "00000". sourceAddress must not be null.
            string tempAd = sourceAddress;
            if (tempAd.Length > 3)
            {
                tempAd = "00" + tempAd.Remove(0, tempAd.Length - 3);
            }
            else if (tempAd.Length == 3)
            {
                tempAd = "00" + tempAd;
            }
            else if (tempAd.Length < 3)
            {
                do
                {
                    tempAd = "0" + tempAd;
                }
                while (tempAd.Length < 3);

                tempAd = "00" + tempAd;
            }


            CompiledTag.Add("Name", Name);
            // For example, with the default device and address "7", this gives "[MIRINIA.00007]".
            CompiledTag.Add("Value", "[" + sourceDevice + "." + tempAd + "]");
            CompiledTag.Add("Extent", "0");
            CompiledTag.Add("Manipulate", "None");
            CompiledTag.Add("Access", access);
            CompiledTag.Add("Sim", "");
            CompiledTag.Add("OnWrite", "");
            CompiledTag.Add("HasSP", "No");
            CompiledTag.Add("Label", dataLabel);
            CompiledTag.Add("Desc", dataDescription);
            CompiledTag.Add("Class", "");
            CompiledTag.Add("FormType", "Two-State");
            CompiledTag.Add("Format / On", onState);
            CompiledTag.Add("Format / Off", offState);
            CompiledTag.Add("ColType", "Two-State");
            CompiledTag.Add("Color/On", "Lime on Black");
            CompiledTag.Add("Color/Off", "Red on Black");
            CompiledTag.Add("Event1 / Mode", Alarm1EventMode);
            // A disabled event still writes every Event1 key, with blank values except Delay "0"
            // and Priority "1", so the dictionary has the same keys whatever the mode.
            if (Alarm1EventMode == "Disabled")
            {
                CompiledTag.Add("Event1 / Label", "");
                CompiledTag.Add("Event1 / Enable", "");
                CompiledTag.Add("Event1 / Trigger", "");
                CompiledTag.Add("Event1 / Delay", "0");
                CompiledTag.Add("Event1 / Accept", "");
                CompiledTag.Add("Event1 / Priority", "1");
                CompiledTag.Add("Event1 / Siren", "");
                CompiledTag.Add("Event1 / OnActive", "");
                CompiledTag.Add("Event1 / OnAccept", "");
                CompiledTag.Add("Event1 / OnClear", "");
            }
            else
            {
                CompiledTag.Add("Event1 / Label", Alarm1EventName);
                CompiledTag.Add("Event1 / Enable", Alarm1Enable);
                CompiledTag.Add("Event1 / Trigger", Alarm1Trigger);
                CompiledTag.Add("Event1 / Delay", "0");
                CompiledTag.Add("Event1 / Accept", Alarm1Accept);
                CompiledTag.Add("Event1 / Priority", "1");
                CompiledTag.Add("Event1 / Siren", Alarm1Siren);
                CompiledTag.Add("Event1 / OnActive", Alarm1onActive);
                CompiledTag.Add("Event1 / OnAccept", "");
                CompiledTag.Add("Event1 / OnClear", Alarm1onClear);
            }

            // Event 2 follows the same all-keys rule as event 1, using its own mode, label,
            // enable, trigger, accept, siren and action fields.
            CompiledTag.Add("Event2 / Mode", Alarm2EventMode);
            if (Alarm2EventMode == "Disabled")
            {
                CompiledTag.Add("Event2 / Label", "");
                CompiledTag.Add("Event2 / Enable", "");
                CompiledTag.Add("Event2 / Trigger", "");
                CompiledTag.Add("Event2 / Delay", "0");
                CompiledTag.Add("Event2 / Accept", "");
                CompiledTag.Add("Event2 / Priority", "1");
                CompiledTag.Add("Event2 / Siren", "");
                CompiledTag.Add("Event2 / OnActive", "");
                CompiledTag.Add("Event2 / OnAccept", "");
                CompiledTag.Add("Event2 / OnClear", "");
            }
            else
            {
                CompiledTag.Add("Event2 / Label", Alarm2EventName);
                CompiledTag.Add("Event2 / Enable", Alarm2Enable);
                CompiledTag.Add("Event2 / Trigger", Alarm2Trigger);
                CompiledTag.Add("Event2 / Delay", "0");
                CompiledTag.Add("Event2 / Accept", Alarm2Accept);
                CompiledTag.Add("Event2 / Priority", "1");
                CompiledTag.Add("Event2 / Siren", Alarm2Siren);
                CompiledTag.Add("Event2 / OnActive", Alarm2onActive);
                CompiledTag.Add("Event2 / OnAccept", "");
                CompiledTag.Add("Event2 / OnClear", Alarm2onClear);
            }
            // Both trigger slots are always written as disabled, and object-default security is
            // applied.
            CompiledTag.Add("Trigger1 / Mode", "Disabled");
            CompiledTag.Add("Trigger2 / Mode", "Disabled");
            CompiledTag.Add("Sec / Access", "Default for Object");
        }

        /// <summary>
        /// Builds a non-retentive companion tag named after this tag with "_S" appended, for
        /// example "AT1" gives "AT1_S". It then points Alarm1EventName at it as "=AT1_S", which
        /// createCompiledTag later copies into the Event1 label.
        /// </summary>
        public void createCompiledStringTagAlarm1()
        {
            CompiledStringTag = new Dictionary<string, string>();

            CompiledStringTag.Add("Name", Name + "_S");
            CompiledStringTag.Add("Value", "");
            CompiledStringTag.Add("Extent", "0");
            CompiledStringTag.Add("Persist", "Non-Retentive");
            CompiledStringTag.Add("Sim", "");
            CompiledStringTag.Add("OnWrite", "");
            CompiledStringTag.Add("Label", dataLabel + " Alarm");
            CompiledStringTag.Add("Desc", "");
            CompiledStringTag.Add("Class", "");
            CompiledStringTag.Add("FormType", "General");
            CompiledStringTag.Add("ColType", "Fixed");
            CompiledStringTag.Add("Color / Color", "White on Black");
            CompiledStringTag.Add("Sec / Access", "Default for Object");

            Alarm1EventName = "=" + Name + "_S";
        }

        /// <summary>
        /// Uses the same "_S" name as the alarm-1 version and replaces the dictionary outright, so
        /// only one of the two string tags can be held at a time. It holds a 40-character string
        /// format, and this variant points Alarm2EventName at the companion tag.
        /// </summary>
        public void createCompiledStringTagAlarm2()
        {
            CompiledStringTag = new Dictionary<string, string>();

            CompiledStringTag.Add("Name", Name + "_S");
            CompiledStringTag.Add("Value", "actualstring,swapout");
            CompiledStringTag.Add("Extent", "");
            CompiledStringTag.Add("Persist", "");
            CompiledStringTag.Add("Sim", "");
            CompiledStringTag.Add("OnWrite", "");
            CompiledStringTag.Add("Label", dataLabel + " Alarm");
            CompiledStringTag.Add("Desc", "");
            CompiledStringTag.Add("Class", "");
            CompiledStringTag.Add("FormType", "String");
            CompiledStringTag.Add("Format / Template", "");
            CompiledStringTag.Add("Format / Length", "40");
            CompiledStringTag.Add("ColType", "Fixed");
            CompiledStringTag.Add("Sec / Access", "Default for Object");

            Alarm2EventName = "=" + Name + "_S";
        }
    }
}
