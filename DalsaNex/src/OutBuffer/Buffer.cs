/*
 * Packs one node's block program into fixed-layout byte arrays, each with a 16-bit CRC from
 * CRC16.CRCrev16, and a configuration-info block that gathers version numbers and those CRCs. The
 * node-based constructor does the full build. It numbers block lists, builds BlockwareDefinitions
 * and the Modbus lists, and checks tag names. It then fills each array, padding it to a fixed size
 * and flagging any overflow. Next it derives the tag CRC and system parameters, and writes the
 * config info last, because that step only copies CRC fields set earlier. Every multi-byte value
 * is stored low byte first, and callers read the results through the getters and getClearToSend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Security.Cryptography;
using System.IO;
using BelviLia;

namespace DalsaNex.OutBuffer
{
    /// <summary>
    /// Holds two kinds of shared state: byte arrays filled by the *Buffer methods, and ushort CRC
    /// fields those methods return. The constructor stores each CRC so that configInfoBuffer can
    /// copy it into its slot. Which fields are set depends on the constructor used, so a method
    /// that reads a field assumes the constructor that normally calls it has already run.
    /// </summary>
    public class Buffer
    {
        
        //init size
        private byte[] ConfigInfobuff;
        //size will be determined by input
        private byte[] BlockNamebuff = new byte[GlobalVariables.MAX_CHARS_BLOCKWARE_NAME];
        //sized by number of blocks with function
        private byte[] BlockSequence;
        private List<byte> BlockSeq = new List<byte>();
        //max size of registers
        private byte[] ModRegisters;
        //max size of coils
        private byte[] ModCoils;
        //bufferSize of analog
        private byte[] AnaRetentive;
        //bufferSize of Discrete
        private byte[] DiscRetentive;
        private byte[] InputConnections;
        //buffersize of analogvolatile
        private byte[] AnalogRetentiveVolatile;
        //buffersize of discretevolatile
        private byte[] DiscreteRetentiveVolatile;
        //buffer size of analog start  
        private byte[] RemoteAnalogStart;
        //buffer size of discrete start
        private byte[] RemoteDiscreteStart;
        //fixed size
        private byte[] AnalogBroadcastList;
        //fixed size
        private byte[] DiscreteBroadcastList;
        //fixed size
        private byte[] SystemParameters;
        /// <summary>
        /// Starts true and is only ever set to false. Each limit check, a failed tag-name check or
        /// a failed block-list numbering clears it, and nothing sets it back. It is the only
        /// failure signal, because the over-limit arrays and their CRCs are still stored.
        /// </summary>
        private bool ClearToSend = true;
        /// <summary>
        /// Each of these CRC fields is the CRCrev16 of one of the arrays above. The node-based
        /// constructor sets them from the return values of the builder methods, and
        /// configInfoBuffermod recomputes them from the stored arrays. configInfoBuffer only copies
        /// them, so they must be set before it runs.
        /// </summary>
        private ushort BlockListCRC;
        private ushort AnalogRetentiveCRC;
        private ushort DiscreteRetentiveCRC;
        private ushort AnalogRetentiveVolatileCRC;
        private ushort DiscreteRetentiveVolatileCRC;
        private ushort RemoteDiscreteStartsCRC;
        private ushort RemoteAnalogStartsCRC;
        private ushort AnalogBroadcastListCRC;
        private ushort DiscreteBroadcastListCRC;
        private ushort InputsCRC;
        private ushort ModbusRegistersCRC;
        private ushort ModbusCoilsCRC;
        private ushort SystemParametersCRC;
        private ushort NameCRC;
        /// <summary>
        /// Created only by the second and third constructors. Every CRC in this class, including
        /// the one over the config-info block, comes from its CRCrev16 method.
        /// </summary>
        private CRC16 crcObject;
        /// <summary>
        /// Set only by the node-based constructor. configInfoBuffer writes its Count as the
        /// node-count field.
        /// </summary>
        private Dictionary<int, Node> AllNodes;
        /// <summary>
        /// The node the buffers are built for. The Modbus builders compare map entries against its
        /// NodeNumber to choose local or remote encoding, and configInfoBuffer writes that number
        /// into the config block.
        /// </summary>
        private Node thisNode;
        /// <summary>
        /// Shared singleton. Its thisNodeManager supplies the Modbus lists, the node table used for
        /// remote lookups and the TagCRC that systemparameterbuffer reads.
        /// </summary>
        private basic_settup bas = basic_settup.Instance;
        /// <summary>
        /// Only wraps arrays that already exist. It computes nothing and creates no CRC object, so
        /// the getters return exactly the arrays passed in.
        /// </summary>
        public Buffer(byte[] ConfigData, byte[] BlockwareName, byte[] BlockSequenc,byte[] DiscreteRetentiv, byte[] DiscreteRetentiveVolatil, byte[] AnalogRetentiv, byte[] AnalogRetentiveVolatil, byte[] InputConnection, byte[] ModbusRegister, byte[] ModbusCoil, byte[] AnalogBroadcastLis, byte[] DiscreteBroadcastLis, byte[] RemoteAnalogStar, byte[] RemoteDiscreteStar, byte[] SystemParameter)
        {
            ConfigInfobuff              = ConfigData;
            BlockNamebuff               = BlockwareName;
            BlockSequence               = BlockSequenc;
            ModRegisters                = ModbusRegister;
            ModCoils                    = ModbusCoil;
            AnaRetentive                = AnalogRetentiv;
            DiscRetentive               = DiscreteRetentiv;
            InputConnections            = InputConnection;
            AnalogRetentiveVolatile     = AnalogRetentiveVolatil;
            DiscreteRetentiveVolatile   = DiscreteRetentiveVolatil;
            RemoteAnalogStart           = RemoteAnalogStar;
            RemoteDiscreteStart         = RemoteDiscreteStar;
            AnalogBroadcastList         = AnalogBroadcastLis;
            DiscreteBroadcastList       = DiscreteBroadcastLis;                        
            SystemParameters            = SystemParameter;  
        }
        /// <summary>
        /// Wraps existing arrays like the first constructor, then rebuilds the CRC slots of the
        /// supplied config data so they match the other arrays passed with it.
        /// </summary>
        public Buffer(byte[] ConfigData, byte[] BlockwareName, byte[] BlockSequenc,byte[] DiscreteRetentiv, byte[] DiscreteRetentiveVolatil, byte[] AnalogRetentiv, byte[] AnalogRetentiveVolatil, byte[] InputConnection, byte[] ModbusRegister, byte[] ModbusCoil, byte[] AnalogBroadcastLis, byte[] DiscreteBroadcastLis, byte[] RemoteAnalogStar, byte[] RemoteDiscreteStar, byte[] SystemParameter, MIRINIAItemSet _set)
        {            
            crcObject                   = new CRC16();
            ConfigInfobuff              = ConfigData;
            BlockNamebuff               = BlockwareName;
            BlockSequence               = BlockSequenc;
            ModRegisters                = ModbusRegister;
            ModCoils                    = ModbusCoil;
            AnaRetentive                = AnalogRetentiv;
            DiscRetentive               = DiscreteRetentiv;
            InputConnections            = InputConnection;
            AnalogRetentiveVolatile     = AnalogRetentiveVolatil;
            DiscreteRetentiveVolatile   = DiscreteRetentiveVolatil;
            RemoteAnalogStart           = RemoteAnalogStar;
            RemoteDiscreteStart         = RemoteDiscreteStar;
            AnalogBroadcastList         = AnalogBroadcastLis;
            DiscreteBroadcastList       = DiscreteBroadcastLis;                        
            SystemParameters            = SystemParameter;
            // The ConfigData array is stored by reference, so this call overwrites the CRC,
            // version and name-CRC slots in the caller's array. The node-count, node-number and
            // global-ID slots keep the values they came with.
            configInfoBuffermod(_set.CONFIG_INFO_FORMAT);
        }
        /// <summary>
        /// sets all of the byte arrays with singular node
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="nodeToSend"></param>
        public Buffer(Dictionary<int, Node> nodes, Node nodeToSend, byte[] name, MIRINIAItemSet _set)
        {            
            // Two bytes per format entry. Entries that match no case in configInfoBuffer therefore
            // stay zero, since new arrays start zeroed.
            ConfigInfobuff              = new byte[_set.CONFIG_INFO_FORMAT.Length * 2];
            AllNodes                    = nodes;
            thisNode                    = nodeToSend;
            // Copies the name into the fixed-size name array, truncating a longer name and
            // zero-filling the rest. For example, a 5-byte name puts bytes 0 to 4 in place and
            // zeroes every later byte, so the name CRC always covers the full fixed length.
            for (int i = 0; i < BlockNamebuff.Length; i++)
            {
                if (i < name.Length)
                {
                    BlockNamebuff[i] = name[i];
                }
                else
                {
                    BlockNamebuff[i] = 0;
                }
            } 
            crcObject = new CRC16();
            // Computed here from the padded name, so configInfoBuffer can copy it later without
            // recomputing it.
            NameCRC = crcObject.CRCrev16(BlockNamebuff);
            bool countcondition = false;
            // Walks node numbers 0 to MAX_NUM_NODES-1 and numbers the block lists of each node
            // present in the dictionary. If makenumberedBlockLists returns true, the loop stops at
            // once and the build is abandoned below. Numbers missing from the dictionary are
            // skipped and do not reset the flag.
            for (int i = 0; i < _set.MAX_NUM_NODES; i++)
            {
                if (nodes.ContainsKey(i))
                {
                    countcondition = nodes[i].blockNum.makenumberedBlockLists(nodes[i], _set);
                }
                if (countcondition)
                {
                    break;
                }               
            } 
            // The full build runs only when the target node has a numbered block list and no
            // node's numbering returned true. Otherwise the constructor only clears ClearToSend,
            // which leaves most arrays and every CRC except NameCRC unset.
            if (nodeToSend.blockNum.numberedVisualBlockList != null && !countcondition)
            {
                // The definitions must exist before the builder methods below run, because each
                // method takes its list from bDef. The Modbus lists are created here because
                // modbusRegisterBuffer and modbusCoilBuffer read MDBList.modbusRegisters and
                // modbusCoils.
                BlockwareDefinitions bDef = new BlockwareDefinitions(nodes, nodeToSend);
                bas.thisNodeManager.MDBList.createModbuslists();
                DataTagList dtgList = new DataTagList(bas.thisNodeManager);
                bool NAMEandT = bas.thisNodeManager.checkTagNames(dtgList);                
                // A false result from checkTagNames skips every buffer build and only clears
                // ClearToSend.
                if (NAMEandT)
                {
                    bDef.textoutputBlockwareDefs();
                    // Each builder call both stores its array in a field and returns that array's
                    // CRC. The order among these twelve calls does not matter to one another, but
                    // all must finish before configInfoBuffer copies their results.
                    BlockListCRC                = blockSequenceBuffer(bDef);
                    AnalogRetentiveCRC          = analogRetentiveBuffer(bDef);
                    DiscreteRetentiveCRC        = discreteRetentiveBuffer(bDef);
                    AnalogRetentiveVolatileCRC  = analogRetentiveVolatileBuffer(bDef);
                    DiscreteRetentiveVolatileCRC = discreteRetentiveVolatileBuffer(bDef);
                    RemoteDiscreteStartsCRC     = discreteRemoteStartBuffer(bDef);
                    RemoteAnalogStartsCRC       = analogRemoteStartBuffer(bDef);
                    AnalogBroadcastListCRC      = analogBroadcastListBuffer(bDef);
                    DiscreteBroadcastListCRC    = discreteBroadcastListBuffer(bDef);
                    InputsCRC                   = inputConnectionsBuffer(bDef);
                    ModbusRegistersCRC          = modbusRegisterBuffer(bDef);
                    ModbusCoilsCRC              = modbusCoilBuffer(bDef);
                    bool order;
                    // IsNewStyleAlarmTags works as a three-state setting. A value of 2 means ask
                    // the user, and the answer is saved as 1 for Yes or 0 for No, so later builds
                    // in the same run skip the prompt. A value of 1 gives order false, and any
                    // other value gives order true. The flag feeds constructTagCRC.
                    if (GlobalVariables.IsNewStyleAlarmTags == 2)
                    {
                        MessageBoxResult res = MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?", "More Info Needed", MessageBoxButton.YesNo);
                        if (res == MessageBoxResult.Yes)
                        {
                            order = false;
                            GlobalVariables.IsNewStyleAlarmTags = 1;
                        }
                        else
                        {
                            order = true;
                            GlobalVariables.IsNewStyleAlarmTags = 0;
                        }
                    }
                    else if (GlobalVariables.IsNewStyleAlarmTags == 1)
                    {
                        order = false;
                    }
                    else
                    {
                        order = true;
                    }
                    // The tag CRC has to be stored on the node manager first, because
                    // systemparameterbuffer reads it from there for its ConfigTagCRC slot.
                    bas.thisNodeManager.TagCRC = dtgList.constructTagCRC(order);
                    GlobalVariables.CalculatedTagCRC = bas.thisNodeManager.TagCRC;
                    // Besides the existing ordering note, this call also has to come after
                    // constructTagCRC. Otherwise the ConfigTagCRC slot would carry whatever TagCRC
                    // held before.
                    SystemParametersCRC = systemparameterbuffer(nodeToSend, _set.SYSTEM_PARAMETER_FORMAT);  //needs to be before configInfo
                    // Runs last, because it copies the CRC fields set by every call above into the
                    // config-info block and then seals that block with its own CRC.
                    configInfoBuffer(_set.CONFIG_INFO_FORMAT);                    
                }
                else
                {
                    // Reached when tag names fail the check. No buffer is built, and the getters
                    // return null for the arrays this path never assigns.
                    this.ClearToSend = false;
                }
            }
            else
            {
                // Reached when the node has no numbered block list, or when numbering stopped the
                // node loop early.
                this.ClearToSend = false;
            }
        }

        /// <summary>
        /// Always yields exactly 16 bytes: eight two-byte slots taken in format order. The result
        /// is stored in SystemParameters, and its CRC is returned to the constructor.
        /// </summary>
        private ushort systemparameterbuffer(Node noden, string[] format)
        {
            List<byte> buffer            = new List<byte>();
            ushort com1baud              = (ushort)noden.thisBaud;
            ushort com1parity            = (ushort)noden.thisParity;
            ushort com1mode              = (ushort)noden.thisMode;
            ushort com1nodenumber        = (ushort)noden.thisAddress;
            ushort tagCRC                = bas.thisNodeManager.TagCRC;
            ushort empty                 = 0;

            // Slots past the end of the format list are zero-filled, and format entries after the
            // eighth are ignored. A format with 5 names therefore gives 5 filled slots and 3 zero
            // slots.
            for (int i = 0; i < 8; i++)
            {
                if (i < format.Length)
                {
                    switch (format[i])
                    {
                        case "COM1Baud":
                            // Low byte first. For example, a baud value of 9600, which is 0x2580,
                            // becomes bytes 0x80 then 0x25.
                            buffer.Add((byte)(com1baud & 0x00FF));
                            buffer.Add((byte)(com1baud >> 8));
                            break;
                        case "COM1Parity":
                            buffer.Add((byte)(com1parity & 0x00FF));
                            buffer.Add((byte)(com1parity >> 8));
                            break;
                        case "COM1Mode":
                            buffer.Add((byte)(com1mode & 0x00FF));
                            buffer.Add((byte)(com1mode >> 8));
                            break;
                        case "COM1Address":
                            buffer.Add((byte)(com1nodenumber & 0x00FF));
                            buffer.Add((byte)(com1nodenumber >> 8));
                            break;
                        case "ConfigTagCRC":
                            buffer.Add((byte)(tagCRC & 0x00FF));
                            buffer.Add((byte)(tagCRC >> 8));
                            break;
                        // Any name not matched above still takes its slot, written as two zero
                        // bytes, so later slots never shift position.
                        default :
                            buffer.Add((byte)(empty & 0x00FF));
                            buffer.Add((byte)(empty >> 8));
                            break;
                    }
                }
                else
                {
                    buffer.Add((byte)(empty & 0x00FF));
                    buffer.Add((byte)(empty >> 8));
                }
            }
            // Stored before the CRC is taken, so the CRC and the array the getter returns describe
            // the same bytes.
            SystemParameters = buffer.ToArray();
            ushort systemParameterCRC = crcObject.CRCrev16(SystemParameters);
            return systemParameterCRC;
        }
        /// <summary>
        /// modifys info into proper buffer format
        /// </summary>
        public ushort configInfoBuffermod(string[] format)
        {
            // These values come from CompareVariables, whereas configInfoBuffer reads
            // GlobalVariables. The two paths can therefore write different version numbers.
            ushort Major            = (ushort)CompareVariables.FIRMWARE_MAJOR_VERSION;
            ushort Minor            = (ushort)CompareVariables.FIRMWARE_MINOR_VERSION;
            ushort bwMajor          = (ushort)CompareVariables.BLOCKWARE_MAJOR_VERSION;
            ushort bwMinor          = (ushort)CompareVariables.BLOCKWARE_MINOR_VERSION;
            ushort hardwareVersio   = (ushort)CompareVariables.COMPATIBLE_HARDWARE_VERSIONS[0];
            ushort memMapVer        = (ushort)CompareVariables.MEMORY_MAP_VERSION;
            ushort netNum           = (ushort)CompareVariables.PRODUCT_CODE;
            // Byte offset of the ConfigCRC slot. If the format has no ConfigCRC entry, it stays 0
            // and the final CRC overwrites bytes 0 and 1.
            int crcPos              = 0;
            // Walks the format once, writing each recognised entry into its slot at byte i*2.
            // Entries with no matching case leave the existing bytes unchanged.
            for (int i = 0; i < format.Length; i++)
            {
                if(i < format.Length)
                {
                    switch(format[i])
                    {
                        case "ConfigCRC":
                            crcPos       = i * 2;
                            // This slot is left out of the final CRC, so the zeros here are only
                            // placeholders until the CRC is written at the end.
                            ConfigInfobuff[i*2]                                  = 0;
                            ConfigInfobuff[i * 2 + 1]                            = 0;
                            break;
                        case "ConfigFirmwareMajorVersion":
                            ConfigInfobuff[i*2]                                  = (byte)(Major & 0x00FF);
                            ConfigInfobuff[i*2 + 1]                              = (byte)(Major >> 8);
                            break;
                        case "ConfigFirmwareMinorVersion":
                            ConfigInfobuff[i * 2]                                = (byte)(Minor & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(Minor >> 8);
                            break;
                        case "ConfigBlockwareMajorVersion":
                            ConfigInfobuff[i * 2]                                = (byte)(bwMajor & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(bwMajor >> 8);
                            break;
                        case "ConfigBlockwareMinorVersion":
                            ConfigInfobuff[i * 2]                                = (byte)(bwMinor & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(bwMinor >> 8);
                            break;
                        case "ConfigHardwareVersion":
                            ConfigInfobuff[i * 2]                                = (byte)(hardwareVersio & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(hardwareVersio >> 8);
                            break;
                        case "ConfigMemoryMapVersion":
                            ConfigInfobuff[i * 2]                                = (byte)(memMapVer & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(memMapVer >> 8);
                            break;
                        case "ConfigProductCode":
                            ConfigInfobuff[i * 2]                                = (byte)(netNum & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(netNum >> 8);
                            break;
                        // Leaving these three slots untouched keeps the node identity carried in
                        // the supplied config data.
                        case "ConfigNumberOfNodes":
                        case "ConfigNodeNumber":
                        case "ConfigGlobalID":
                            // The configuration's own node count, node number and global ID stay
                            // as they were read.
                            break;
                        // Each CRC case recomputes its CRC from the array currently stored and
                        // saves it back into the matching field, so the fields stay consistent
                        // with the arrays the getters return.
                        case "NameCRC":
                            NameCRC                                              = crcObject.CRCrev16(BlockNamebuff);
                            ConfigInfobuff[i * 2]                                = (byte)(NameCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(NameCRC >> 8);
                            break;
                        case "BlockListCRC":                                         
                            BlockListCRC                                         = crcObject.CRCrev16(BlockSequence);
                            ConfigInfobuff[i * 2]                                = (byte)(BlockListCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(BlockListCRC >> 8);
                            break;
                        case "ModbusRegistersCRC":
                            ModbusRegistersCRC                                   = crcObject.CRCrev16(getModbusRegisters());                          
                            ConfigInfobuff[i * 2]                                = (byte)(ModbusRegistersCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(ModbusRegistersCRC >> 8);
                            break;
                        case "ModbusCoilsCRC":                            
                            ModbusCoilsCRC                                       = crcObject.CRCrev16(getModbusCoils());                            
                            ConfigInfobuff[i * 2]                                = (byte)(ModbusCoilsCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(ModbusCoilsCRC >> 8);
                            break;
                        case "AnalogRetentiveCRC":  
                            AnalogRetentiveCRC                                   = crcObject.CRCrev16(getAnalogReten());     
                            ConfigInfobuff[i * 2]                                = (byte)(AnalogRetentiveCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(AnalogRetentiveCRC >> 8);
                            break;
                        case "AnalogRetentiveVolatileCRC":                           
                            AnalogRetentiveVolatileCRC                           = crcObject.CRCrev16(AnalogRetentiveVolatile);                      
                            ConfigInfobuff[i * 2]                                = (byte)(AnalogRetentiveVolatileCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(AnalogRetentiveVolatileCRC >> 8);
                            break;
                        case "DiscreteRetentiveCRC":  
                            DiscreteRetentiveCRC                                 = crcObject.CRCrev16(DiscRetentive);               
                            ConfigInfobuff[i * 2]                                = (byte)(DiscreteRetentiveCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(DiscreteRetentiveCRC >> 8);
                            break;
                        case "DiscreteRetentiveVolatileCRC":                                             
                            DiscreteRetentiveVolatileCRC                         = crcObject.CRCrev16(DiscreteRetentiveVolatile);   
                            ConfigInfobuff[i * 2]                                = (byte)(DiscreteRetentiveVolatileCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(DiscreteRetentiveVolatileCRC >> 8);
                            break;
                        case "InputsCRC":                            
                            InputsCRC                                            = crcObject.CRCrev16(InputConnections);                            
                            ConfigInfobuff[i * 2]                                = (byte)(InputsCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(InputsCRC >> 8);
                            break;
                        case "SystemParametersCRC":                      
                            SystemParametersCRC                                  = crcObject.CRCrev16(SystemParameters);                          
                            ConfigInfobuff[i * 2]                                = (byte)(SystemParametersCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(SystemParametersCRC >> 8);
                            break;
                        case "AnalogBroadcastListCRC":                            
                            AnalogBroadcastListCRC                               = crcObject.CRCrev16(AnalogBroadcastList);                 
                            ConfigInfobuff[i * 2]                                = (byte)(AnalogBroadcastListCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(AnalogBroadcastListCRC >> 8);
                            break;
                        case "DiscreteBroadcastListCRC":                            
                            DiscreteBroadcastListCRC                             = crcObject.CRCrev16(DiscreteBroadcastList);                         
                            ConfigInfobuff[i * 2]                                = (byte)(DiscreteBroadcastListCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(DiscreteBroadcastListCRC >> 8);
                            break;
                        case "RemoteAnalogStartsCRC": 
                            RemoteAnalogStartsCRC                                = crcObject.CRCrev16(RemoteAnalogStart);
                            ConfigInfobuff[i * 2]                                = (byte)(RemoteAnalogStartsCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(RemoteAnalogStartsCRC >> 8);
                            break;
                        case "RemoteDiscreteStartsCRC": 
                            RemoteDiscreteStartsCRC                              = crcObject.CRCrev16(RemoteDiscreteStart);                         
                            ConfigInfobuff[i * 2]                                = (byte)(RemoteDiscreteStartsCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]                            = (byte)(RemoteDiscreteStartsCRC >> 8);
                            break;
                    }
                }              
            }
            // Builds a copy of the whole block without the two CRC bytes, then computes the config
            // CRC over that copy. For example, with an 8-byte block and crcPos 2, the copy holds
            // bytes 0 to 1 followed by bytes 4 to 7, which is 6 bytes.
            byte[] buffer = new byte[ConfigInfobuff.Length - 2];
            for (int i = 0; i < (crcPos); i++) //0 -> (n-1)
            {
                buffer[i] = ConfigInfobuff[i];
            }
            for (int i = (crcPos); i < ConfigInfobuff.Length - 2; i++) //0 -> (n-1)
            {
                buffer[i] = ConfigInfobuff[i + 2];
            }
            // Written low byte first into the ConfigCRC slot. Because that slot was excluded,
            // changing any other field after this point would make the stored CRC stale.
            ushort configCRC                      = crcObject.CRCrev16(buffer);
            ConfigInfobuff[crcPos]                = (byte)(configCRC & 0x00FF);
            ConfigInfobuff[crcPos + 1]            = (byte)(configCRC >> 8);  
            // Returns BlockListCRC, which is the value set by the BlockListCRC case when the
            // format has one. The second constructor does not use this return value.
            return BlockListCRC;
        }
        /// <summary>
        /// fills the discreteBroadcastList buffer
        /// </summary>
        /// <param name="bDef"></param>
        private ushort discreteBroadcastListBuffer(BlockwareDefinitions bDef)
        {
            // The array must be exactly maxsize bytes: MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE items
            // of BROADCAST_ITEM_BYTES each.
            int maxsize     = GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE * GlobalVariables.BROADCAST_ITEM_BYTES;
            List<byte> temp = bDef.Discretebroadcastlist;
                         
            // A short list is padded with zero bytes up to maxsize. A longer list is kept whole,
            // so the overflow test below compares the full length.
            if (temp.Count < maxsize)
            {
                do
                {
                    temp.Add(0);
                } while (temp.Count < maxsize);
            }
            DiscreteBroadcastList = temp.ToArray();
            // An over-limit list is still stored and checked with its CRC. Only the message and
            // the cleared flag mark the failure.
            if (DiscreteBroadcastList.Length > maxsize)
            {
                System.Windows.MessageBox.Show("Exceeds Max Discrete Broadcast Limit" + "\nMax Allowed : " + GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE + "\nAttempted amount : " + DiscreteBroadcastList.Length / 2, "Exceeded Max Discrete Broadcast limit", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            // The CRC covers the padded array, so trailing zeros are part of it.
            ushort discreteBroadcastListCRC = crcObject.CRCrev16(DiscreteBroadcastList);
            return discreteBroadcastListCRC;
        }
        /// <summary>
        /// fill the analogBroadcastList buffer
        /// </summary>
        /// <param name="bDef"></param>
        private ushort analogBroadcastListBuffer(BlockwareDefinitions bDef)
        {   
            // Same pad-then-check scheme as the discrete list, sized by
            // MAX_ANALOG_BROADCAST_ITEMS_PER_NODE items of BROADCAST_ITEM_BYTES each.
            int maxsize     = GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE * GlobalVariables.BROADCAST_ITEM_BYTES;
            List<byte> temp = bDef.Analogbroadcastlist;
            if (temp.Count < maxsize)
            {
                do
                {
                    temp.Add(0);
                } while (temp.Count < maxsize);
            }
            AnalogBroadcastList = temp.ToArray();
            if (AnalogBroadcastList.Length > maxsize)
            {
                System.Windows.MessageBox.Show("Exceeds Max Analog Broadcast Limit" + "\nMax Allowed : " + GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE + "\nAttempted amount : " + AnalogBroadcastList.Length / 2, "Exceeded Max Analog Broadcast limit", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            ushort analogBroadcastListCRC = crcObject.CRCrev16(AnalogBroadcastList);
            return analogBroadcastListCRC;
        }
        /// <summary>
        /// fills the analogremotestart buffer
        /// </summary>
        /// <param name="bDef"></param>
        private ushort analogRemoteStartBuffer(BlockwareDefinitions bDef)
        {
            // Room for 10 start values of two bytes each, which is 20 bytes in all.
            int maxSize                 = 10 * 2;
            List<int> templist          = bDef.AnalogRemoteStart;
            List<byte> temp             = new List<byte>();
            // Each int keeps only its low 16 bits, low byte first. For example, the list [3, 300]
            // gives 03 00 2C 01, because 300 is 0x012C, followed by 16 zero bytes of padding.
            foreach (int hold in templist)
            {
                temp.Add((byte)(hold & 0x00FF));
                temp.Add((byte)(hold >> 8));
            }
            if (temp.Count < maxSize)
            {
                do
                {
                    temp.Add(0);
                } while (temp.Count < maxSize);
            }
            RemoteAnalogStart = temp.ToArray();
            // More than 10 values leave the array longer than 20 bytes. Length/2 in the message is
            // then the number of values attempted.
            if (RemoteAnalogStart.Length > maxSize)
            {
                System.Windows.MessageBox.Show("Exceeds analogRemoteStart Limit" + "\nMax Allowed : " + (10) + "\nAttempted amount : " + RemoteAnalogStart.Length / 2, "Exceeded analogRemoteStart limit", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            ushort analogRemoteStartCRC = crcObject.CRCrev16(RemoteAnalogStart);
            return analogRemoteStartCRC;
        }
        /// <summary>
        /// fills the discreteremotestart buffer
        /// </summary>
        /// <param name="bDef"></param>
        private ushort discreteRemoteStartBuffer(BlockwareDefinitions bDef)
        {
            // Same two-byte packing and 20-byte limit as analogRemoteStartBuffer, taking its
            // values from bDef.DiscreteRemoteStart instead.
            int maxSize             = 10 * 2;
            List<int> templist      = bDef.DiscreteRemoteStart;
            List<byte> temp         = new List<byte>();
            foreach (int hold in templist)
            {
                temp.Add((byte)(hold & 0x00FF));
                temp.Add((byte)(hold >> 8));
            }
            if (temp.Count < maxSize)
            {
                do
                {
                    temp.Add(0);
                } while (temp.Count < maxSize);
            }
            RemoteDiscreteStart = temp.ToArray();
            if (RemoteDiscreteStart.Length > maxSize)
            {
                System.Windows.MessageBox.Show("Exceeds discreteRemoteStart Limit" + "\nMax Allowed : " + (10) + "\nAttempted amount : " + RemoteDiscreteStart.Length / 2, "Exceeded discreteRemoteStart limit", MessageBoxButton.OK);              
                this.ClearToSend = false;
            }
            ushort discreteRemoteStartCRC = crcObject.CRCrev16(RemoteDiscreteStart);
            return discreteRemoteStartCRC;
        }
        /// <summary>
        /// fills the blocksequence buffer
        /// </summary>
        /// <param name="bDef"></param>
        public ushort blockSequenceBuffer(BlockwareDefinitions bDef)
        {
            // The block sequence is the only array here that is never padded. Its length and CRC
            // follow the number of bytes in blockwareFunctionSequence.
            int maxsize                 = GlobalVariables.MAX_NUM_BLOCKS;
            List<byte> temp             = bDef.blockwareFunctionSequence;
            // Checked after storing, so an over-limit sequence is still kept and still gets a CRC.
            BlockSequence               = temp.ToArray();
            if (BlockSequence.Length > maxsize)
            {
                System.Windows.MessageBox.Show("Exceeds Max Block Limit" + "\nMax Allowed : " + maxsize + "\nAttempted amount : " + BlockSequence.Length, "Exceeded max block limit", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            ushort blockSequenceCRC     = crcObject.CRCrev16(BlockSequence);
            return blockSequenceCRC;
        }
        /// <summary>
        /// fills the modbusregisterbuffer
        /// </summary>
        /// <param name="bDef"></param>
        public ushort modbusRegisterBuffer(BlockwareDefinitions bDef)
        {
            // The text map goes in a named subfolder of the roaming application-data folder. The
            // folder is created first, so the write below does not fail on a first run.
            string localAppData =  System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string dir          = string.Format(@"{0}\{1}", localAppData, "Northwind Controls");
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            string file         = dir + @"\Registermap.txt";
            string stringout    = null;
            List<String> store  = new List<string>();
            int maxSize         = GlobalVariables.MAX_MODBUS_REGISTERS * 2;
            // One slot larger than the register count, so register i can use index i. Index 0
            // stays unused and is dropped when the bytes are copied out.
            ushort[] temp       = new ushort[GlobalVariables.MAX_MODBUS_REGISTERS + 1];
            Dictionary<int, string[]> TempMDMap = bas.thisNodeManager.MDBList.modbusRegisters;

            for (int i = 1; i <= GlobalVariables.MAX_MODBUS_REGISTERS; i++)
            {
                // Map keys use 4xxxx Modbus register numbering, so register 1 is looked up as
                // 40001. A register with no entry is encoded as 0.
                int loc = 40000 + i;
                if (TempMDMap.ContainsKey(loc))
                {
                    // Each map entry holds, by index, the node number, the local/remote flag, the
                    // block number and the item number. Entries owned by this node are encoded
                    // from their block and item, and all others are encoded from their position in
                    // the remote list.
                    if (Convert.ToInt16(TempMDMap[loc][0]) == thisNode.NodeNumber)
                    {
                        //local
                        ushort hold1               = (ushort)(Convert.ToInt16(TempMDMap[loc][1]) << 15);
                        // The encoding puts the flag in bit 15, the block number from bit 6
                        // upward, and item & 0x3F in the low six bits. For example, flag 0, block
                        // 5 and item 3 give 320 + 3 = 323 (0x0143). An item of 70 keeps only 70 &
                        // 63 = 6.
                        ushort hold2               = (ushort)(Convert.ToInt16(TempMDMap[loc][2]) << 6);
                        ushort number              = (ushort)(Convert.ToInt16(TempMDMap[loc][3]));
                        byte hold3                 = (byte)(number & 0x003F);
                        ushort makenumber          = (ushort)(hold2 + hold3);
                        makenumber                 = (ushort)(makenumber + hold1);
                        temp[i]                    = makenumber;
                        // One readable line per mapped register is collected, and all lines are
                        // written to the text file after the loop.
                        store.Add("Address : " + loc + " Node : " + TempMDMap[loc][0] + " Local/Remote : " + TempMDMap[loc][1] + " Block Number : " + TempMDMap[loc][2] + " Item Number : " + TempMDMap[loc][3]);
                    }
                    else
                    {
                        //remotenode number, 2 blockdreference, 3 itemreference
                        VisualBlock newblock      = bas.thisNodeManager.Nodes[Convert.ToInt16(TempMDMap[loc][0])].blockNum.findBlockNumber(Convert.ToInt16(TempMDMap[loc][2]));
                        // Looks up the referenced block on the remote node and compares its input
                        // count with the item number plus one.
                        if (newblock.Inputs.Count
                            < Convert.ToInt16(TempMDMap[loc][3]) + 1)
                        {
                            int array           = 8;
                            int offset          = 0;
                            // Marks the entry as remote before it is encoded. This writes into the
                            // string array held by the map entry.
                            TempMDMap[loc][1]   = "1";
                            string[] linesbool  = bDef.AnalogRemote.ToArray();
                            // Searches the analog remote list for a key such as N3.B12.It4,
                            // meaning node 3, block 12 and item 4. The last matching index wins,
                            // and no match leaves the offset at 0.
                            for (int j = 0; j < linesbool.Length; j++)
                            {
                                if (linesbool[j] == "N" + TempMDMap[loc][0] + ".B" + TempMDMap[loc][2] + ".It" + TempMDMap[loc][3] )//nodenumber, blockreferencenumber, itemreferencenumber
                                {
                                    offset      = j;
                                }
                            }
                            // Bit 15 is set from the forced flag, the offset starts at bit 4, and
                            // 8 fills the low four bits. For example, offset 2 gives 0x8000 + 32 +
                            // 8 = 0x8028.
                            ushort hold1        = (ushort)(Convert.ToInt16(TempMDMap[loc][1]) << 15);
                            ushort hold2        = (ushort)(offset << 4);
                            hold2               = (ushort)(hold2 + array);
                            hold2               = (ushort)(hold2 + hold1);
                            temp[i]             = hold2;
                            store.Add("Address : " + loc + " Node : " + TempMDMap[loc][0] + " Local/Remote : " + TempMDMap[loc][1] + " Offset : " + offset  + " Array : " + array);
                        }
                        else
                        {
                            // Encodes the entry from the same remote-list search and bit layout as
                            // the branch above.
                            int array           = 8;
                            int offset          = 0;
                            TempMDMap[loc][1]   = "1";
                            string[] linesbool  = bDef.AnalogRemote.ToArray();
                            for (int j = 0; j < linesbool.Length; j++)
                            {
                                if (linesbool[j] == "N" + TempMDMap[loc][0] + ".B" + TempMDMap[loc][2] + ".It" + TempMDMap[loc][3])//nodenumber, blockreferencenumber, itemreferencenumber
                                {
                                    offset      = j;
                                }
                            }
                            ushort hold1        = (ushort)(Convert.ToInt16(TempMDMap[loc][1]) << 15);
                            ushort hold2        = (ushort)(offset << 4);
                            hold2               = (ushort)(hold2 + array);
                            hold2               = (ushort)(hold2 + hold1);
                            temp[i]             = hold2;
                            store.Add("Address : " + loc + " Node : " + TempMDMap[loc][0] + " Local/Remote : " + TempMDMap[loc][1] + " Offset : " + offset + " Array : " + array);
                        }
                    }
                }
                else
                {
                    // Unmapped registers are written as zero, so every slot from 1 to
                    // MAX_MODBUS_REGISTERS is present in the output.
                    ushort number               = new ushort();
                    temp[i]                     = number;
                }
            }
            // Copies temp[1] to temp[MAX] low byte first, so the array is always exactly 2 *
            // MAX_MODBUS_REGISTERS bytes. For example, 0x8028 becomes 28 80.
            List<byte> temp2                    = new List<byte>();
            for (int i = 0; i < temp.Length - 1; i++)
            {
                temp2.Add((byte)(temp[i + 1] & 0x00FF));
                temp2.Add((byte)(temp[i + 1] >> 8));
            }
            ModRegisters                        = temp2.ToArray();
            if (ModRegisters.Length > maxSize)
            {
                System.Windows.MessageBox.Show("Exceeds Max Modbus Register Limit" + "\nMax Allowed : " + maxSize/2 + "\nAttempted amount : " + ModRegisters.Length/2, "Exceeded Max Modbus Register Limit", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            ushort ModbusRegistersCRC           = crcObject.CRCrev16(ModRegisters);
            // stringout starts as null, and appending to null in C# yields just the joined text.
            // The file receives the lines separated by newline characters, with no trailing
            // newline.
            stringout                           += string.Join("\n", store.ToArray());
            FileIO.WriteToTextFile(file, stringout);
            return ModbusRegistersCRC;
        }
        /// <summary>
        /// same as above
        /// </summary>
        /// <param name="bDef"></param>
        public ushort modbusCoilBuffer(BlockwareDefinitions bDef)
        {
            // Mirrors modbusRegisterBuffer for coils, writing its map to a separate text file in
            // the same folder.
            string localAppData = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string dir = string.Format(@"{0}\{1}", localAppData, "Northwind Controls");
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            string file         = dir + @"\Coilmap.txt";
            string stringout    = null;
            List<String> store  = new List<string>();
            // Two bytes per coil, matching the register layout even though each coil entry
            // describes one bit.
            int maxSize         = GlobalVariables.MAX_MODBUS_COILS * 2;
            Dictionary<int, string[]> TempMDMap = bas.thisNodeManager.MDBList.modbusCoils;
            ushort[] temp       = new ushort[GlobalVariables.MAX_MODBUS_COILS + 1];
            for (int i = 1; i <= GlobalVariables.MAX_MODBUS_COILS; i++)
            {
                // Coils are keyed by their plain number, with no 40000 base, so coil 1 is looked
                // up as key 1.
                int loc = i;
                if (TempMDMap.ContainsKey(loc))
                {
                    if (Convert.ToInt16(TempMDMap[loc][0]) == thisNode.NodeNumber)
                    {
                        //local
                        ushort hold1       = (ushort)(Convert.ToInt16(TempMDMap[loc][1]) << 15);
                        // Same layout as the local register encoding. For example, block 2 and
                        // item 10 give 128 + 10 = 138 (0x008A) when the flag is 0.
                        ushort hold2       = (ushort)(Convert.ToInt16(TempMDMap[loc][2]) << 6);
                        ushort number      = (ushort)(Convert.ToInt16(TempMDMap[loc][3]));
                        byte hold3         = (byte)(number & 0x003F);
                        ushort makenumber  = (ushort)(hold2 + hold3);
                        makenumber         = ((ushort)(makenumber + hold1));
                        temp[i]            = makenumber;
                        store.Add("Address : " + loc + " Node : " + TempMDMap[loc][0] + " Local/Remote : " + TempMDMap[loc][1] + " Block Number : " + TempMDMap[loc][2] + " Item Number : " + TempMDMap[loc][3]);
                    }
                    else
                    {
                        // Looks up the referenced block on its owning node, exactly as the
                        // register builder does.
                        VisualBlock newblock        = bas.thisNodeManager.Nodes[Convert.ToInt16(TempMDMap[loc][0])].blockNum.findBlockNumber(Convert.ToInt16(TempMDMap[loc][2]));
                        if (newblock.Inputs.Count
                            < Convert.ToInt16(TempMDMap[loc][3]) + 1)
                        {
                            // Remote coils put 7 in the low four bits, where registers use 8, and
                            // they search the discrete remote list instead of the analog one.
                            int array           = 7;
                            int offset          = 0;
                            TempMDMap[loc][1]   = "1";
                            // The last index whose key matches N{node}.B{block}.It{item} becomes
                            // the offset, and no match leaves it at 0.
                            string[] linesbool  = bDef.DiscreteRemote.ToArray();
                            for (int j = 0; j < linesbool.Length; j++)
                            {
                                if (linesbool[j] == "N" + TempMDMap[loc][0] + ".B" + TempMDMap[loc][2] + ".It" + TempMDMap[loc][3])//nodenumber, blockreferencenumber, itemreferencenumber
                                {
                                    offset      = j;
                                }
                            }
                            // The value is 0x8000 plus offset<<4 plus 7. For example, offset 3
                            // gives 0x8000 + 48 + 7 = 0x8037.
                            ushort hold1        = (ushort)(Convert.ToInt16(TempMDMap[loc][1]) << 15);
                            ushort hold2        = (ushort)(offset << 4);
                            hold2               = (ushort)(hold2 + array);
                            hold2               = (ushort)(hold2 + hold1);
                            temp[i]             = hold2;
                            store.Add("Address : " + loc + " Node : " + TempMDMap[loc][0] + " Local/Remote : " + TempMDMap[loc][1] + " Offset : " + offset + " Array : " + array);
                        }
                        else
                        {
                            // Encodes the entry from the same search and bit layout as the branch
                            // above.
                            int array = 7;
                            int offset = 0;
                            TempMDMap[loc][1] = "1";
                            string[] linesbool = bDef.DiscreteRemote.ToArray();
                            for (int j = 0; j < linesbool.Length; j++)
                            {
                                if (linesbool[j] == "N" + TempMDMap[loc][0] + ".B" + TempMDMap[loc][2] + ".It" + TempMDMap[loc][3])//nodenumber, blockreferencenumber, itemreferencenumber
                                {
                                    offset = j;
                                }
                            }
                            ushort hold1 = (ushort)(Convert.ToInt16(TempMDMap[loc][1]) << 15);
                            ushort hold2 = (ushort)(offset << 4);
                            hold2 = (ushort)(hold2 + array);
                            hold2 = (ushort)(hold2 + hold1);
                            temp[i] = hold2;
                            store.Add("Address : " + loc + " Node : " + TempMDMap[loc][0] + " Local/Remote : " + TempMDMap[loc][1] + " Offset : " + offset + " Array : " + array);
                        }
                    }
                }
                else
                {
                    ushort number           = new ushort();
                    temp[i]                 = number;
                }
            }
            // Drops the unused index 0 and writes each coil value low byte first, for a total of 2
            // * MAX_MODBUS_COILS bytes.
            List<byte> temp2                = new List<byte>();
            for (int i = 0; i < temp.Length - 1; i++)
            {
                temp2.Add((byte)(temp[i + 1] & 0x00FF));
                temp2.Add((byte)(temp[i + 1] >> 8));
            }
            ModCoils                        = temp2.ToArray();
            if (ModCoils.Length > maxSize)
            {
                System.Windows.MessageBox.Show("Exceeds Max Coil Limit" + "\nMax Allowed : " + maxSize / 2 + "\nAttempted amount : " + ModCoils.Length / 2, "Exceeded Max Coil Limit", MessageBoxButton.OK);
                this.ClearToSend            = false;
            }
            ushort ModbusCoilsCRC           = crcObject.CRCrev16(ModCoils);
            // Writes the coil map text the same way the register map is written.
            stringout                       += string.Join("\n", store.ToArray());
            FileIO.WriteToTextFile(file, stringout);
            return ModbusCoilsCRC;
        }
        /// <summary>
        /// fills the analogretentive buffer
        /// </summary>
        /// <param name="bDef"></param>
        public ushort analogRetentiveBuffer(BlockwareDefinitions bDef)
        {
            // The buffer holds MAX_ANALOG_RETENTIVE values of RETENTIVE_ANALOG_BYTES each.
            int maxSize                 = GlobalVariables.MAX_ANALOG_RETENTIVE;
            int buffersize              = maxSize * GlobalVariables.RETENTIVE_ANALOG_BYTES;
            List<String> templist       = bDef.AnalogRetentiveValue;
            List<byte> temp             = new List<byte>();

            foreach (string line in templist)
            {
                // Each string must parse as an int, or Convert.ToInt32 throws. The value is then
                // written as four bytes, low byte first. For example, "-2" becomes FE FF FF FF,
                // and 258 becomes 02 01 00 00.
                int number = Convert.ToInt32(line);
                temp.Add((byte)(number & 0x000000FF));
                temp.Add((byte)((number >> 8) & 0x000000FF));
                temp.Add((byte)((number >> 16) & 0x000000FF));
                temp.Add((byte)(number >> 24));
            }

            // Short lists are zero-padded up to the fixed size, so the CRC always covers the same
            // number of bytes.
            if (temp.Count < buffersize)
            {
                do
                {
                    temp.Add(0);
                } while (temp.Count < buffersize);
            }
            // An over-limit list still produces an array and a CRC. Count/4 in the message is the
            // number of four-byte values attempted.
            if (temp.Count > buffersize)
            {
                System.Windows.MessageBox.Show("Exceeds max analog parameter values" + "\nMax Allowed : " + maxSize + "\nAttempted amount : " + temp.Count/4, "Exceeded Max Analog Parameter Values", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            // Stored after padding and checking, then used for the returned CRC and by
            // getAnalogReten.
            AnaRetentive                = temp.ToArray();

            ushort analogretentiveCRC   = crcObject.CRCrev16(AnaRetentive);
            return analogretentiveCRC;
        }
        /// <summary>
        /// fills the analogretentivevolatile buffer
        /// </summary>
        /// <param name="bDef"></param>
        public ushort analogRetentiveVolatileBuffer(BlockwareDefinitions bDef)
        {
            //compute buffer size
            int maxSize                 = GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE;
            // Same layout as the analog retentive buffer, sized by MAX_ANALOG_RETENTIVE_VOLATILE
            // values of VOLATILE_ANALOG_BYTES each.
            int buffersize              = maxSize * GlobalVariables.VOLATILE_ANALOG_BYTES;
            List<String> templist       = bDef.AnalogRetentiveVolatileValue;
            List<byte> temp             = new List<byte>();

            foreach (string line in templist)
            {
                // Four bytes per value, low byte first. Any string that is not a whole number
                // makes Convert.ToInt32 throw.
                int number = Convert.ToInt32(line);
                temp.Add((byte)(number & 0x000000FF));
                temp.Add((byte)((number >> 8) & 0x000000FF));
                temp.Add((byte)((number >> 16) & 0x000000FF));
                temp.Add((byte)(number >> 24));
            }

            if (temp.Count < buffersize)
            {
                do
                {
                    temp.Add(0);
                } while (temp.Count < buffersize);
            }
            // The message uses the same wording as the non-volatile analog check, so the title
            // alone does not tell the two apart.
            if (temp.Count > buffersize)
            {
                System.Windows.MessageBox.Show("Exceeds max analog parameter values" + "\nMax Allowed : " + maxSize + "\nAttempted amount : " + temp.Count / 4, "Exceeded Max Analog Parameter Values", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            AnalogRetentiveVolatile     = temp.ToArray();

            ushort analogretentiveCRC   = crcObject.CRCrev16(AnalogRetentiveVolatile);
            return analogretentiveCRC;
        }
        /// <summary>
        /// fills the discretretentive buffer
        /// starting with the condensing that added items to make up the byte on the boolean list
        /// </summary>
        /// <param name="bDef"></param>
        public ushort discreteRetentiveBuffer(BlockwareDefinitions bDef)
        {
            //calculate max values
            int maxSize             = GlobalVariables.MAX_DISCRETE_RETENTIVE;
            // The product goes through double, so a fractional per-item byte size still works.
            // Convert.ToInt16 then rounds to the nearest integer, with halves going to the even
            // neighbour, so 12.5 becomes 12.
            int buffersize          = Convert.ToInt16(Convert.ToDouble(maxSize) * GlobalVariables.RETENTIVE_DISCRETE_BYTES);
            List<String> templist   = bDef.DiscreteRetentiveValue;
            // Pads the list with "0" entries to a multiple of 8, so the values fill whole bytes.
            // For example, 10 entries grow to 16.
            if (templist.Count % 8 != 0)
            {
                do
                {
                    templist.Add("0");
                } while (templist.Count % 8 != 0);
            }
            List<bool> temp2        = new List<bool>();
            bool ble;
            bool blo;

            // Only the exact string "1" counts as set. Every other string, including "true" or "
            // 1", is stored as a cleared bit.
            foreach (string line in templist)
            {
                if (line == "1")
                {
                    ble = true;
                    temp2.Add(ble);
                }
                else
                {
                    blo = false;
                    temp2.Add(blo);
                }
            }

            bool[] temp             = temp2.ToArray();

            // The number of bytes the packed bits need, which is 2 for 16 values.
            int arraysize           = temp.Length / 8;
            if (temp.Length % 8 != 0)
            {
                arraysize++;
            }
            byte[] temp000          = new byte[buffersize];
            int temp00              = 0;
            int y                   = 0;
            // If the bits need more bytes than the buffer has, packing is skipped entirely and the
            // buffer stays all zero.
            if (arraysize <= buffersize)
            {
                for (int i = 0; i < temp.Length; i++)
                {
                    if (temp[i])
                    {
                        // Value i goes into byte i/8 at bit i%8, least significant bit first. For
                        // example, the values 1, 0, 1, 1 followed by four zeros pack into 0x0D.
                        temp000[y] |= (byte)(1 << temp00);
                    }
                    temp00 += 1;

                    if (temp00 == 8)
                    {
                        temp00  = 0;
                        y       += 1;
                    }
                }
            }
            //fill the rest
            if (y < buffersize)
            {
                // After packing, y points at the first unused byte. The loop zero-fills from there
                // to the end, and covers the whole buffer when packing was skipped.
                do
                {
                    temp000[y] = 0;
                    y++;
                } while (y < buffersize);
            }
            // Stored whether or not the limit was exceeded. Over the limit it is all zero, so its
            // CRC describes an empty bit set.
            DiscRetentive           = temp000;
            
            // arraysize * 8 is the padded bit count, so the attempted amount shown is rounded up
            // to a multiple of 8.
            if (arraysize > buffersize)
            {
                System.Windows.MessageBox.Show("Exceeds Max Discrete Parameter limit" + "\nMax Allowed : " + maxSize + "\nAttempted amount : " + arraysize * 8, "Exceeded max discrete parameter limit", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            
            ushort discretretentiveCRC = crcObject.CRCrev16(DiscRetentive);
            return discretretentiveCRC;
        }
        /// <summary>
        /// fills the discreteretentivevolatile buffer
        /// </summary>
        /// <param name="bDef"></param>
        public ushort discreteRetentiveVolatileBuffer(BlockwareDefinitions bDef)
        {
            //calculate max values
            int maxSize             = GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE;
            // Same rounding through double and Convert.ToInt16 as the non-volatile discrete
            // buffer, using MAX_DISCRETE_RETENTIVE_VOLATILE and VOLATILE_DISCRETE_BYTES.
            int buffersize          = Convert.ToInt16(Convert.ToDouble(maxSize) * GlobalVariables.VOLATILE_DISCRETE_BYTES);
            List<String> templist   = bDef.DiscreteRetentiveVolatileValue;
            // Padded to whole bytes with "0" entries before packing, exactly like the non-volatile
            // list.
            if (templist.Count % 8 != 0)
            {
                do
                {
                    templist.Add("0");
                } while (templist.Count % 8 != 0);
            }
            List<bool> temp2        = new List<bool>();
            bool ble;
            bool blo;

            foreach (string line in templist)
            {
                if (line == "1")
                {
                    ble = true;
                    temp2.Add(ble);
                }
                else
                {
                    blo = false;
                    temp2.Add(blo);
                }
            }

            bool[] temp             = temp2.ToArray();

            int arraysize           = temp.Length / 8;
            if (temp.Length % 8 != 0)
            {
                arraysize++;
            }
            byte[] temp000          = new byte[buffersize];
            int temp00              = 0;
            int y                   = 0;
            // Packs value i into byte i/8, bit i%8, and skips packing when more bytes are needed
            // than the buffer has.
            if (arraysize <= buffersize)
            {
                for (int i = 0; i < temp.Length; i++)
                {
                    if (temp[i])
                    {
                        temp000[y] |= (byte)(1 << temp00);
                    }
                    temp00 += 1;

                    if (temp00 == 8)
                    {
                        temp00 = 0;
                        y += 1;
                    }
                }
            }
            //fill the rest
            if (y < buffersize)
            {
                do
                {
                    temp000[y] = 0;
                    y++;
                } while (y < buffersize);
            }
            // Stored before the limit check, so an over-limit build keeps an all-zero array along
            // with its CRC.
            DiscreteRetentiveVolatile   = temp000;
            if (arraysize > buffersize)
            {
                System.Windows.MessageBox.Show("Exceeds Max Discrete Volatile Parameter limit" + "\nMax Allowed : " + maxSize + "\nAttempted amount : " + arraysize * 8, "Exceeded max discrete volatile parameter limit", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            ushort discretretentiveCRC  = crcObject.CRCrev16(DiscreteRetentiveVolatile);
            return discretretentiveCRC;
        }
        /// <summary>
        /// fills inputconnection buffer
        /// </summary>
        /// <param name="bDef"></param>
        public ushort inputConnectionsBuffer(BlockwareDefinitions bDef)
        {
            // The buffer holds MAX_BLOCK_INPUTS connections of INPUT_BYTES each. The message
            // divides by 2, counting two bytes per connection.
            int maxSize     = GlobalVariables.MAX_BLOCK_INPUTS;
            int buffersize  = maxSize * GlobalVariables.INPUT_BYTES;
            List<byte> temp = bDef.InputConnections;

            // Zero-pads short lists up to the fixed size, so the CRC always spans buffersize
            // bytes.
            if (temp.Count < buffersize)
            {
                do
                {
                    temp.Add(0);
                } while (temp.Count < buffersize);
            }
            InputConnections = temp.ToArray();
            // Because padding only grows the list, this test can only fire when bDef supplied more
            // bytes than the limit allows.
            if (InputConnections.Length > buffersize)
            {
                System.Windows.MessageBox.Show("Exceeds Max Connections between blocks" + "\nMax Allowed : " + maxSize + "\nAttempted amount : " + InputConnections.Length / 2, "Exceeded max connections between blocks", MessageBoxButton.OK);
                this.ClearToSend = false;
            }
            ushort inputConnectionsCRC = crcObject.CRCrev16(InputConnections);
            return inputConnectionsCRC; 
        }        
        /// <summary>
        /// fills the configinfo buffer
        /// </summary>
        /// <param name="format"></param>
        public ushort configInfoBuffer(string[] format)
        {
            // Version numbers here come from GlobalVariables, whereas configInfoBuffermod reads
            // CompareVariables.
            ushort Major            = (ushort)GlobalVariables.FIRMWARE_MAJOR_VERSION;
            ushort Minor            = (ushort)GlobalVariables.FIRMWARE_MINOR_VERSION;
            ushort bwMajor          = (ushort)GlobalVariables.BLOCKWARE_MAJOR_VERSION;
            ushort bwMinor          = (ushort)GlobalVariables.BLOCKWARE_MINOR_VERSION;
            ushort hardwareVersio   = (ushort)GlobalVariables.COMPATIBLE_HARDWARE_VERSIONS[0];
            ushort memMapVer        = (ushort)GlobalVariables.MEMORY_MAP_VERSION;
            ushort netNum           = (ushort)GlobalVariables.PRODUCT_CODE;
            // Counts the dictionary entries, not the highest node number. Nodes 1, 2 and 5 give 3.
            ushort nodes            = (ushort)AllNodes.Count;
            // Written into the ConfigGlobalID slot, if the format has one.
            ushort globalnumber     = GlobalVariables.newglobalID;
            ushort thisnode         = (ushort)thisNode.NodeNumber;            
            int crcPos              = 0;

            // Each recognised entry writes its two bytes at i*2. Unmatched entries keep the zeros
            // they got when the constructor created the array.
            for (int i = 0; i < format.Length; i++)
            {
                if (i < format.Length)
                {
                    switch (format[i])
                    {
                        case "ConfigCRC":
                            crcPos = i * 2;
                            ConfigInfobuff[i * 2]               = 0;
                            ConfigInfobuff[i * 2 + 1]           = 0;
                            break;
                        case "ConfigFirmwareMajorVersion":
                            ConfigInfobuff[i * 2]               = (byte)(Major & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(Major >> 8);
                            break;
                        case "ConfigFirmwareMinorVersion":
                            ConfigInfobuff[i * 2]               = (byte)(Minor & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(Minor >> 8);
                            break;
                        case "ConfigBlockwareMajorVersion":
                            ConfigInfobuff[i * 2]               = (byte)(bwMajor & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(bwMajor >> 8);
                            break;
                        case "ConfigBlockwareMinorVersion":
                            ConfigInfobuff[i * 2]               = (byte)(bwMinor & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(bwMinor >> 8);
                            break; 
                        case "ConfigHardwareVersion":
                            ConfigInfobuff[i * 2]               = (byte)(hardwareVersio & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(hardwareVersio >> 8);
                            break;
                        case "ConfigMemoryMapVersion":
                            ConfigInfobuff[i * 2]               = (byte)(memMapVer & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(memMapVer >> 8);
                            break;
                        case "ConfigProductCode":
                            ConfigInfobuff[i * 2]               = (byte)(netNum & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(netNum >> 8);
                            break;
                        // These three slots are written only on this path, and configInfoBuffermod
                        // leaves them as they are.
                        case "ConfigNumberOfNodes":
                            ConfigInfobuff[i * 2]               = (byte)(nodes & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(nodes >> 8);
                            break;
                        case "ConfigNodeNumber":
                            ConfigInfobuff[i * 2]               = (byte)(thisnode & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(thisnode >> 8);
                            break;
                        case "ConfigGlobalID":
                            ConfigInfobuff[i * 2]               = (byte)(globalnumber & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(globalnumber >> 8);
                            break;
                        // Unlike configInfoBuffermod, this path recomputes no CRC. It copies the
                        // fields the constructor already set, so calling it earlier would write
                        // stale or zero values.
                        case "NameCRC":
                            ConfigInfobuff[i * 2]               = (byte)(NameCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(NameCRC >> 8);
                            break;
                        case "BlockListCRC":
                            ConfigInfobuff[i * 2]               = (byte)(BlockListCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(BlockListCRC >> 8);
                            break;
                        case "ModbusRegistersCRC":                            
                            ConfigInfobuff[i * 2]               = (byte)(ModbusRegistersCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(ModbusRegistersCRC >> 8);
                            break;
                        case "ModbusCoilsCRC":                            
                            ConfigInfobuff[i * 2]               = (byte)(ModbusCoilsCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(ModbusCoilsCRC >> 8);
                            break;
                        case "AnalogRetentiveCRC":                            
                            ConfigInfobuff[i * 2]               = (byte)(AnalogRetentiveCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(AnalogRetentiveCRC >> 8);
                            break;
                        case "AnalogRetentiveVolatileCRC":                            
                            ConfigInfobuff[i * 2]               = (byte)(AnalogRetentiveVolatileCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(AnalogRetentiveVolatileCRC >> 8);
                            break;
                        case "DiscreteRetentiveCRC":                            
                            ConfigInfobuff[i * 2]               = (byte)(DiscreteRetentiveCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(DiscreteRetentiveCRC >> 8);
                            break;
                        case "DiscreteRetentiveVolatileCRC":                            
                            ConfigInfobuff[i * 2]               = (byte)(DiscreteRetentiveVolatileCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(DiscreteRetentiveVolatileCRC >> 8);
                            break;
                        case "InputsCRC":
                            ConfigInfobuff[i * 2]               = (byte)(InputsCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(InputsCRC >> 8);
                            break;
                        case "SystemParametersCRC":
                            ConfigInfobuff[i * 2]               = (byte)(SystemParametersCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(SystemParametersCRC >> 8);
                            break;
                        case "AnalogBroadcastListCRC":
                            ConfigInfobuff[i * 2]               = (byte)(AnalogBroadcastListCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(AnalogBroadcastListCRC >> 8);
                            break;
                        case "DiscreteBroadcastListCRC":
                            ConfigInfobuff[i * 2]               = (byte)(DiscreteBroadcastListCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(DiscreteBroadcastListCRC >> 8);
                            break;
                        case "RemoteAnalogStartsCRC":
                            ConfigInfobuff[i * 2]               = (byte)(RemoteAnalogStartsCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(RemoteAnalogStartsCRC >> 8);
                            break;
                        case "RemoteDiscreteStartsCRC":
                            ConfigInfobuff[i * 2]               = (byte)(RemoteDiscreteStartsCRC & 0x00FF);
                            ConfigInfobuff[i * 2 + 1]           = (byte)(RemoteDiscreteStartsCRC >> 8);
                            break;
                    }
                }
            }
            // Seals the block the same way configInfoBuffermod does: the CRC is computed over
            // every byte except the two ConfigCRC bytes and then written into that slot.
            byte[] buffer = new byte[ConfigInfobuff.Length - 2];
            for (int i = 0; i < (crcPos); i++) //0 -> (n-1)
            {
                buffer[i] = ConfigInfobuff[i];
            }
            for (int i = (crcPos); i < ConfigInfobuff.Length - 2; i++) //0 -> (n-1)
            {
                buffer[i] = ConfigInfobuff[i + 2];
            }
            ushort configCRC                        = crcObject.CRCrev16(buffer);
            ConfigInfobuff[crcPos]                  = (byte)(configCRC & 0x00FF);
            ConfigInfobuff[crcPos + 1]              = (byte)(configCRC >> 8);
            // Returns BlockListCRC rather than the config CRC. The constructor ignores the return
            // value.
            return BlockListCRC;  
        }
       
        /////////////////////////////////////////////////////////////////////////////////////////////////
        public byte[] getConfigInfoBuffer()
        {
            // Returns the field's own array, not a copy, so changes made by a caller show up in
            // this object and invalidate the stored CRCs.
            return ConfigInfobuff;
        }
        public byte[] getBlockwareNameBuffer()
        {
            // In the node-based constructor this is the fixed-size, zero-padded name whose CRC is
            // NameCRC.
            return BlockNamebuff;
        }
        public byte[] getBlockFuncSequence()
        {
            // Unpadded, so its length follows the number of entries in the block function
            // sequence.
            return BlockSequence;
        }        
        public byte[] getModbusRegisters()
        {
            // The array holds exactly two bytes per register, for registers 1 to
            // MAX_MODBUS_REGISTERS in order.
            return ModRegisters;
        }
        public byte[] getModbusCoils()
        {
            return ModCoils;
        }
        public byte[] getAnalogReten()
        {
            return AnaRetentive;
        }
        public byte[] getDiscreteReten()
        {
            // Bit-packed, with value i at byte i/8 and bit i%8.
            return DiscRetentive;
        }
        public byte[] getInputConnections()
        {
            return InputConnections;
        }
        public bool getClearToSend()
        {
            // False if any check failed during construction. Callers should test this before using
            // the arrays.
            return ClearToSend;
        }
        public byte[] getAnalogRetVol()
        {
            return AnalogRetentiveVolatile;
        }
        public byte[] getDiscreteRetVol()
        {
            return DiscreteRetentiveVolatile;
        }
        public byte[] getRemoteAnaStart()
        {
            return RemoteAnalogStart;
        }
        public byte[] getRemoteDisStart()
        {
            return RemoteDiscreteStart;
        }
        public byte[] getanaBrdLst()
        {
            return AnalogBroadcastList;
        }
        public byte[] getdisBrdLst()
        {
            return DiscreteBroadcastList;
        }
        public byte[] getSysParam()
        {
            // Sixteen bytes on the node-based path, as eight two-byte slots. The other
            // constructors return the caller's array.
            return SystemParameters;
        }
        
    }
}
