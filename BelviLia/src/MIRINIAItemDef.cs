/*
 * Loads every item definition file found in the ItemDefs folder beside the application into one
 * MIRINIAItemDef per version, held in the static AvailableDefs list that is filled when the class
 * is first used. Each instance parses its XML file in document order: global limits set the limit
 * and version properties, enumerations fill two enum maps, and BlockInput, BlockOutput and Block
 * elements become template Input, Output and Block objects stored through PutInputItem,
 * PutOutputItem and PutBlockItem. A block clones the input and output templates already stored
 * when it is parsed, so those elements must come earlier in the file. Callers find a definition by
 * version with GetItemDef or GetMemAdjustedItemDef, which overwrites that shared instance's memory
 * limits, and then take fresh copies of items, blocks or whole environments of persistent ones.
 * The version scan also loads a firmware compatibility table into GlobalVariables.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Xml.XPath;
namespace BelviLia
{
    public class MIRINIAItemDef : MIRINIAItemSet
    {
        /// <summary>
        /// A definition file is named by this prefix, then the version digits, then a trailing "A",
        /// e.g. "fscdef12A" for version 12; GetAvailableMIRINIAVersions relies on both the prefix
        /// and the "A" suffix to recognise files.
        /// </summary>
        const string _sItemDefPrefix = "fscdef"; // file prefix: "fscdefxxx"
        /// <summary>
        /// Subfolder of the application base directory that is scanned for definition files and the
        /// firmware table.
        /// </summary>
        const string _sItemDefFolder = "ItemDefs";

        #region Class Variables
        private Dictionary<string, MIRINIAItemGroup> m_groupMap = new Dictionary<string, MIRINIAItemGroup>();
        private Dictionary<string, MIRINIAItemGroup> m_hisgroupMap = new Dictionary<string, MIRINIAItemGroup>();
        List<string> groupRoots = new List<string>();
        List<string> hisgroupRoots = new List<string>();
        List<string> histories = new List<string>();
        private XPathDocument m_xmlDocA;
        private XPathNavigator m_navA;
        private string m_sFileA = "";
        private Common m_common;
        private string MIRINIAPassword;
        private int DefVersion;

        /// <summary>
        /// Maps a version number to the ConversionFunc texts listed under that version, filled by
        /// ProcessConversion; a second entry for the same version replaces the first.
        /// </summary>
        public Dictionary<double, List<string>> ConversionFuncs = new Dictionary<double, List<string>>();
        private string VersionString;

        // Define EnumMap
        private Dictionary<string, MIRINIAEnumGroup> EnumGroupMap = new Dictionary<string, MIRINIAEnumGroup>();
        /// <summary>
        /// Keyed by enum identifier across all groups, so identifiers are treated as unique for the
        /// whole definition; AddEnumGroup lets a later duplicate replace the earlier entry.
        /// </summary>
        private Dictionary<string, MIRINIAEnum> EnumIdentifierMap = new Dictionary<string, MIRINIAEnum>();

        #endregion

        /// <summary>
        /// Builds one definition per version string found on disk, in the order Directory.GetFiles
        /// returned the files; runs from the AvailableDefs static initializer and from
        /// clearItemDefs.
        /// </summary>
        private static List<MIRINIAItemDef> LoadMIRINIADefs()
        {
            List<MIRINIAItemDef> itemDefs = new List<MIRINIAItemDef>();
            List<string> availableVersions = GetAvailableMIRINIAVersions();
            foreach (string version in availableVersions)
            {
                // Int16.Parse rejects anything but a number, so a file named like "fscdefXA"
                // throws here; during static initialisation that surfaces as a
                // TypeInitializationException on first use of the class.
                itemDefs.Add(new MIRINIAItemDef(Int16.Parse(version)));
            }
            return itemDefs;
        }

        /// <summary>
        /// Private, so instances exist only through LoadMIRINIADefs; the version number both names
        /// the file to read and becomes the value returned by Version.
        /// </summary>
        private MIRINIAItemDef(int Version)
        {

            m_common = new Common();
            // Load the Items.xml file that is associated
            // with the supplied version.
            string binFolder = System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory);
            // Builds the path without the "A" suffix, e.g. version 12 gives
            // "<bin>\ItemDefs\fscdef12"; LoadItemDefFile appends the suffix.
            string miriniaDefFileName = binFolder + string.Format("\\{0}\\{1}{2}", _sItemDefFolder, _sItemDefPrefix, Version);

            // Set before loading so Version is valid even while the file is being parsed.
            DefVersion = Version;
            LoadItemDefFile(miriniaDefFileName);
        }

        #region Static Methods
        //A version independent way to get the Item definition file from the manager
        public static MIRINIAItemDef GetItemDef(int ver)
        {
            // Linear search of the loaded definitions by the version parsed from the file name;
            // the first match wins and null means no file for that version was found.
            foreach (MIRINIAItemDef itemDef in AvailableDefs)
            {
                if (itemDef.Version == ver)
                {
                    return itemDef;
                }
            }
            return null;

        }
        /// <summary>
        /// Finds the same shared instance GetItemDef would return and overwrites its memory-map
        /// limits with the adjustor's values, so every later caller of either lookup for this
        /// version sees the adjusted limits until clearItemDefs reloads from disk.
        /// </summary>
        public static MIRINIAItemDef GetMemAdjustedItemDef(int ver, MIRINIAMemoryMap adjustor)
        {

            foreach (MIRINIAItemDef itemDef in AvailableDefs)
            {
                if (itemDef.Version == ver)
                {
                    // The values copied below replace those read from the GlobalLimits elements of
                    // the definition file.
                    itemDef.MEMORY_MAP_VERSION = adjustor.Version;
                    itemDef.RETENTIVE_ANALOG_BYTES = adjustor.RETENTIVE_ANALOG_BYTES;
                    itemDef.RETENTIVE_DISCRETE_BYTES = adjustor.RETENTIVE_DISCRETE_BYTES;
                    itemDef.VOLATILE_ANALOG_BYTES = adjustor.VOLATILE_ANALOG_BYTES;
                    itemDef.VOLATILE_DISCRETE_BYTES = adjustor.VOLATILE_DISCRETE_BYTES;
                    itemDef.INPUT_BYTES = adjustor.INPUT_BYTES;
                    itemDef.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE = adjustor.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE;
                    itemDef.MAX_ANALOG_OUTPUTS = adjustor.MAX_ANALOG_OUTPUTS;
                    itemDef.MAX_ANALOG_RETENTIVE = adjustor.MAX_ANALOG_RETENTIVE;
                    itemDef.MAX_ANALOG_RETENTIVE_VOLATILE = adjustor.MAX_ANALOG_RETENTIVE_VOLATILE;
                    itemDef.MAX_BLOCK_INPUTS = adjustor.MAX_BLOCK_INPUTS;
                    itemDef.MAX_BLOCK_RETENTIVE_STORAGE = adjustor.MAX_BLOCK_RETENTIVE_STORAGE;
                    itemDef.MAX_BLOCK_STORAGE = adjustor.MAX_BLOCK_STORAGE;
                    itemDef.MAX_CHARS_BLOCKWARE_NAME = adjustor.MAX_CHARS_BLOCKWARE_NAME;
                    itemDef.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE = adjustor.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE;
                    itemDef.MAX_DISCRETE_OUTPUTS = adjustor.MAX_DISCRETE_OUTPUTS;
                    itemDef.MAX_DISCRETE_RETENTIVE = adjustor.MAX_DISCRETE_RETENTIVE;
                    itemDef.MAX_DISCRETE_RETENTIVE_VOLATILE = adjustor.MAX_DISCRETE_RETENTIVE_VOLATILE;
                    itemDef.MAX_MODBUS_COILS = adjustor.MAX_MODBUS_COILS;
                    itemDef.MAX_MODBUS_REGISTERS = adjustor.MAX_MODBUS_REGISTERS;
                    itemDef.MAX_NUM_BLOCKS = adjustor.MAX_NUM_BLOCKS;
                    itemDef.MAX_NUM_NODES = adjustor.MAX_NUM_NODES;
                    itemDef.BROADCAST_ITEM_BYTES = adjustor.BROADCAST_ITEM_BYTES;
                    itemDef.SYSTEM_PARAMETER_FORMAT = adjustor.SYSTEM_PARAMETER_FORMAT;
                    itemDef.CONFIG_INFO_FORMAT = adjustor.CONFIG_INFO_FORMAT;
                    itemDef.tERROR = adjustor.tERROR;

                    return itemDef;
                }
            }
            // No definition for that version: the adjustor is not applied anywhere.
            return null;
        }
        /// <summary>
        /// Rescans the folder and builds new instances, so any memory-map adjustments made by
        /// GetMemAdjustedItemDef are discarded and the firmware compatibility table is read again.
        /// </summary>
        public static void clearItemDefs()
        {
            AvailableDefs = new List<MIRINIAItemDef>();
            AvailableDefs = LoadMIRINIADefs();
        }

        /// <summary>
        /// Returns version strings taken from matching file names and, as a side effect, replaces
        /// GlobalVariables.FirmwareCompatibilityTable when the table file is present.
        /// </summary>
        private static List<string> GetAvailableMIRINIAVersions()
        {
            List<string> result = new List<string>();
            var path = System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory);
            string itemDefFolder = String.Format("{0}\\{1}", path, _sItemDefFolder);
            // Throws if the ItemDefs folder does not exist, which happens during static
            // initialisation of AvailableDefs.
            var files = Directory.GetFiles(itemDefFolder);
            for (int i = 0; i < files.Length; i++)
            {
                var file = Path.GetFileName(files[i]);
                // Both conditions are needed: e.g. "fscdefFirmTable" has the prefix but ends in
                // "e", so it is not treated as a version.
                if (file.StartsWith(_sItemDefPrefix) && file.EndsWith("A"))
                {
                    // Strips the prefix and the final "A": for "fscdef12A" (length 9) this is
                    // Substring(6, 9 - 1 - 6 = 2) = "12".
                    var version = file.Substring(_sItemDefPrefix.Length, file.Length - 1 - _sItemDefPrefix.Length);
                    result.Add(version);
                }
                //Firmware Compatibility table load
                if (file == "fscdefFirmTable")
                {
                    Dictionary<int, string[]> firmwareCompatibilityTable = new Dictionary<int, string[]>();
                    string FileContents = FileIO.ReadFromTextFile(files[i]);
                    // One table row per line, keyed by its zero-based line index; a trailing
                    // newline yields a final row holding a single empty string.
                    string[] eachVersion = FileContents.Split('\n');
                    int count = 0;
                    foreach (string part in eachVersion)
                    {
                        string fullNums = part;
                        // Files with Windows line endings leave a "\r" on each line after
                        // splitting on '\n', which would otherwise stick to the last number of the
                        // row.
                        if (fullNums.EndsWith("\r"))
                        {
                            fullNums = fullNums.Remove(part.Length-1);
                        }
                        // Entries stay as strings, e.g. the line "3,1,0" becomes row
                        // ["3","1","0"]; no numeric parsing is done here.
                        string[] numbers = fullNums.Split(',');
                        firmwareCompatibilityTable.Add(count, numbers);
                        count++;
                    }
                    // Assigned only when the table file exists, so without it the global keeps its
                    // previous value.
                    GlobalVariables.FirmwareCompatibilityTable = firmwareCompatibilityTable;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a copy of the template so callers can change the item without altering the
        /// definition shared by all users of this version.
        /// </summary>
        public MIRINIAItem GetNewItem(string name)
        {
            try
            {
                return GetItem(name).Copy();
            }
            catch (KeyNotFoundException e)
            {
                // The lookup's KeyNotFoundException is rethrown as ItemNotFoundException carrying
                // the requested name, with the original as inner exception.
                throw new ItemNotFoundException(name, e);
            }
        }
        
  
        //Looks up the "Name" of the i/o object an creates a copy of it and returns it
        public Block GetNewBlockItem(string name)
        {
            try
            {
                // Same copy-and-wrap scheme as GetNewItem, but for block templates.
                return GetBlockItem(name).Copy();
            }
            catch (KeyNotFoundException e)
            {
               
                throw new ItemNotFoundException(name, e);
            }
        }
        #endregion

        // Creates an empty environment with all the persistent variables
        // the correct configuration has been created for any version.  
        // This is useful as the basis of an environment.
        public MIRINIAItemEnvironment NewDefaultPersistentEnvironment()
        {
            // The environment keeps a reference to this definition, so it works against the same
            // version's items.
            MIRINIAItemEnvironment env = new MIRINIAItemEnvironment(this);
            foreach (string name in GetItemNames())
            {
                MIRINIAItem item = GetNewItem(name);
                // Non-persistent items are skipped; each persistent one is added as its own fresh
                // copy.
                if (item.Persistent)
                {
                    env.PutItem(item);
                }
            }
            return env;
        }

        public MIRINIAItemEnvironment NewBlockLibrary() {
            // Only persistent block templates are copied into the library; a block is persistent
            // unless its element says persistent="false".
            MIRINIAItemEnvironment blkEnviron = new MIRINIAItemEnvironment(this);
            foreach (string name in GetBlockNames())
            {
                Block blk = GetNewBlockItem(name);
                if (blk.Persistent)
                {
                    blkEnviron.PutBlockItem(blk);
                }
            }
            return blkEnviron;
        }
     
        #region All FS-1000 3.0 items
        
        /// <summary>
        /// The "A" file is the one recognised by the version scan; the navigator is moved from the
        /// root to the document element so IterateA can walk its children.
        /// </summary>
        private void LoadItemDefFile(string ItemDefFileName)
        {
            m_sFileA = ItemDefFileName + "A";
            m_xmlDocA = new XPathDocument(m_sFileA);
            m_navA = m_xmlDocA.CreateNavigator();
            m_navA.MoveToFirstChild();
            IterateA();
        }

        /// <summary>
        /// Walks the document element's children in order and dispatches each element by name;
        /// unknown element names and non-element nodes are ignored.
        /// </summary>
        private void IterateA()
        {
            // Moves the shared navigator from the document element to its first child; the
            // do-while then visits that node and every following sibling.
            m_navA.MoveToFirstChild(); //--- Move to ItemDefA data (static limits, etc.)
            do
            {
                if (m_navA.NodeType == XPathNodeType.Element)
                {
                    switch (m_navA.LocalName)
                    {
                        case "ReleaseName":
                            // Each handler gets a clone because it moves its navigator into child
                            // nodes, which would otherwise lose this loop's position among
                            // siblings.
                            ProcessReleaseName(m_navA.Clone());
                            break;
                        case "GlobalLimits":
                            ProcessGlobalLimit(m_navA.Clone());
                            break;
                        case "Enumeration":
                            ProcessEnumeration(m_navA.Clone());
                            break;
                        case "BlockInput":
                            ProcessInputItem(m_navA.Clone());
                            break;
                        case "BlockOutput":
                            ProcessOutputItem(m_navA.Clone());
                            break;
                        case "Block":
                            ProcessBlockItem(m_navA.Clone());
                            break;
                    }
                }
            } while (m_navA.MoveToNext());
        }

        /// <summary>
        /// Reads the id attribute and the text of the Value child, then sets the matching limit
        /// property; ids not listed below are ignored.
        /// </summary>
        public void ProcessGlobalLimit(XPathNavigator ItemNav)
        {
            string GLType = ItemNav.GetAttribute("id", "");
            string GLValue = null;
            ItemNav.MoveToFirstChild();
            // If several Value children exist the last one wins; with none, GLValue stays null.
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "Value":
                            // SelectSingleNode returns null for an empty Value element, so reading
                            // .Value then throws NullReferenceException.
                            GLValue = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());

            // Most limits are parsed as Int16, so values outside -32768..32767 throw
            // OverflowException and non-numeric text throws FormatException; a null GLValue
            // converts to 0.
            if (GLType == "MAX_CHARS_BLOCKWARE_NAME")
                MAX_CHARS_BLOCKWARE_NAME = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_NUM_BLOCKS")
                MAX_NUM_BLOCKS = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_ANALOG_OUTPUTS")
                MAX_ANALOG_OUTPUTS = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_ANALOG_RETENTIVE")
                MAX_ANALOG_RETENTIVE = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_DISCRETE_OUTPUTS")
                MAX_DISCRETE_OUTPUTS = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_DISCRETE_RETENTIVE")
                MAX_DISCRETE_RETENTIVE = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_BLOCK_INPUTS")
                MAX_BLOCK_INPUTS = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_BLOCK_STORAGE")
                MAX_BLOCK_STORAGE = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_BLOCK_RETENTIVE_STORAGE")
                MAX_BLOCK_RETENTIVE_STORAGE = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_MODBUS_REGISTERS")
                MAX_MODBUS_REGISTERS = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_MODBUS_COILS")
                MAX_MODBUS_COILS = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_ANALOG_RETENTIVE_VOLATILE")
                MAX_ANALOG_RETENTIVE_VOLATILE = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_DISCRETE_RETENTIVE_VOLATILE")
                MAX_DISCRETE_RETENTIVE_VOLATILE = Convert.ToInt16(GLValue);
            else if (GLType == "RETENTIVE_ANALOG_BYTES")
                RETENTIVE_ANALOG_BYTES = Convert.ToInt16(GLValue);
            else if (GLType == "RETENTIVE_DISCRETE_BYTES")
                RETENTIVE_DISCRETE_BYTES = Convert.ToDouble(GLValue, System.Globalization.CultureInfo.InvariantCulture);
            else if (GLType == "VOLATILE_ANALOG_BYTES")
                VOLATILE_ANALOG_BYTES = Convert.ToInt16(GLValue);
            else if (GLType == "VOLATILE_DISCRETE_BYTES")
                VOLATILE_DISCRETE_BYTES = Convert.ToDouble(GLValue, System.Globalization.CultureInfo.InvariantCulture);
            else if (GLType == "INPUT_BYTES")
                INPUT_BYTES = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_ANALOG_BROADCAST_ITEMS_PER_NODE")
                MAX_ANALOG_BROADCAST_ITEMS_PER_NODE = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE")
                MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE = Convert.ToInt16(GLValue);
            else if (GLType == "MAX_NUM_NODES")
                MAX_NUM_NODES = Convert.ToInt16(GLValue);
            else if (GLType == "BROADCAST_ITEM_BYTES")
                BROADCAST_ITEM_BYTES = Convert.ToInt16(GLValue);
            else if (GLType == "COMPATIBLE_FIRMWARE_MAJOR_VERSIONS")
            {
                // The list types take comma-separated numbers, e.g. "3,4" gives [3,4]; Int16
                // parsing tolerates spaces around each number.
                string[] splitValues = GLValue.Split(',');
                int[] listValues = new int[splitValues.Length];
                for (int i = 0; i < splitValues.Length; i++)
                {
                    listValues[i] = Convert.ToInt16(splitValues[i]);
                }
                COMPATIBLE_FIRMWARE_MAJOR_VERSIONS = listValues;
                // The first listed major version becomes the current one, e.g. "3,4" sets
                // FIRMWARE_MAJOR_VERSION to 3.
                FIRMWARE_MAJOR_VERSION = COMPATIBLE_FIRMWARE_MAJOR_VERSIONS[0];
            }
            else if (GLType == "COMPATIBLE_FIRMWARE_MINOR_VERSIONS")
            {
                string[] splitValues = GLValue.Split(',');
                int[] listValues = new int[splitValues.Length];
                for (int i = 0; i < splitValues.Length; i++)
                {
                    listValues[i] = Convert.ToInt16(splitValues[i]);
                }
                COMPATIBLE_FIRMWARE_MINOR_VERSIONS = listValues;
                // Likewise, the first listed minor version becomes the current minor version.
                FIRMWARE_MINOR_VERSION = COMPATIBLE_FIRMWARE_MINOR_VERSIONS[0];
            }
            else if (GLType == "BLOCKWARE_MAJOR_VERSION")
                BLOCKWARE_MAJOR_VERSION = Convert.ToInt16(GLValue);
            else if (GLType == "BLOCKWARE_MINOR_VERSION")
                BLOCKWARE_MINOR_VERSION = Convert.ToInt16(GLValue);
            else if (GLType == "COMPATIBLE_HARDWARE_VERSIONS")
            {
                string[] splitValues = GLValue.Split(',');
                int[] listValues = new int[splitValues.Length];
                for (int i = 0; i < splitValues.Length; i++)
                {
                    listValues[i] = Convert.ToInt16(splitValues[i]);
                }
                COMPATIBLE_HARDWARE_VERSIONS = listValues;
                // The first listed hardware version is taken as the current hardware version.
                HARDWARE_VERSION = COMPATIBLE_HARDWARE_VERSIONS[0];
            }
            else if (GLType == "COMPATIBLE_MEMORY_MAP_VERSIONS")
            {
                string[] splitValues = GLValue.Split(',');
                int[] listValues = new int[splitValues.Length];
                for (int i = 0; i < splitValues.Length; i++)
                {
                    listValues[i] = Convert.ToInt16(splitValues[i]);
                }
                // Unlike the other lists, no single current memory-map version is picked from this
                // one.
                COMPATIBLE_MEMORY_MAP_VERSIONS = listValues;
            }
            else if (GLType == "PRODUCT_CODE")
            {
                // Text longer than three characters is read as hex after dropping its first two
                // characters, e.g. "0x1A2B" becomes "1A2B" and then 6699; the original text is
                // kept in PRODUCT_CODE_HEX.
                if (GLValue.Length > 3)
                {
                    string hexValue = GLValue.Remove(0,2);
                    // Parsing as UInt16 allows the full range 0x0000..0xFFFF, which would overflow
                    // a signed 16-bit parse above 0x7FFF.
                    int iv = Convert.ToUInt16(hexValue,16);
                    PRODUCT_CODE = iv;
                    PRODUCT_CODE_HEX = GLValue;
                }
                else
                {
                    // Values of up to three characters must be decimal, e.g. "12" gives 12.
                    PRODUCT_CODE = Convert.ToInt16(GLValue);
                    PRODUCT_CODE_HEX = GLValue;
                }

            }
        }

        /// <summary>
        /// Builds one enum group from the Enumeration element's id and its Enum children, keeping
        /// their document order, and registers it in both enum maps.
        /// </summary>
        private void ProcessEnumeration(XPathNavigator EnumNav)
        {
            string EnumType = EnumNav.GetAttribute("id", "");
            MIRINIAEnumGroup group = new MIRINIAEnumGroup(EnumType);
            XPathNodeIterator iterator = EnumNav.Select("./Enum");
            while (iterator.MoveNext())
            {
                string ID = iterator.Current.GetAttribute("id", "");
                string Name;
                try
                {
                    // An Enum element with no text makes SelectSingleNode return null and the
                    // dereference throw; the catch turns that into an empty name rather than
                    // aborting the load.
                    Name = iterator.Current.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                }
                catch
                {
                    Name = "";
                }
                group.AppendEnum(ID, Name);
            }
            AddEnumGroup(group); // Add to overall map
        }

        /// <summary>
        /// Reads one BlockInput template: attributes give name, flags and status item, child
        /// elements give display text, limits and value type; the result is stored by PutInputItem
        /// for blocks to clone later.
        /// </summary>
        private void ProcessInputItem(XPathNavigator ItemNav)
        {
            // Name 
            string inputName = ItemNav.GetAttribute("id", "");
            //Persistent Flag
            bool inputPersistent = true;
            //Volatile Flag
            bool inputVolatile = false;

            string attr = ItemNav.GetAttribute("persistent", "");
            string attr2 = ItemNav.GetAttribute("volatile", "");

            // Persistence is on unless the attribute says "false" in any letter case; volatile is
            // off unless it says "true", so a missing attribute gives a persistent, non-volatile
            // input.
            if (attr.ToLower() == "false")
                inputPersistent = false;
            if (attr2.ToLower() == "true")
                inputVolatile = true;

            // Status
            string Status = "";
            Status = ItemNav.GetAttribute("status", "");

            // Temporary variables
            string inputDisplayName = "";
            string inputDescription = "";
            string inputShortName = "";
            int inputSecurityLevel = 0;
            int inputSwitchedIndex = 0;
            string inputMIN = "";
            string inputMAX = "";
            string inputDecPt = "0";
            List<string> inputEnumGroupNames = new List<string>();
            string DefaultStatus = "0";
            bool SafeStart = false;
            string inputValueType = "";
            string ValueType = "";
            bool inputSwitched = false;
            bool inputDiv = false;

            //Move to first Child of item defs
            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "DisplayName":
                            inputDisplayName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Description":
                            inputDescription = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "ShortName":
                            inputShortName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityLevel":
                            string get = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            inputSecurityLevel = Convert.ToInt32(get);
                            break;
                        case "ValueType":
                            inputValueType = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            // Only the exact text "Bit" gives a bit item; any other text is
                            // treated as a register, while a missing ValueType element leaves
                            // ValueType empty.
                            if (inputValueType == "Bit")
                            {
                                ValueType = "Bit";
                            }
                            else
                            {
                                ValueType = "register";
                            }
                            break;
                        case "EnumType":
                            inputEnumGroupNames.Add(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "WriteDelay":
                             string inputWriteDelay = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                             Convert.ToInt32(inputWriteDelay);
                            break;
                        case "DisplayInBlock":
                            string displayIn = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            // Case-sensitive: only "True" turns the flag on, so "true" leaves it
                            // off.
                            if (displayIn == "True")
                            {
                                inputDiv = true;
                            }
                            break;
                        case "Count":
                            string inputCount = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            Convert.ToInt32(inputCount);
                            break;
                        case "Limits":
                            // Missing attributes give empty strings, which processMINMax passes
                            // through unchanged.
                            inputMIN = ItemNav.GetAttribute("min", "");
                            inputMAX = ItemNav.GetAttribute("max", "");
                            break;
                        case "Default":
                            // The default is kept as text and defaults to "0" when the element is
                            // absent.
                            DefaultStatus = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Decimals":
                            inputDecPt = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityFlags":
                            // Only the exact attribute value "true" sets SafeStart; other values
                            // or a missing attribute leave it false.
                            if (ItemNav.HasAttributes && ItemNav.GetAttribute("safestart", "") == "true")
                            {
                                SafeStart = true;
                            }
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());

            // SAVING THE INPUT TO THE MAPPING
            Input newInput = null;

            // instantiate the new Input object

            newInput = new Input(DefaultStatus, processMINMax(inputMIN), processMINMax(inputMAX), ValueType);

            newInput.Name = inputName;
            newInput.shortName = inputShortName;
            newInput.SecurityLevel = inputSecurityLevel;
            newInput.Persistent = inputPersistent;
            newInput.Volatile = inputVolatile;
            newInput.Switched = inputSwitched;
            newInput.SwitchSetting = inputSwitchedIndex;
            newInput.StatusItemName = Status;
            newInput.Description = inputDescription;
            newInput.DisplayName = inputDisplayName;
            newInput.SafeStart = SafeStart;
            newInput.decptpos = inputDecPt;
            // valType keeps the raw file text while ValueType holds the reduced "Bit"/"register"
            // form; ProcessBlockItem tests the raw form for outputs.
            newInput.valType = inputValueType;
            newInput.ValueType = ValueType;
            newInput.displayInBlock = inputDiv;

            foreach (string enumName in inputEnumGroupNames)
            {
                // An item may name several enum groups, one per EnumType element, kept in file
                // order.
                newInput.EnumGroupName.Add(enumName);
            }
            PutInputItem(newInput);
        }

        //Function to read in each output item and its attributes.  
        private void ProcessOutputItem(XPathNavigator ItemNav)
        {
            //Name of Output Item
            string outputName = ItemNav.GetAttribute("id", "");
            bool outputPersistent = true;
            // Unlike inputs, outputs are volatile by default and only the text "false" (any case)
            // turns that off.
            bool outputVolatile = true;

            string attr = ItemNav.GetAttribute("persistent", "");
            string attr2 = ItemNav.GetAttribute("volatile", "");

            if (attr.ToLower() == "false")
                outputPersistent = false;
            if (attr2.ToLower() == "false")
                outputVolatile = false;
            //Item status
            string Status = "";
            Status = ItemNav.GetAttribute("status", "");

            // Temporary variables
            string outputDisplayName = "";
            string outputDescription = "";
            string outputShortName = "";
            int outputSecurityLevel = 0;
            int outputSwitchedIndex = 0;
            string outputMIN = "";
            string outputMAX = "";
            string outputDecPt = "0";
            List<string> outputEnumGroupNames = new List<string>();
            string DefaultStatus = "0";
            bool SafeStart = false;
            string outputValueType ="";
            string ValueType= "";
            bool outputSwitched = false;

            //Move to first Child of item defs
            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "DisplayName":
                            outputDisplayName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Description":
                            outputDescription = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "ShortName":
                            outputShortName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityLevel":
                            string get = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            outputSecurityLevel = Convert.ToInt32(get);
                            break;
                        case "ValueType":
                            outputValueType = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            if (outputValueType == "Bit")
                            {
                                ValueType = "Bit";
                            }
                            else
                            {
                                ValueType = "register";
                            }
                            break;
                        case "EnumType":
                            outputEnumGroupNames.Add(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "WriteDelay":
                            string outputWriteDelay = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            Convert.ToInt32(outputWriteDelay);
                            break;
                        case "Count":
                            string outputCount = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            Convert.ToInt32(outputCount);
                            break;
                        case "Limits":
                            outputMIN = ItemNav.GetAttribute("min", "");
                            outputMAX = ItemNav.GetAttribute("max", "");
                            break;
                        case "Default":
                            DefaultStatus = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Decimals":
                            outputDecPt = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityFlags":
                            if (ItemNav.HasAttributes && ItemNav.GetAttribute("safestart", "") == "true")
                            {
                                SafeStart = true;
                            }
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());

            // SAVING THE OUTPUT TO THE MAPPING
            Output newOutput = null;

            // instantiate the new Output object
            newOutput = new Output(DefaultStatus, processMINMax(outputMIN), processMINMax(outputMAX));
            newOutput.shortName = outputShortName;
            newOutput.Name = outputName;
            newOutput.SecurityLevel = outputSecurityLevel;
            newOutput.Persistent = outputPersistent;
            newOutput.Volatile = outputVolatile;
            newOutput.Switched = outputSwitched;
            newOutput.SwitchSetting = outputSwitchedIndex;
            newOutput.StatusItemName = Status;
            newOutput.Description = outputDescription;
            newOutput.DisplayName = outputDisplayName;
            newOutput.SafeStart = SafeStart;
            newOutput.decptpos = outputDecPt;
            newOutput.valType = outputValueType;
            newOutput.ValueType = ValueType;
            foreach (string enumName in outputEnumGroupNames)
            {
                newOutput.EnumGroupName.Add(enumName);
            }
            // Stored as a template; ProcessBlockItem clones it for each block that lists it.
            PutOutputItem(newOutput);
        }

        //Function to read Block item and its attributes.  Input and Output Blocks
        //are looked up from the previously read items.
        private void ProcessBlockItem(XPathNavigator ItemNav)
        {
            //Get attributes for block
            string blockName = ItemNav.GetAttribute("id", "");
            bool blockPersistent = true;
            string attr = ItemNav.GetAttribute("persistent", "");

            // Blocks are persistent unless the attribute says "false" in any letter case; there is
            // no volatile flag for blocks.
            if (attr.ToLower() == "false")
                blockPersistent = false;

            //Status
            string Status = "";
            Status = ItemNav.GetAttribute("status", "");

            //Temporary Variables
            string blockDisplayName = "";
            string blockDescription = "";
            int blockSecurityLevel = 0;
            int blockSwitchedIndex = 0;
            int blockFunctionNum = 0;
            int blockBlockStorage = 0;
            int blockBlockRetentiveStorage = 0;
            string blockValueType = null;
            List<string> blockInputList = new List<string>();
            List<string> blockOutputList = new List<string>();
            bool SafeStart = false;
            bool Switched = false;

            //Move to first Child of item defs
            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "DisplayName":
                            blockDisplayName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityLevel":
                            string get = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            blockSecurityLevel = Convert.ToInt32(get);
                            break;
                        case "Description":
                            blockDescription = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "ValueType":
                            ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "BlockInputs":
                            // Names are split by the \w+ pattern, so any separators work: "SP1,
                            // PV2;EN" gives ["SP1","PV2","EN"].
                            string inputStr = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            string regexString = @"\w+";
                            System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(regexString);
                            foreach (System.Text.RegularExpressions.Match match in rex.Matches(inputStr))
                            {
                                blockInputList.Add(match.ToString());
                            }
                            break;
                        case "BlockOutputs":
                            string outputStr = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            string regex = @"\w+";
                            System.Text.RegularExpressions.Regex rex2 = new System.Text.RegularExpressions.Regex(regex);
                            foreach (System.Text.RegularExpressions.Match match in rex2.Matches(outputStr))
                            {
                                blockOutputList.Add(match.ToString());
                            }
                            break;
                        case "WriteDelay":
                            string WriteDelay = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            Convert.ToInt32(WriteDelay);
                            break;
                        case "FunctionNumber":
                            string FunctionNumber = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            // Non-numeric text throws FormatException and aborts loading the whole
                            // definition.
                            blockFunctionNum = Convert.ToInt32(FunctionNumber);
                            break;
                        case "Count":
                            string Count = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            Convert.ToInt32(Count);
                            break;
                        case "SecurityFlags":
                            if (ItemNav.HasAttributes && ItemNav.GetAttribute("safestart", "") == "true")
                            {
                                SafeStart = true;
                            }
                            break;
                        case "BlockStorage":
                            string blockStorageString = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            blockBlockStorage = Convert.ToInt32(blockStorageString);
                            break;
                        case "BlockRetentiveStorage":
                            string blockRetentiveStorageString = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            blockBlockRetentiveStorage = Convert.ToInt32(blockRetentiveStorageString);
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());

            // instantiate the new Block object
            {
                Block newBlock = new Block();

                newBlock.Name = blockName;
                newBlock.BlockStorage = blockBlockStorage;
                newBlock.BlockRetStorage = blockBlockRetentiveStorage;
                newBlock.FunctionNum = blockFunctionNum; ;
                newBlock.SecurityLevel = blockSecurityLevel;
                newBlock.Persistent = blockPersistent;
                newBlock.Switched = Switched;
                newBlock.SwitchSetting = blockSwitchedIndex;
                newBlock.StatusItemName = Status;
                newBlock.Description = blockDescription;
                newBlock.DisplayName = blockDisplayName;
                newBlock.SafeStart = SafeStart;
                newBlock.Rule = Rule.Parse(blockValueType);

                // Three numbering counters start at 1: paramNo numbers every input, inputNo only
                // persistent inputs and enableNo only persistent volatile inputs.
                int paramNo = 1;
                int inputNo = 1;
                int enableNo = 1;

                int aoutNo = 1;

                foreach (string inputName in blockInputList)
                {
                    // The template is cloned so each block owns its own input objects; newOwner
                    // links the clone back to this block.
                    Input input = (Input)GetInputItem(inputName).Clone();
                    input.newOwner = newBlock;
                    // Trace for inputs A (persistent), B (persistent, volatile), C (not
                    // persistent): A gets parameterNumber 1 and inputNumber 1; B gets
                    // volatileNumber 1, parameterNumber 2, inputNumber 2; C gets only inputNumber
                    // 3.
                    if (input.Persistent && !input.Volatile)
                    {
                        input.parameterNumber = inputNo;
                        inputNo++;
                        input.inputNumber = paramNo;
                        paramNo++;
                    }
                    else if (input.Persistent && input.Volatile)
                    {
                        input.volatileNumber = enableNo;
                        enableNo++;
                        input.parameterNumber = inputNo;
                        inputNo++;
                        input.inputNumber = paramNo;
                        paramNo++;
                    }
                    else
                    {
                        // Non-persistent inputs, volatile or not, receive only a position among
                        // all inputs.
                        input.inputNumber = paramNo;
                        paramNo++;
                    }
                    newBlock.addInput(input);
                }

                foreach (string outputName in blockOutputList)
                {
                    Output output = (Output)GetOutputItem(outputName).Clone();
                    // Outputs are numbered 1, 2, 3 in listed order regardless of type.
                    output.outputNumber = aoutNo;
                    aoutNo++;
                    // Tests the raw ValueType text: "Bit" counts as a discrete output, anything
                    // else, including an empty value type, as analog.
                    if (output.valType == "Bit")
                    {
                        newBlock.NumberDouts++; 
                    }
                    else
                    {
                        newBlock.NumberAouts++;
                    }
                    newBlock.addOutput(output);
                }

                // Stored as a template; GetNewBlockItem and NewBlockLibrary hand out copies.
                PutBlockItem(newBlock);
            }
        }
        //Check for ext formatting that specifies that the input is "INT_MIN"
        private string processMINMax(string minMax) {
            string minMaxOut = minMax;
            if (minMaxOut == "INT_MIN")
            {
                minMaxOut = ((short)-32768).ToString();
            }
            if (minMaxOut == "INT_MAX")
            {
                minMaxOut = ((short)32767).ToString();
            }
            if (minMaxOut == "UINT_MAX")
            {
                minMaxOut = ((ushort)65535).ToString();
            }
            return minMaxOut;
        }
        //Reverts INT_MAX etc back into readable strings
        public string revertMINMax(string minMax)
        {
            string minMaxOut = minMax;
            if (minMaxOut == ((short)-32768).ToString())
            {
                minMaxOut = "INT_MIN";
            }
            if (minMaxOut == ((short)32767).ToString())
            {
                minMaxOut = "INT_MAX";
            }
            if (minMaxOut == ((ushort)65535).ToString())
            {
                minMaxOut = "UINT_MAX";
            }
            return minMaxOut;
        }
        /// <summary>
        /// Reads a conversion block keyed by its integer version attribute and collects the text of
        /// each ConversionFunc child in order; a non-numeric version throws FormatException.
        /// </summary>
        private void ProcessConversion(XPathNavigator ConvNav)
        {
            int version = int.Parse(ConvNav.GetAttribute("version", ""));
            List<string> Funcs = new List<string>();
            ConvNav.MoveToFirstChild();
            do
            {
                if (ConvNav.NodeType == XPathNodeType.Element)
                {
                    if (ConvNav.LocalName == "ConversionFunc")
                    {
                        Funcs.Add(ConvNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                    }
                }
            } while (ConvNav.MoveToNext());
            // Stored under the version converted to double, replacing any list already held for
            // it.
            ConversionFuncs[version] = Funcs;
        }

        private void ProcessReleaseName(XPathNavigator InfoNav)
        {
            // Throws if the ReleaseName element has no text; otherwise ReleaseName returns the
            // trimmed text.
            VersionString = InfoNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
        }
        #endregion


        #region Properties

        /// <summary>
        /// The number parsed from the file name, used by GetItemDef to match definitions.
        /// </summary>
        public int Version
        {
            get
            {
                return DefVersion;
            }
        }

        #endregion

        #region EnumGroup Functions

        /// <summary>
        /// Registers the group by name and each enum by identifier; a later group with the same
        /// name or a reused identifier replaces the earlier map entry.
        /// </summary>
        public void AddEnumGroup(MIRINIAEnumGroup group)
        {
            EnumGroupMap[group.GroupName] = group;
            foreach (MIRINIAEnum _enum in group.Enums)
            {
                EnumIdentifierMap[_enum.Identifier] = _enum;
            }
        }

        /// <summary>
        /// Dictionary indexing throws KeyNotFoundException for an unknown identifier instead of
        /// returning null.
        /// </summary>
        public MIRINIAEnum GetEnumByIdentifier(string id)
        {
            return EnumIdentifierMap[id];
        }

        public MIRINIAEnumGroup GetEnumGroup(string name)
        {
            return EnumGroupMap[name];
        }

        public MIRINIAEnum GetEnum(string GroupName, string Name)
        {
            // Throws KeyNotFoundException if the group name is unknown; lookup within the group is
            // left to the group's GetEnum.
            return EnumGroupMap[GroupName].GetEnum(Name);
        }

        #endregion

        public string Password
        {
            get
            {
                return MIRINIAPassword;
            }
        }
        /// <summary>
        /// Null until a ReleaseName element has been processed.
        /// </summary>
        public string ReleaseName
        {
            get
            {
                return VersionString;
            }
        }

        /// <summary>
        /// Filled once, on first use of the class, by scanning the ItemDefs folder; clearItemDefs
        /// replaces the list with a fresh scan.
        /// </summary>
        public static List<MIRINIAItemDef> AvailableDefs = LoadMIRINIADefs();
       
    }
}
