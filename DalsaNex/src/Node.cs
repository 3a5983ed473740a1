/*
 * Holds one node's configuration as separate raw byte sections, turns them into a list of visual
 * blocks with readable input values, and writes them back out with fresh checksums. The section
 * constructor reads the three name fields, builds the block list through BlocklistIn, and fills
 * each block input by matching the parsed connection map against decoded retentive values and
 * output labels. It then reads header words through findConfigInfo and loads an item set into
 * GlobalVariables or CompareVariables, depending on the node's role. rebuildCRC rewrites header
 * words and every section checksum into ConfigData, and exportSDData and writeReadFile both call
 * it before dumping. compareNode and paramCopyNode hand the sections to Compare only when both
 * node managers in basic_settup hold nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Collections;
using System.Xaml;
using DalsaNex.Resources;
using DalsaNex.OutBuffer;
using System.Text.RegularExpressions;
using DalsaNex.InBuffer;
using BelviLia;

namespace DalsaNex
{
    public class Node
    {
        /// <summary>
        /// Header words, one two-byte slot per entry of CompSet.CONFIG_INFO_FORMAT at offset j*2.
        /// findConfigInfo reads a slot with BitConverter.ToUInt16, and rebuildCRC writes it back
        /// low byte first. The section constructor stores the caller's array reference, so
        /// rebuildCRC changes the array the caller passed in.
        /// </summary>
        private byte[] ConfigData;
        /// <summary>
        /// ASCII name block of at least 64 bytes: ID in bytes 0-15, version in bytes 16-31,
        /// description in bytes 32-63.
        /// </summary>
        private byte[] BlockwareName;
        /// <summary>
        /// This section and the ones below it each get their own checksum slot in ConfigData when
        /// rebuildCRC runs, and they are passed unchanged to ReadDump, Buffer and Compare.
        /// </summary>
        private byte[] BlockSequence;
        private byte[] DiscreteRetentive;
        private byte[] DiscreteRetentiveVolatile;
        private byte[] AnalogRetentive;
        private byte[] AnalogRetentiveVolatile;
        private byte[] InputConnections;
        private byte[] ModbusRegisters;
        private byte[] ModbusCoils;
        private byte[] AnalogBroadcastList;
        private byte[] DiscreteBroadcastList;
        private byte[] RemoteAnalogStart;
        private byte[] RemoteDiscreteStart;
        private byte[] SystemParameters;
        /// <summary>
        /// Replaced in the section constructor by a list built from the parsed blocks. Storage
        /// totals fall back to its numberedVisualBlockList when NodePages is null.
        /// </summary>
        public OutBuffer.BlockNumberList blockNum;
        /// <summary>
        /// Only the default constructor creates this; the section constructor leaves it null.
        /// </summary>
        public ChannelList chanList;
        /// <summary>
        /// Supplies CONFIG_INFO_FORMAT and the version numbers used by findConfigInfo and
        /// rebuildCRC. Only the section constructor sets it, so those methods need a node built
        /// that way.
        /// </summary>
        private MIRINIAItemDef CompSet;


        /// <summary>
        /// Set from the ConfigNodeNumber header word after findConfigInfo runs, and passed to
        /// Compare as the node's identity.
        /// </summary>
        public int NodeNumber;
        /// <summary>
        /// Cache that the BlockStorageTotal getter overwrites on every read.
        /// </summary>
        private int blockStorageTotal = 0;
        private int blockRetStorageTotal = 0;
        public int thisBaud = 3;
        public int thisAddress = 1;
        public int thisParity = 0;
        public int thisMode=0;
        /// <summary>
        /// These four header words are filled by findConfigInfo and written back by rebuildCRC. Any
        /// of them whose key is missing from the format stays 0.
        /// </summary>
        public ushort compNumberofNodes = 0;
        public ushort compGlobalID = 0;
        public ushort compProductCode = 0;
        public ushort compNodeNumber = 0;
        public int nextBlocknum = 4;
        public int nextBlockincrement = 1;
        private string desc;
        /// <summary>
        /// Canvas pages keyed by an int. When this is non-null it is the only source for the
        /// storage totals, even if it is empty.
        /// </summary>
        public Dictionary<int, DesignerCanvas> NodePages;

        public string Description
        {
            get
            { return this.desc;}
            set
            {             
                    this.desc = value;               
            }
        }
        /// <summary>
        /// Recomputes the total on every get. It sums blockStorage over DesignerItems whose
        /// itemType is "Block" on every page; for example, blocks of 3 and 5 on two pages give 8.
        /// Each such item's Content must be a VisualBlock, otherwise the cast throws.
        /// </summary>
        public int BlockStorageTotal
        {
            get
            {
                int blocktotal = 0;
                if (this.NodePages != null)
                {
                    foreach (int i in NodePages.Keys)
                    {
                        IEnumerable<DesignerItem> blocks = this.NodePages[i].Children.OfType<DesignerItem>();
                        foreach (DesignerItem block in blocks)
                        {
                            if (block.itemType == "Block")
                            {
                                VisualBlock vis_block = (VisualBlock)block.Content;
                                blocktotal += vis_block.blockStorage;
                            }
                        }
                    }
                }
                else if(blockNum.numberedVisualBlockList.Count>0)
                {
                    foreach (VisualBlock block in blockNum.numberedVisualBlockList.Values)
                    {
                        blocktotal += block.blockStorage;
                    }
                }
                // Stores the fresh sum so that later reads of the field see it.
                this.blockStorageTotal = blocktotal;
                return this.blockStorageTotal;
            }
            // Only sets the cached field, so the next get replaces the value with a recount.
            set
            {
                if (this.blockStorageTotal != value)
                {
                    this.blockStorageTotal = value;
                }
            }
        }
        /// <summary>
        /// Same scheme as BlockStorageTotal, but it sums blockRetStorage instead of blockStorage.
        /// </summary>
        public int BlockRetStorageTotal
        {
            get
            {
                int blocktotal = 0;
                if (this.NodePages != null)
                {
                    foreach (int i in NodePages.Keys)
                    {
                        IEnumerable<DesignerItem> blocks = this.NodePages[i].Children.OfType<DesignerItem>();
                        foreach (DesignerItem block in blocks)
                        {
                            if (block.itemType == "Block")
                            {
                                VisualBlock vis_block = (VisualBlock)block.Content;
                                blocktotal += vis_block.blockRetStorage;
                            }
                        }
                    }
                }
                else if(blockNum.numberedVisualBlockList.Count>0)
                {
                    foreach (VisualBlock block in blockNum.numberedVisualBlockList.Values)
                    {
                        blocktotal += block.blockRetStorage;
                    }
                }
                this.blockRetStorageTotal = blocktotal;
                return this.blockRetStorageTotal;
            }
            set
            {
                if (this.blockRetStorageTotal != value)
                {
                    this.blockRetStorageTotal = value;
                }
            }
        }
        /// <summary>
        /// Starts with an empty page dictionary, so the storage totals are 0 until canvases are
        /// added. CompSet and all byte sections stay null.
        /// </summary>
        public Node()
        {
            this.blockNum = new OutBuffer.BlockNumberList();
            this.chanList = new ChannelList();
            NodePages = new Dictionary<int, DesignerCanvas>();
            NodeNumber = 0;
            Description = "";
        }
        /// <summary>
        /// Wraps the current sections in a Buffer together with the item set for the chosen role.
        /// The compare set or global set is only assigned at the end of the section constructor, so
        /// a node in that role must have been built first.
        /// </summary>
        public OutBuffer.Buffer findOwnBuffer(bool compare)
        {
            if (compare)
            {
                OutBuffer.Buffer b;
                b = new OutBuffer.Buffer(ConfigData, BlockwareName, BlockSequence, DiscreteRetentive, DiscreteRetentiveVolatile, AnalogRetentive, AnalogRetentiveVolatile, InputConnections, ModbusRegisters, ModbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters, CompareVariables.LoadedItemSet);
                return b;
            }
            else
            {
                OutBuffer.Buffer b;
                b = new OutBuffer.Buffer(ConfigData, BlockwareName, BlockSequence, DiscreteRetentive, DiscreteRetentiveVolatile, AnalogRetentive, AnalogRetentiveVolatile, InputConnections, ModbusRegisters, ModbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters, GlobalVariables.LoadedItemSet);
                return b;
            }
        }
        /// <summary>
        /// The steps must run in this order. Names are read first, then blocks and inputs are
        /// resolved, then findConfigInfo reads the header using CompSet (set just below), and only
        /// after that are the item set and firmware number loaded.
        /// </summary>
        public Node(bool iscompareNode, byte[] configData, byte[] blockwareName, byte[] blockSequence, byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile, byte[] inputConnections, byte[] modbusRegisters, byte[] modbusCoils, byte[] analogBroadcastList, byte[] discreteBroadcastList, byte[] remoteAnalogStart, byte[] remoteDiscreteStart, byte[] systemParameters, MIRINIAItemDef compSet)
        {
            thisBaud = 3;
            thisAddress = 1;
            nextBlocknum = 4;
            nextBlockincrement = 1;
            this.CompSet = compSet;
            ConfigData = configData;
            BlockwareName = blockwareName;
            BlockSequence = blockSequence;
            DiscreteRetentive = discreteRetentive;
            DiscreteRetentiveVolatile = discreteRetentiveVolatile;
            AnalogRetentive = analogRetentive;
            AnalogRetentiveVolatile = analogRetentiveVolatile;
            InputConnections = inputConnections;
            ModbusCoils = modbusCoils;
            ModbusRegisters = modbusRegisters;
            AnalogBroadcastList = analogBroadcastList;
            DiscreteBroadcastList = discreteBroadcastList;
            RemoteAnalogStart = remoteAnalogStart;
            RemoteDiscreteStart = remoteDiscreteStart;
            SystemParameters = systemParameters;

            // Find Blockware Names
            string s1;
            // ASCII decoding maps each byte to one character, so the character offsets below match
            // the byte offsets; bytes above 127 decode as '?'.
            s1 = System.Text.Encoding.ASCII.GetString(blockwareName);
            // A name block shorter than 64 bytes makes Substring throw
            // ArgumentOutOfRangeException. Trim removes the padding around each field.
            string s_FileBlockwareID = s1.Substring(0, 0 + 16);
            string s_FileBlockwareVer = s1.Substring(16, 16);
            string s_FileBlockwareDes = s1.Substring(32, 32);

            // A compare node writes its names into CompareVariables, otherwise they go into
            // GlobalVariables, the same pairing as the version handling near the end.
            if (!iscompareNode)
            {
                GlobalVariables.BlockwareID = s_FileBlockwareID.Trim();
                GlobalVariables.BlockwareVer = s_FileBlockwareVer.Trim();
                GlobalVariables.BlockwareDes = s_FileBlockwareDes.Trim();
            }
            else
            {
                CompareVariables.BlockwareID = s_FileBlockwareID.Trim();
                CompareVariables.BlockwareVer = s_FileBlockwareVer.Trim();
                CompareVariables.BlockwareDes = s_FileBlockwareDes.Trim();
            }
            // Build Blocklist / BlockNumberList

            BlocklistIn newBlocklist = new BlocklistIn();
            // If parsing fails, templist stays empty and blockNum is built from an empty list
            // below.
            bool suc_bl = newBlocklist.makeblocklist(blockSequence, compSet);
            List<VisualBlock> templist = new List<VisualBlock>();

            if (suc_bl == true)
            {
                templist = newBlocklist.finalBlockList;

                // ConMap holds one entry per block input, in block order, across the whole node.
                InputConnectionParser conParser = new InputConnectionParser(inputConnections);

                // Running offset of block k's first input in ConMap. For example, if block 0 has 3
                // inputs and block 1 has 2, block 1 reads ConMap[3] and ConMap[4].
                int bl_inputcounter = 0;
                List<int> analog_temp = new List<int>();
                List<int> analog_vol_temp = new List<int>();
                List<int> remoteanalog_temp = new List<int>();
                List<int> discrete_temp = new List<int>();
                List<int> discrete_vol_temp = new List<int>();
                List<int> remotediscrete_temp = new List<int>();
                List<String> bl_num_temp = new List<String>();
                List<String> bl_out_temp = new List<String>();

                // Decodes each value section into an int list that a connection entry indexes by
                // its second field. The two remote start sections use the 16-bit converter.
                InValues.convertAnalogValues(analogRetentive, out analog_temp);
                InValues.convertAnalogValues(analogRetentiveVolatile, out analog_vol_temp);
                InValues.convertAnalog16Values(remoteAnalogStart, out remoteanalog_temp);
                InValues.convertDiscreteValues(discreteRetentive, out discrete_temp);
                InValues.convertDiscreteValues(discreteRetentiveVolatile, out discrete_vol_temp);
                InValues.convertAnalog16Values(remoteDiscreteStart, out remotediscrete_temp);

                // Produces, for each block output, a block-number label and an output label; kinds
                // 3 and 1 use these labels.
                Arrays.buildOutputArrays(templist, out bl_num_temp, out bl_out_temp);
                for (int k = 0; k < templist.Count; k++)
                {
                    int bl_amt = templist[k].Inputs.Count;
                    for (int j = 0; j < bl_amt; j++)
                    {
                        // Drops the first and last character of the entry and splits on commas.
                        // For example, "(2,5)" becomes ["2","5"], so the input shows
                        // analog_temp[5].
                        string s_temp2 = conParser.ConMap[j + bl_inputcounter];
                        s_temp2 = s_temp2.Substring(1, s_temp2.Length - 2);
                        string[] sa_temp2 = s_temp2.Split(',');
                        // The first field chooses the source list and the second field is the
                        // index into it. An index past the end of the list throws.
                        switch (sa_temp2[0])
                        {
                            // Kind 0 and any unlisted kind leave the input's Value as it was.
                            case "0":
                                // input not connected

                                break;
                            case "1":
                                //output wired value
                                templist[k].Inputs[j].Value = "From : " + bl_out_temp[System.Convert.ToInt32(sa_temp2[1])].ToString();
                                break;
                            case "2":
                                //saved analog value
                                templist[k].Inputs[j].Value = analog_temp[System.Convert.ToInt32(sa_temp2[1])].ToString();
                                break;
                            case "3":
                                // blocklist value
                                templist[k].Inputs[j].Value = "From : " + bl_num_temp[System.Convert.ToInt32(sa_temp2[1])].ToString();
                                break;
                            case "4":
                                //saved discrete value
                                templist[k].Inputs[j].Value = discrete_temp[System.Convert.ToInt32(sa_temp2[1])].ToString();
                                break;
                            case "5":
                                //saved analog vol value
                                templist[k].Inputs[j].Value = analog_vol_temp[System.Convert.ToInt32(sa_temp2[1])].ToString();
                                break;
                            case "6":
                                //saved discrete vol value
                                templist[k].Inputs[j].Value = discrete_vol_temp[System.Convert.ToInt32(sa_temp2[1])].ToString();
                                break;
                            case "7":
                                // window input = 1
                                templist[k].Inputs[j].Value = "From another Node";
                                break;
                            case "8":
                                // window input = 0
                                templist[k].Inputs[j].Value = "From another Node";
                                break;
                            default:
                                break;
                        }
                    }
                    // Moves the offset past this block's inputs so that the next block starts at
                    // the right entry.
                    bl_inputcounter += bl_amt;
                }



            }
            // Built whether or not parsing succeeded, so blockNum is never left as the
            // default-constructor list.
            blockNum = new OutBuffer.BlockNumberList(templist);

            // Must follow the CompSet assignment. It also writes the blockware and memory-map
            // versions into CompareVariables for either role.
            findConfigInfo();
            NodeNumber = compNodeNumber;

            // Uses the versions findConfigInfo just read. It loads the base item definition for
            // the blockware major version, lets the modifier list its maps, and adjusts the
            // definition for the selected memory map before looking up firmware.
            if (iscompareNode)
            {
                CompareVariables.BlockwareVersion = CompareVariables.BLOCKWARE_MAJOR_VERSION.ToString();
                MIRINIAMemModifier memMod = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(CompareVariables.BLOCKWARE_MAJOR_VERSION));
                memMod.getAvailableMaps();
                CompareVariables.LoadedItemSet = MIRINIAItemDef.GetMemAdjustedItemDef(CompareVariables.BLOCKWARE_MAJOR_VERSION, memMod.GetMemMap(CompareVariables.MEMORY_MAP_VERSION));
                CompareVariables.FIRMWARE_MAJOR_VERSION = this.getFirmFromBWandMM(CompareVariables.BLOCKWARE_MAJOR_VERSION, CompareVariables.MEMORY_MAP_VERSION);
            }
            else
            {
                // Reads the versions already held in GlobalVariables. The firmware number found
                // here is stored in CompareVariables.FIRMWARE_MAJOR_VERSION, the same target as
                // the compare branch.
                GlobalVariables.BlockwareVersion = GlobalVariables.BLOCKWARE_MAJOR_VERSION.ToString();
                MIRINIAMemModifier memMod = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(GlobalVariables.BLOCKWARE_MAJOR_VERSION));
                memMod.getAvailableMaps();
                GlobalVariables.LoadedItemSet = MIRINIAItemDef.GetMemAdjustedItemDef(GlobalVariables.BLOCKWARE_MAJOR_VERSION, memMod.GetMemMap(GlobalVariables.MEMORY_MAP_VERSION));
                CompareVariables.FIRMWARE_MAJOR_VERSION = this.getFirmFromBWandMM(GlobalVariables.BLOCKWARE_MAJOR_VERSION, GlobalVariables.MEMORY_MAP_VERSION);
            }
        }

        /// <summary>
        /// Builds firmware version number from blockware and memory version files
        /// </summary>
        private int getFirmFromBWandMM(int selectedBlock, int selectedMem)
        {
            int tempnum = 0;
            int tempBWVcolumn = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Firmware")
                {
                    tempBWVcolumn = i;
                }
            }
            int tempMemVcolumn = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Memory")
                {
                    tempMemVcolumn = i;
                }
            }
            int tempBlVcolumn = 0;
            for (int i = 0; i < GlobalVariables.FirmwareCompatibilityTable[0].Length; i++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][i] == "Blockware")
                {
                    tempBlVcolumn = i;
                }
            }
            // Rows are visited in the order Keys yields them, and the search stops at the first
            // match. The header row never matches, because its "Memory" cell contains letters.
            foreach (int s in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                //regex is used to test that there are no alpha characters
                int temptest = Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[s][tempMemVcolumn], "[a-zA-Z]").Count;
                if (temptest <= 0 && GlobalVariables.FirmwareCompatibilityTable[s][tempMemVcolumn] == selectedMem.ToString() && GlobalVariables.FirmwareCompatibilityTable[s][tempBlVcolumn] == selectedBlock.ToString())
                {
                    // A non-numeric Firmware cell in a matching row makes Convert.ToInt16 throw.
                    tempnum = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[s][tempBWVcolumn]);
                    break;
                }
            }
            return tempnum;
        }

        public void checkBlockStorage()
        {
            int maxallowed = GlobalVariables.MAX_BLOCK_STORAGE;
            int storagetotal = this.blockStorageTotal;
            int retmaxallowed = GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE;
            int retstoragetotal = this.blockRetStorageTotal;
        }
        /// <summary>
        /// Uses CompareVariables limits when comp is true, otherwise GlobalVariables limits. Both
        /// totals are recomputed through the properties, and each one over its limit adds its own
        /// error. For example, a limit of 1000 and a total of 1200 give a message showing both
        /// numbers.
        /// </summary>
        public void checkBlockStorage(ErrorChecker newcheck, Boolean showError, Boolean comp)
        {
            if (comp)
            {
                int maxallowed = CompareVariables.MAX_BLOCK_STORAGE;
                int storagetotal = BlockStorageTotal;
                if (storagetotal > maxallowed)
                {
                    newcheck.addError("Block Storage Exceeded", "You've Exceeded the maximum amount of block storage space.\nMax Allowed :" + maxallowed + "\nCurrent Block Storage Requested :" + storagetotal);
                }
                int retmaxallowed = CompareVariables.MAX_BLOCK_RETENTIVE_STORAGE;
                int retstoragetotal = BlockRetStorageTotal;
                if (retstoragetotal > retmaxallowed)
                {
                    newcheck.addError("Block Retentive Storage Exceeded", "You've Exceeded the maximum amount of block retentive storage space.\nMax Allowed :" + retmaxallowed + "\nCurrent Block Retentive Storage Requested :" + retstoragetotal);
                    if (showError) { return; }
                }
            }
            else
            {
                int maxallowed = GlobalVariables.MAX_BLOCK_STORAGE;
                int storagetotal = BlockStorageTotal;
                if (storagetotal > maxallowed)
                {
                    newcheck.addError("Block Storage Exceeded", "You've Exceeded the maximum amount of block storage space.\nMax Allowed :" + maxallowed + "\nCurrent Block Storage Requested :" + storagetotal);
                }
                int retmaxallowed = GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE;
                int retstoragetotal = BlockRetStorageTotal;
                if (retstoragetotal > retmaxallowed)
                {
                    newcheck.addError("Block Retentive Storage Exceeded", "You've Exceeded the maximum amount of block retentive storage space.\nMax Allowed :" + retmaxallowed + "\nCurrent Block Retentive Storage Requested :" + retstoragetotal);
                        
                }
            }
        }

        /// <summary>
        /// rebuildCRC runs first so that the header's version words and checksums match the
        /// sections being dumped.
        /// </summary>
        public void exportSDData()
        {
            rebuildCRC();
            ReadDump.WriteDump(ConfigData, BlockwareName, BlockSequence, DiscreteRetentive, DiscreteRetentiveVolatile, AnalogRetentive, AnalogRetentiveVolatile, InputConnections, ModbusRegisters, ModbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);
        }
        /// <summary>
        /// Same checksum refresh as exportSDData, but this dump also receives the firmware text,
        /// this node and CompSet.
        /// </summary>
        public void writeReadFile(String firmware)
        {
            rebuildCRC();
            ReadDump.WriteDumpwBWMM(firmware, this, CompSet, ConfigData, BlockwareName, BlockSequence, DiscreteRetentive, DiscreteRetentiveVolatile, AnalogRetentive, AnalogRetentiveVolatile, InputConnections, ModbusRegisters, ModbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);
        }

        /// <summary>
        /// Walks the header format, where entry j lives in ConfigData bytes j*2 and j*2+1. For
        /// example, if "ConfigProductCode" is entry 1, bytes 2 and 3 give compProductCode. Keys not
        /// listed here are ignored, and the two version keys always go into CompareVariables.
        /// </summary>
        public void findConfigInfo()
        {
            string[] configInfoFormat = CompSet.CONFIG_INFO_FORMAT;
            for (int j = 0; j < configInfoFormat.Length; j++)
            {
                if (j < configInfoFormat.Length)
                {
                    switch (configInfoFormat[j])
                    {
                        case "ConfigProductCode":
                            byte[] config_productcode = new byte[] { ConfigData[j * 2], ConfigData[j * 2 + 1] };
                            compProductCode = BitConverter.ToUInt16(config_productcode, 0);
                            break;
                        case "ConfigNumberOfNodes":
                            byte[] config_numberofnotes = new byte[] { ConfigData[j * 2], ConfigData[j * 2 + 1] };
                            compNumberofNodes = BitConverter.ToUInt16(config_numberofnotes, 0);
                            break;
                        case "ConfigNodeNumber":
                            byte[] config_nodenumber = new byte[] { ConfigData[j * 2], ConfigData[j * 2 + 1] };
                            compNodeNumber = BitConverter.ToUInt16(config_nodenumber, 0);
                            break;
                        case "ConfigGlobalID":
                            byte[] config_globalid = new byte[] { ConfigData[j * 2], ConfigData[j * 2 + 1] };
                            compGlobalID = BitConverter.ToUInt16(config_globalid, 0);
                            break;
                        case "ConfigBlockwareMajorVersion":
                            byte[] config_blwaremajor = new byte[] { ConfigData[j * 2], ConfigData[j * 2 + 1] };
                            CompareVariables.BLOCKWARE_MAJOR_VERSION = BitConverter.ToUInt16(config_blwaremajor, 0);
                            break;
                        case "ConfigMemoryMapVersion":
                            byte[] config_memmapver = new byte[] { ConfigData[j * 2], ConfigData[j * 2 + 1] };
                            CompareVariables.MEMORY_MAP_VERSION = BitConverter.ToUInt16(config_memmapver, 0);
                            break;

                    }
                }
            }
        }
        /// <summary>
        /// Computes a checksum for each section, then writes the firmware and blockware versions,
        /// hardware and memory-map versions, node header words and section checksums into their
        /// format slots. Last, it checksums ConfigData without the ConfigCRC slot and stores that
        /// value in the slot. Because this step comes last, the header checksum covers every word
        /// just written. The method returns that header checksum.
        /// </summary>
        public ushort rebuildCRC()
        {
            CRC16 crCalc = new CRC16();
            ushort crc16;
            ushort NameCRC = crCalc.CRCrev16(BlockwareName);
            ushort BlockListCRC = crCalc.CRCrev16(BlockSequence);
            ushort AnalogRetentiveCRC = crCalc.CRCrev16(AnalogRetentive);
            ushort DiscreteRetentiveCRC = crCalc.CRCrev16(DiscreteRetentive);
            ushort AnalogRetentiveVolatileCRC = crCalc.CRCrev16(AnalogRetentiveVolatile);
            ushort DiscreteRetentiveVolatileCRC = crCalc.CRCrev16(DiscreteRetentiveVolatile);
            ushort RemoteDiscreteStartsCRC = crCalc.CRCrev16(RemoteDiscreteStart);
            ushort RemoteAnalogStartsCRC = crCalc.CRCrev16(RemoteAnalogStart);
            ushort AnalogBroadcastListCRC = crCalc.CRCrev16(AnalogBroadcastList);
            ushort DiscreteBroadcastListCRC = crCalc.CRCrev16(DiscreteBroadcastList);
            ushort InputsCRC = crCalc.CRCrev16(InputConnections);
            ushort ModbusRegistersCRC = crCalc.CRCrev16(ModbusRegisters);
            ushort ModbusCoilsCRC = crCalc.CRCrev16(ModbusCoils);
            ushort SystemParametersCRC = crCalc.CRCrev16(SystemParameters);

            // The casts keep only the low 16 bits of each CompSet value.
            ushort FMMajorVer = (ushort)this.CompSet.FIRMWARE_MAJOR_VERSION;
            ushort FMMinorVer = (ushort)this.CompSet.FIRMWARE_MINOR_VERSION;
            ushort BMMajorVer = (ushort)this.CompSet.BLOCKWARE_MAJOR_VERSION;
            ushort BMMinorVer = (ushort)this.CompSet.BLOCKWARE_MINOR_VERSION;
            ushort HardwareVer = (ushort)this.CompSet.HARDWARE_VERSION;
            ushort MemoryMapVer = (ushort)this.CompSet.MEMORY_MAP_VERSION;

            ushort compProdCode = compProductCode;
            ushort compNumNodes = compNumberofNodes;
            ushort compGlobalIDVal = compGlobalID;
            ushort compNode = compNodeNumber;

            string[] configInfoFormat = CompSet.CONFIG_INFO_FORMAT;
            // Byte offset of the ConfigCRC slot. If the format has no "ConfigCRC" entry it stays
            // 0, so bytes 0-1 are skipped in the checksum and then overwritten with it.
            int n = 0;
            for (int j = 0; j < configInfoFormat.Length; j++)
            {
                if (j < configInfoFormat.Length)
                {
                    switch (configInfoFormat[j])
                    {
                        case "ConfigCRC":
                            n = j * 2;
                            ConfigData[j * 2] = 0x00;
                            ConfigData[j * 2 + 1] = 0x00;
                            break;
                        case "ConfigFirmwareMajorVersion":
                            ConfigData[j * 2] = (byte)(FMMajorVer & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(FMMajorVer >> 8);
                            break;
                        case "ConfigFirmwareMinorVersion":
                            ConfigData[j * 2] = (byte)(FMMinorVer & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(FMMinorVer >> 8);
                            break;
                        case "ConfigBlockwareMajorVersion":
                            ConfigData[j * 2] = (byte)(BMMajorVer & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(BMMajorVer >> 8);
                            break;
                        case "ConfigBlockwareMinorVersion":
                            ConfigData[j * 2] = (byte)(BMMinorVer & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(BMMinorVer >> 8);
                            break;
                        case "ConfigHardwareVersion":
                            ConfigData[j * 2] = (byte)(HardwareVer & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(HardwareVer >> 8);
                            break;
                        case "ConfigMemoryMapVersion":
                            ConfigData[j * 2] = (byte)(MemoryMapVer & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(MemoryMapVer >> 8);
                            break;
                        case "ConfigProductCode":
                            ConfigData[j * 2] = (byte)(compProdCode & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(compProdCode >> 8);
                            break;
                        case "ConfigNumberOfNodes":
                            ConfigData[j * 2] = (byte)(compNumNodes & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(compNumNodes >> 8);
                            break;
                        case "ConfigNodeNumber":
                            ConfigData[j * 2] = (byte)(compNode & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(compNode >> 8);
                            break;
                        case "ConfigGlobalID":
                            ConfigData[j * 2] = (byte)(compGlobalIDVal & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(compGlobalIDVal >> 8);
                            break;
                        case "NameCRC":
                            ConfigData[j * 2] = (byte)(NameCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(NameCRC >> 8);
                            break;
                        case "BlockListCRC":
                            ConfigData[j * 2] = (byte)(BlockListCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(BlockListCRC >> 8);
                            break;
                        case "ModbusRegistersCRC":
                            ConfigData[j * 2] = (byte)(ModbusRegistersCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(ModbusRegistersCRC >> 8);
                            break;
                        case "ModbusCoilsCRC":
                            ConfigData[j * 2] = (byte)(ModbusCoilsCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(ModbusCoilsCRC >> 8);
                            break;
                        case "AnalogRetentiveCRC":
                            ConfigData[j * 2] = (byte)(AnalogRetentiveCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(AnalogRetentiveCRC >> 8);
                            break;
                        case "AnalogRetentiveVolatileCRC":
                            ConfigData[j * 2] = (byte)(AnalogRetentiveVolatileCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(AnalogRetentiveVolatileCRC >> 8);
                            break;
                        case "DiscreteRetentiveCRC":
                            ConfigData[j * 2] = (byte)(DiscreteRetentiveCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(DiscreteRetentiveCRC >> 8);
                            break;
                        case "DiscreteRetentiveVolatileCRC":
                            ConfigData[j * 2] = (byte)(DiscreteRetentiveVolatileCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(DiscreteRetentiveVolatileCRC >> 8);
                            break;
                        case "InputsCRC":
                            ConfigData[j * 2] = (byte)(InputsCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(InputsCRC >> 8);
                            break;
                        case "SystemParametersCRC":
                            ConfigData[j * 2] = (byte)(SystemParametersCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(SystemParametersCRC >> 8);
                            break;
                        case "AnalogBroadcastListCRC":
                            ConfigData[j * 2] = (byte)(AnalogBroadcastListCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(AnalogBroadcastListCRC >> 8);
                            break;
                        case "DiscreteBroadcastListCRC":
                            ConfigData[j * 2] = (byte)(DiscreteBroadcastListCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(DiscreteBroadcastListCRC >> 8);
                            break;
                        case "RemoteAnalogStartsCRC":
                            ConfigData[j * 2] = (byte)(RemoteAnalogStartsCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(RemoteAnalogStartsCRC >> 8);
                            break;
                        case "RemoteDiscreteStartsCRC":
                            ConfigData[j * 2] = (byte)(RemoteDiscreteStartsCRC & 0xFF);
                            ConfigData[j * 2 + 1] = (byte)(RemoteDiscreteStartsCRC >> 8);
                            break;
                    }
                }
            }
            // Copies ConfigData minus the two checksum bytes. For example, with a 40-byte header
            // and ConfigCRC at entry 3, n is 6, and newbyte holds bytes 0-5 and 8-39 (38 bytes).
            byte[] newbyte = new byte[ConfigData.Length - 2];
            for (int i = 0; i < n; i++)
            {
                newbyte[i] = ConfigData[i];
            }
            for (int i = n; i < ConfigData.Length - 2; i++)
            {
                newbyte[i] = ConfigData[i + 2];
            }
            crc16 = crCalc.CRCrev16(newbyte);
            // Stored low byte first, the same order as every other slot.
            ConfigData[n] = (byte)(crc16 & 0xFF);
            ConfigData[n + 1] = (byte)(crc16 >> 8);

            return crc16;
        }

        /// <summary>
        /// Runs a comparison (copy flag false) only when both node managers exist and hold at least
        /// one node; otherwise it returns without any message.
        /// </summary>
        public void compareNode()
        {
            basic_settup settup = basic_settup.Instance;
            if ((settup.thisNodeManager != null) && (settup.compareNodeManager != null))
            {
                if (settup.thisNodeManager.Nodes.Count > 0 && settup.compareNodeManager.Nodes.Count > 0)
                {
                    Compare.CompareFileandReadData(NodeNumber, false, settup.thisNodeManager, ConfigData, BlockwareName, BlockSequence, DiscreteRetentive, DiscreteRetentiveVolatile, AnalogRetentive, AnalogRetentiveVolatile, InputConnections, ModbusRegisters, ModbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters, CompSet);
                }
            }

        }
        /// <summary>
        /// Same call with the copy flag true, but each failed precondition is reported in a message
        /// box. When both managers are null, both messages appear. When both are empty, only the
        /// first empty-manager message appears.
        /// </summary>
        internal void paramCopyNode()
        {
            basic_settup settup = basic_settup.Instance;
            if ((settup.thisNodeManager != null) && (settup.compareNodeManager != null))
            {
                if (settup.thisNodeManager.Nodes.Count > 0 && settup.compareNodeManager.Nodes.Count > 0)
                {
                    Compare.CompareFileandReadData(NodeNumber, true, settup.thisNodeManager, ConfigData, BlockwareName, BlockSequence, DiscreteRetentive, DiscreteRetentiveVolatile, AnalogRetentive, AnalogRetentiveVolatile, InputConnections, ModbusRegisters, ModbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters, CompSet);
                }
                else
                {
                    if (settup.thisNodeManager.Nodes.Count <= 0)
                    {
                        MessageBox.Show("The file open in draw is empty, parameter copy can not be completed.", "Can't copy params", MessageBoxButton.OK);
                    }
                    else if (settup.compareNodeManager.Nodes.Count <= 0)
                    {
                        MessageBox.Show("The config read into edit is empty, parameter copy can not be completed.", "Can't copy params", MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                if (settup.thisNodeManager == null)
                {
                    MessageBox.Show("No file seems to be open in draw, parameter copy can not be completed.", "Can't copy params", MessageBoxButton.OK);
                }
                if (settup.compareNodeManager == null)
                {
                    MessageBox.Show("No file seems to be open in edit or compare memory, parameter copy can not be completed.", "Can't copy params", MessageBoxButton.OK);
                }
            }
        }
    }
}
