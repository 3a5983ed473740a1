/*
 * Gathers every connected data tag flag and alarm tag flag from all node pages and turns them into
 * one comma-separated text of bracketed sections, each with a caption row and one row per tag. The
 * node manager's default tags and generated phantom I/O tags are added to the same text. The
 * constructor collects the tag lists once, and prepareDataTagList compiles each tag and joins the
 * sections in a fixed order. constructTagCRC hashes that text and stores the result in
 * GlobalVariables.CalculatedTagCRC, which addTagCRC reads back to append a CRC row, so the CRC
 * must be computed before it is appended. ExportDataTagList runs these steps in that order and
 * writes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using BelviLia;

namespace DalsaNex.OutBuffer
{
    /// <summary>
    /// This, I think, is the class that will be written to the buid file at the end of it all.
    /// </summary>
    public class DataTagList
    {
        #region Properties
        /// <summary>
        /// Data tags in collection order: node index first, then page key order, then within each
        /// page the non-referencing tags before the referencing ones. This order carries straight
        /// into the output rows and therefore into the CRC.
        /// </summary>
        public List<DataTag> dTList;
        /// <summary>
        /// Alarm tags from every page, in the same node and page order as the data tags;
        /// prepareDataTagList skips any null entry in this list.
        /// </summary>
        public List<AlarmTag> aTList;
        /// <summary>
        /// The Node Manager for the system, it holds all of the pages and control properties.
        /// </summary>
        private NodeManager OurNodeManager;

        //This is a list of default tag types(sort of lookups for tag types and description properties)
        private string[] defaultExistingTypes = 
        {
            "[Numeric.1.0]","[Flag.5.2]","[String.8.1]","[String.0.1]"
        };

        //This is the list of all DefaultTag information
        private Dictionary<string, List<DefaultTag>> TypedTags = new Dictionary<string, List<DefaultTag>>();
        #endregion

        #region External Methods
        /// <summary>
        /// Builds the data and alarm tag lists from every page of every node.
        /// </summary>
        /// <param name="thisNodeManager">
        /// The node manager that owns all of the nodes and their pages.
        /// </param>
        public DataTagList(NodeManager thisNodeManager)
        {
            // Kept for later use, because buildDefTagsByType and prepareDataTagList read its
            // DefaultTagList each time the text is prepared. Default tags therefore reflect the
            // manager's state at that moment, while the data and alarm lists are fixed here.
            OurNodeManager = thisNodeManager;
            dTList = new List<DataTag>();
            aTList = new List<AlarmTag>();
            // Node indices are probed in ascending order from 0 up to
            // GlobalVariables.MAX_NUM_NODES - 1, and gaps in the node dictionary are skipped; a
            // node stored under a key outside that range is never visited.
            for (int i = 0; i < GlobalVariables.MAX_NUM_NODES; i++)
            {
                if (thisNodeManager.Nodes.ContainsKey(i))
                {
                    foreach (int key in thisNodeManager.Nodes[i].NodePages.Keys)
                    {
                        // Both helpers append to the list they are given and return that same
                        // instance, so these assignments keep one list object; pages are visited
                        // in the order the NodePages dictionary enumerates its keys.
                        dTList = buildDatatagList(thisNodeManager.Nodes[i].NodePages[key], dTList);
                        aTList = buildAlarmtagList(thisNodeManager.Nodes[i].NodePages[key], aTList);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the data tags of a page to the list, the referencing tags after the others.
        /// </summary>
        /// <param name="dc">"In": DesignerCanvas - Which page is being asked about for children</param>
        /// <param name="temp">"In": List of data tags collected so far</param>
        /// <returns></returns>
        private static List<DataTag> buildDatatagList(DesignerCanvas dc, List<DataTag> temp)
        {           
            // Referencing tags are held back so they follow all non-referencing tags of this page.
            // Example: children A (plain), B (referencing), C (plain) are added as A, C, B.
            List<DataTag> refList = new List<DataTag>();
            // Only direct children of the canvas that are DesignerItems are scanned. A flag not yet
            // connected has no tag and is passed over.
            foreach (DesignerItem x in dc.Children.OfType<DesignerItem>())
            {
                DesignerItem di = x;
                if (di.itemType == "DataTagFlag" && di.dt != null)
                {
                    if (!di.dt.referencing)
                    {
                        temp.Add(di.dt);
                    }
                    else
                    {
                        refList.Add(di.dt);
                    }
                }
            }

            // The held-back referencing tags are appended in their original child order, after
            // this page's plain tags but before any tag of the next page.
            foreach (DataTag dt in refList)
            {
                temp.Add(dt);
            }

            return temp;
        }
        /// <summary>
        /// Appends the alarm tag of every direct DesignerItem child whose itemType is AlarmTagFlag,
        /// in child order, with no reordering.
        /// </summary>
        private static List<AlarmTag> buildAlarmtagList(DesignerCanvas dc, List<AlarmTag> temp)
        {       
            foreach (DesignerItem x in dc.Children.OfType<DesignerItem>())
            {
                DesignerItem di = x;
                if (di.itemType == "AlarmTagFlag")
                {
                    temp.Add(di.at);
                }
            }

            return temp;
        }

        /// <summary>
        /// Caption row for the [String.0.1] section. Its 15 comma-separated column names line up by
        /// position with the 15 fields of each row from buildNameStringID, buildNameStringVer and
        /// buildNameStringDes.
        /// </summary>
        private static string buildNameStringDef()
        {
            string nameDef = null;
            nameDef = "Name,Value,Extent,Length,Encode,Access,Sim,OnWrite,Label,Desc,Class,FormType,ColType,Color / Color,Sec / Access";

            return nameDef;
        }
        private static string buildNameStringID()
        {
            string nameId = null;
            // Appending to a null string yields just the appended text, so the first += starts the
            // row. The quotes around Pump Set Controller keep that value as one field when it is
            // split on commas.
            nameId += "Blockware.ID,";
            nameId += "[MIRINIA.409001],0,";
            // The fourth field, under the Length caption, is 16 here and in the Ver row, and 32 in
            // the Desc row.
            nameId += 16.ToString() + ",None,Read and Write,\"Pump Set Controller\",,Blockware ID,,,General,Fixed,White on Black,Default for Object";

            return nameId;
        }
        private static string buildNameStringVer()
        {
            string nameVer = null;
            nameVer += "Blockware.Ver,";
            nameVer += "[MIRINIA." + 409017 + "],0,";
            nameVer += 16.ToString() + ",None,Read and Write,\"Pump Set Controller\",,Blockware Revision,,,General,Fixed,White on Black,Default for Object";

            return nameVer;
        }
        private static string buildNameStringDes()
        {
            string nameDes = null;
            nameDes += "Blockware.Desc,";
            nameDes += "[MIRINIA." + 409033 + "],0,";
            nameDes += 32.ToString() + ",None,Read and Write,\"Pump Set Controller\",,Blockware Description,,,General,Fixed,White on Black,Default for Object";

            return nameDes;
        }

        /// <summary>
        /// Rebuilds TypedTags from scratch and returns one text block per tag type. For a type not
        /// in defaultExistingTypes, the block carries its own header and caption. Example: type [X]
        /// with categories Name,Value and tags (a,1) and (b,2) gives [X], a blank line, Name,Value,
        /// then a,1 and b,2 on separate lines. For the four standard types only the value rows are
        /// produced, each preceded by a newline, because prepareDataTagList supplies those headers
        /// and captions itself.
        /// </summary>
        private Dictionary<string, string> buildDefTagsByType()
        {
            try
            {
                Dictionary<string, string> defTagsByType = new Dictionary<string, string>();
                // TypedTags is reset on each call. prepareDataTagList later reads
                // TypedTags[type][0].Categories, so this method must have filled it first.
                TypedTags = new Dictionary<string, List<DefaultTag>>();

                // accumulate list of typed tags
                if (OurNodeManager != null && OurNodeManager.DefaultTagList != null)
                {
                    foreach (DefaultTag dt in OurNodeManager.DefaultTagList)
                    {
                        // Tags are grouped by their exact Type string and keep their original
                        // order within each group. The first tag of a group is the one whose
                        // Categories become its caption.
                        if (TypedTags.ContainsKey(dt.Type))
                        {
                            TypedTags[dt.Type].Add(dt);
                        }
                        else
                        {
                            List<DefaultTag> tempList = new List<DefaultTag>();
                            tempList.Add(dt);
                            TypedTags.Add(dt.Type, tempList);
                        }
                    }
                    // go through each type of tag
                    foreach (string typeString in TypedTags.Keys)
                    {
                        string typed = null;
                        bool isDefault = false;
                        // Standard types are matched by exact, case-sensitive comparison against
                        // the four bracketed names.
                        for (int i = 0; i < defaultExistingTypes.Length; i++)
                        {
                            if (defaultExistingTypes[i] == typeString)
                            {
                                isDefault = true;
                                break;
                            }
                        }
                        if (!isDefault)
                        {
                            typed = typeString + "\n\n";
                            // Only the first tag's Categories are used as the caption for the
                            // whole group, so all tags of one type share that column layout.
                            string cats = string.Join(",", TypedTags[typeString][0].Categories);
                            typed += cats;
                            foreach (DefaultTag tempTag in TypedTags[typeString])
                            {
                                typed += "\n" + string.Join(",", tempTag.Values);
                            }
                        }
                        else
                        {
                            // typed starts as null here, and null plus a string gives the string,
                            // so the block begins with a newline. Each group holds at least one
                            // tag, so the block is never left null.
                            foreach (DefaultTag tempTag in TypedTags[typeString])
                            {
                                typed += "\n" + string.Join(",", tempTag.Values);
                            }
                        }
                        // Each type appears once as a key in TypedTags, so Add never meets a
                        // duplicate key here.
                        defTagsByType.Add(typeString, typed);
                    }

                }
                return defTagsByType;
            }
            catch (Exception ex)
            {
                // Any failure is reported in a message box and turned into a null result.
                // prepareDataTagList then skips all sections and returns null.
                MessageBox.Show("DefaultTagList Could Not Be Built By Type\n\n" + ex.Message + "\n" + ex.Source, "Error", MessageBoxButton.OK);
                return null;
            }
        }

        public ushort constructTagCRC(bool OldStyle)
        {
            ushort crc = 0;
            CRC16 crccalc = new CRC16();
            // The text comes from a fresh prepareDataTagList call, which recompiles every tag. The
            // hash therefore covers everything except the CRC row that addTagCRC appends later.
            string tags = prepareDataTagList(OldStyle);
            
            // Encoding.ASCII replaces any character outside ASCII with a question mark before
            // hashing.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(tags);

            crc = crccalc.CRCrev16(inputBytes);
            // Stored globally so that addTagCRC can write the same value into the CRC row.
            GlobalVariables.CalculatedTagCRC = crc;
            return crc;
        }

        /// <summary>
        /// Constructs a tag file to put up IO data
        /// </summary>
        /// <returns>Text file as string</returns>
        public string prepareDataTagList(bool OldStyle)
        {
            string Output = null;//Complete Data Tag List that will be written out.

            //Report Lists that I put all of the tags into before putting them all together
            List<string> rlAna = new List<string>();
            // Unlike the other section lists, this one starts empty. Every Multi-State tag adds
            // its own [Numeric.6.0] header, caption and value row, so each such tag contributes
            // three entries.
            List<string> rlCmdAna = new List<string>();
            List<string> rlDig = new List<string>();
            List<string> rlCmdDig = new List<string>();
            List<string> rlOth = new List<string>();
            List<string> rlDefByType = new List<string>();
            List<string> rlPhantomTags = new List<string>();

            //varaiables to keep track of if the Caption strings are already in, ignore it.
            bool isDatatagsCaptioned = false;
            // isAlarmDigtagsCaptioned is shared by non-numeric data tags and alarm tags, so
            // whichever reaches rlDig first supplies its caption.
            bool isAlarmDigtagsCaptioned = false;
            bool isAlarmStringtagsCaptioned = false;
            bool isNameDescCaptioned = false;

            //Section headers
            rlAna.Add("[Numeric.1.0]\n");
            // Each section list below begins with its bracketed header, so later checks count it
            // as having content only when Count exceeds 1.
            rlDig.Add("[Flag.5.2]\n");
            rlCmdDig.Add("[String.8.1]\n");
            rlOth.Add("[String.0.1]\n");
            rlPhantomTags.Add("[Flag.5.2]\n");

            //Gets the default tags grouped by type from the NodeManager
            Dictionary<string, string> defTagsByType = buildDefTagsByType();

            // A null here means building the default tags failed. Output is only appended inside
            // this block, so every section is skipped and the method returns null.
            if (defTagsByType != null)
            {
                foreach (DataTag tempTag in dTList)
                {
                    if (tempTag != null)
                    {
                        // createTag fills CompiledTag, and its FormType entry then picks the
                        // section: Numeric goes to [Numeric.1.0], Multi-State to its own
                        // [Numeric.6.0] block, and any other value to [Flag.5.2].
                        tempTag.createTag();
                        if (tempTag.CompiledTag["FormType"] == "Numeric")
                        {
                            if (!isDatatagsCaptioned)
                            {
                                string tempOut = null;
                                // The caption is taken from the keys of the first numeric tag.
                                // Later numeric rows are written from their values alone, so they
                                // rely on sharing that key order.
                                tempOut += string.Join(",", tempTag.CompiledTag.Keys);
                                rlAna.Add(tempOut);
                                isDatatagsCaptioned = true;
                            }
                            string tempOut1 = null;
                            tempOut1 += string.Join(",", tempTag.CompiledTag.Values);
                            rlAna.Add(tempOut1);
                        }
                        else if (tempTag.CompiledTag["FormType"] == "Multi-State")
                        {
                            rlCmdAna.Add("[Numeric.6.0]\n");
                            string tempOut = null;
                            tempOut += string.Join(",", tempTag.CompiledTag.Keys);
                            rlCmdAna.Add(tempOut);
                            string tempOut1 = null;
                            tempOut1 += string.Join(",", tempTag.CompiledTag.Values);
                            rlCmdAna.Add(tempOut1);
                        }
                        else
                        {
                            // Every other FormType lands in the [Flag.5.2] list, together with the
                            // alarm rows added further down.
                            if (!isAlarmDigtagsCaptioned)
                            {
                                string tempOut = null;
                                tempOut += string.Join(",", tempTag.CompiledTag.Keys);
                                rlDig.Add(tempOut);
                                isAlarmDigtagsCaptioned = true;
                            }
                            string tempOut1 = null;
                            tempOut1 += string.Join(",", tempTag.CompiledTag.Values);
                            rlDig.Add(tempOut1);
                        }
                    }

                }

                //Digital Alarm tags
                {
                    // Standard numeric defaults get a second [Numeric.1.0] block with their own
                    // caption from the first default's Categories, since their columns can differ
                    // from the data tags' keys. A fresh header is added only when data tag rows
                    // already sit under the first header.
                    if (defTagsByType.ContainsKey("[Numeric.1.0]"))
                    {
                        if (rlAna.Count > 1)
                        {
                            rlAna.Add("[Numeric.1.0]\n");
                        }
                        string tempOut = null;
                        // buildDefTagsByType filled TypedTags with the same keys as defTagsByType,
                        // so this lookup finds the entry that ContainsKey just confirmed.
                        tempOut += string.Join(",", TypedTags["[Numeric.1.0]"][0].Categories);
                        rlAna.Add(tempOut);
                        isDatatagsCaptioned = true;
                        rlAna.Add(defTagsByType["[Numeric.1.0]"]);
                    }
                    foreach (AlarmTag tempTag in aTList)
                    {
                        if (tempTag != null)
                        {
                            // isOldStyle must be set before CompileTag so that the compiled rows
                            // reflect the requested style.
                            tempTag.isOldStyle = OldStyle;
                            tempTag.CompileTag();
                            if (!isAlarmDigtagsCaptioned)
                            {
                                string tempOut = null;
                                tempOut += string.Join(",", tempTag.CompiledTag.Keys);
                                rlDig.Add(tempOut);
                                isAlarmDigtagsCaptioned = true;
                            }
                            string tempOut1 = null;
                            tempOut1 += string.Join(",", tempTag.CompiledTag.Values);
                            rlDig.Add(tempOut1);
                            // An alarm tag may also produce a string row. Those rows go to the
                            // [String.8.1] list, which gets its own one-time caption.
                            if (tempTag.CompiledStringTag != null)
                            {
                                if (!isAlarmStringtagsCaptioned)
                                {
                                    string tempOut = null;
                                    tempOut += string.Join(",", tempTag.CompiledStringTag.Keys);
                                    rlCmdDig.Add(tempOut);
                                    isAlarmStringtagsCaptioned = true;
                                }
                                string tempOut2 = null;
                                tempOut2 += string.Join(",", tempTag.CompiledStringTag.Values);
                                rlCmdDig.Add(tempOut2);
                            }
                        }
                    }
                    {
                        //Default Categorized Tags
                        if (defTagsByType.ContainsKey("[Flag.5.2]"))
                        {
                            // This follows the same rule as the numeric defaults: a new [Flag.5.2]
                            // header is added only when rlDig already holds a caption or rows, and
                            // then the defaults' own caption follows.
                            if (rlDig.Count > 1)
                            {
                                rlDig.Add("[Flag.5.2]\n");
                            }
                            string tempOut = null;
                            tempOut += string.Join(",", TypedTags["[Flag.5.2]"][0].Categories);
                            rlDig.Add(tempOut);
                            isAlarmDigtagsCaptioned = true;
                            rlDig.Add(defTagsByType["[Flag.5.2]"]);
                        }
                        if (defTagsByType.ContainsKey("[String.8.1]"))
                        {
                            // The same header rule applies to the [String.8.1] defaults when alarm
                            // string rows are already present.
                            if (rlCmdDig.Count > 1)
                            {
                                rlCmdDig.Add("[String.8.1]\n");
                            }
                            string tempOut = null;
                            tempOut += string.Join(",", TypedTags["[String.8.1]"][0].Categories);
                            rlCmdDig.Add(tempOut);
                            isAlarmStringtagsCaptioned = true;
                            rlCmdDig.Add(defTagsByType["[String.8.1]"]);
                        }
                        // isNameDescCaptioned is always false at this point, so the name caption
                        // and the three fixed name rows are written on every call.
                        if (!isNameDescCaptioned)
                        {
                            rlOth.Add(buildNameStringDef());
                            isNameDescCaptioned = true;
                        }
                        rlOth.Add(buildNameStringID());
                        rlOth.Add(buildNameStringVer());
                        rlOth.Add(buildNameStringDes());

                        // Standard [String.0.1] defaults get no caption of their own and sit under
                        // the name caption above.
                        if (defTagsByType.ContainsKey("[String.0.1]"))
                        {
                            rlOth.Add(defTagsByType["[String.0.1]"]);
                        }
                        // Non-standard types already carry their header and caption from
                        // buildDefTagsByType. Each block is followed by two newlines, and the
                        // blocks appear in dictionary enumeration order.
                        foreach (string key in defTagsByType.Keys)
                        {
                            bool isDefault = false;
                            foreach (string key1 in defaultExistingTypes)
                            {
                                if (key == key1)
                                {
                                    isDefault = true;
                                    break;
                                }
                            }
                            if (!isDefault)
                            {
                                rlDefByType.Add(defTagsByType[key] + "\n\n");
                            }
                        }
                        //pull it all together..
                        if (rlOth.Count > 1)
                        {
                            // Sections are emitted in this fixed order: [String.0.1],
                            // [String.8.1], [Numeric.1.0], [Flag.5.2], non-standard types,
                            // Multi-State blocks, then phantom tags. Two newlines follow each slot
                            // whether it had content or not, so empty sections still leave blank
                            // lines.
                            Output += string.Join("\n", rlOth.ToArray());
                        }
                        Output += "\n"; Output += "\n";
                        if (rlCmdDig.Count > 1)
                        {
                            Output += string.Join("\n", rlCmdDig.ToArray());
                        }
                        Output += "\n"; Output += "\n";

                        if (rlAna.Count > 1)
                        {
                            Output += string.Join("\n", rlAna.ToArray());
                        }
                        Output += "\n"; Output += "\n";

                        if (rlDig.Count > 1)
                        {
                            Output += string.Join("\n", rlDig.ToArray());
                        }
                        Output += "\n"; Output += "\n";

                        if (rlDefByType.Count > 0)
                        {
                            Output += string.Join("\n", rlDefByType.ToArray());
                        }
                        Output += "\n"; Output += "\n";
                        if (rlCmdAna.Count > 1)
                        {
                            Output += string.Join("\n", rlCmdAna.ToArray());
                        }
                        Output += "\n"; Output += "\n";

                        PhantomTagCollection PhantomTagCollection; // collect information about Nodes and the pages they point to
                        // Phantom tags are produced only when the node manager has a default tag
                        // list. The collection is built from that list, and scanForOverrides is
                        // run against the node manager before any tag is built.
                        if (OurNodeManager.DefaultTagList != null)
                        {
                            PhantomTagCollection = new PhantomTagCollection(OurNodeManager.DefaultTagList);
                            PhantomTagCollection.scanForOverrides(OurNodeManager);

                            // Iterate over all Nodes to find pointers to other Nodes so that we can list the relevant phantom tags in the datataglist
                            rlPhantomTags.Add("Name,Value,Extent,FlagTreatAs,TakeBit,Manipulate,Access,Sim,OnWrite,HasSP,Label,Desc,Class,FormType,Format / On,Format / Off,ColType,Color / On,Color / Off,Event1 / Mode,Event2 / Mode,Trigger1 / Mode,Trigger2 / Mode,Sec / Access");

                            // rlPhantomTags already starts with a [Flag.5.2] header, so NodedDins
                            // and then NodedRouts form one more discrete section under the caption
                            // above. buildTag must run before CommaSeperatedTagInfo is read,
                            // because it fills that array.
                            foreach (List<PhantomTag> lpt in PhantomTagCollection.NodedDins)
                            {
                                foreach (PhantomTag pt in lpt)
                                {
                                    pt.buildTag();
                                    rlPhantomTags.Add(string.Join(",", pt.CommaSeperatedTagInfo));
                                }
                            }
                            foreach (List<PhantomTag> lpt in PhantomTagCollection.NodedRouts)
                            {
                                foreach (PhantomTag pt in lpt)
                                {
                                    pt.buildTag();
                                    rlPhantomTags.Add(string.Join(",", pt.CommaSeperatedTagInfo));
                                }
                            }

                            // Analog phantom tags follow in their own [Numeric.1.0] block. Its
                            // caption lists the 37 columns that PhantomTag.buildTag fills for
                            // analog points, NodedAins before NodedAouts.
                            rlPhantomTags.Add("[Numeric.1.0]\n");
                            rlPhantomTags.Add("Name,Value,Extent,Manipulate,TreatAs,Access,RdMode,ScaleTo,DataMin,DataMax,DispMin,DispMax,Sim,OnWrite,HasSP,Label,Desc,Class,FormType,LimitMin,LimitMax,LimitType,Format / Radix,Format / Signed,Format / Before,Format / After,Format / Leading,Format / Group,Format / Prefix,Format / Units,ColType,Event1 / Mode,Event2 / Mode,Trigger1 / Mode,Trigger2 / Mode,QuickPlot / Mode,Sec / Access");
                            foreach (List<PhantomTag> lpt in PhantomTagCollection.NodedAins)
                            {
                                foreach (PhantomTag pt in lpt)
                                {
                                    pt.buildTag();
                                    rlPhantomTags.Add(string.Join(",", pt.CommaSeperatedTagInfo));
                                }
                            }
                            foreach (List<PhantomTag> lpt in PhantomTagCollection.NodedAouts)
                            {
                                foreach (PhantomTag pt in lpt)
                                {
                                    pt.buildTag();
                                    rlPhantomTags.Add(string.Join(",", pt.CommaSeperatedTagInfo));
                                }
                            }

                            // On this path the list already holds two headers and two captions, so
                            // this test always passes.
                            if (rlPhantomTags.Count > 0)
                            {
                                Output += string.Join("\n", rlPhantomTags.ToArray());
                            }
                        }
                    }
                }
            }
            return Output;
        }

        /// <summary>
        /// Appends a final [Numeric.1.0] section holding one row for the tag CRC, read from
        /// GlobalVariables.CalculatedTagCRC. constructTagCRC must have run on the same text first.
        /// With the leading newline entry and the join separators, the input is followed by two
        /// newlines, the header, a blank line, the caption and the row.
        /// </summary>
        public string addTagCRC(string tags)
        {
            string addTags = tags;
            List<string> rlOth = new List<string>();
            rlOth.Add("\n");
            rlOth.Add("[Numeric.1.0]\n");
            rlOth.Add("Name,Value,Extent,Manipulate,TreatAs,Access,RdMode,ScaleTo,DataMin,DataMax,DispMin,DispMax,Sim,OnWrite,HasSP,Label,Desc,Class,FormType,LimitMin,LimitMax,LimitType,Format / Radix,Format / Signed,Format / Before,Format / After,Format / Leading,Format / Group,Format / Prefix,Format / Units,ColType,Event1 / Mode,Event1 / Label,Event1 / Value,Event1 / Enable,Event1 / Trigger,Event1 / Delay,Event1 / Accept,Event1 / Priority,Event1 / Siren,Event1 / OnActive,Event1 / OnClear,Event2 / Mode,Trigger1 / Mode,Trigger2 / Mode,QuickPlot / Mode,Sec / Access");
            // ToString("X") gives uppercase hex with no padding. For example, a CRC of 0x0A3F is
            // written as 0xA3F, and 255 as 0xFF.
            string tagcrc = GlobalVariables.CalculatedTagCRC.ToString("X");
            rlOth.Add("OIT.CRC.InternalTagCRC,0x" + tagcrc + 
                ",,None,,,,,,,,,,,No, Configuration Tag  CRC (Internal),,,Numeric,,,Automatic,Hexadecimal,,4,,,No,,,General,Data Mismatch, OIT vs MIRINIA Tag Mismatch,MIRINIA.System.Config.TagCRC,,Level Triggered Alarm,1000,Automatic,1,No,,,Disabled,Disabled,Disabled,Disabled,Default for Object");
            addTags += string.Join("\n", rlOth.ToArray());
            return addTags;
        }

        /// <summary>
        /// Writes the datataglist out to a specified file name, this file should be in the directory
        /// that the proper node is in for it to be built and there should only be 1 per node, if there
        /// are more then it will not compile on the OIT.
        /// </summary>
        /// <param name="filename">Expects to pass in the name of the file to write</param>
        public void ExportDataTagList(string filename, bool OldStyle)
        {
            // A null file name does nothing. Otherwise the text is prepared, constructTagCRC
            // prepares it again and stores the CRC, and the CRC row is appended to the first text.
            // Both preparations give the same text as long as the tags and default lists don't
            // change between them.
            if (filename != null)
            {
                string temp = prepareDataTagList(OldStyle);
                constructTagCRC(OldStyle);
                temp = addTagCRC(temp);
                FileIO.WriteToTextFile(filename, temp);
            }
        }
        #endregion
    }
}
