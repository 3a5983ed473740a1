/*
 * Wraps a ModbusAscii link to one MIRINIA unit. The constructor reads the unit's identity
 * registers once; after that the object serves raw register and coil access, numbered message
 * transfers, and bulk reads and writes of named items. If any constructor read fails, the
 * transport is closed and dropped and the exception is rethrown. Every Send method forwards only
 * when the stored protocol version is 1 and otherwise returns null, while its Receive partner with
 * the same message ID always forwards. GetItems and PutItems split items into unswitched,
 * switched-variable and switched-fixed groups, and handle unswitched items before the switched
 * groups for each status item name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace BelviLia
{
    public class MIRINIAConnection : MIRINIAItemSource 
    {
        //MIRINIA definition registers
        private const int _nMIRINIAFirmwareMajorVer = 49501;//Major
        private const int _nMIRINIAFirmwareMinorVer = 49502;//Minor

        private const int _nMIRINIABlockwareMajorVer = 49503;//Major
        private const int _nMIRINIABlockwareMinorVer = 49504;//Minor

        private const int _nMIRINIAProductID        = 49505;//Product ID/Model 0=Micro407, 1=BDC408
        private const int _nFSCPCProtocolVer    = 49507;//Protocol Version... currently 1

        private const int _nMIRINIAMemoryMapVer     = 49508;

        private const int _nMIRINIANodeNetVer        = 49509;//Node Number / Network Control Setup Identifier

        private const int _nMIRINIANodeNumber       = 49078;//Node Number

        private const int _nFSCSDCardPresent    = 49711;//SD Card Present/Initialized, Must have BDC408.

        private const int _nMIRINIABlockListCRC     = 49610;//Block List CRC

        //Modbus addresses...
        private const byte _yMIRINIAPublicAdd    = 1;    //Modbus Public Address, all connections at 1.
        private const byte _yMIRINIAPrivateAdd   = 1;    //Modbus Private Address, connection at node#.

        private const int _nFixed     = 1;
        /// <summary>
        /// GroupSwitchedItems compares SwitchSetting with this value; any other setting, not just
        /// _nFixed, puts a switched item in the fixed group.
        /// </summary>
        private const int _nVariable  = 0;

        /// <summary>
        /// Close sets this to null, so tempClose, open, restartConn and every register or message
        /// call throw NullReferenceException once Close has run.
        /// </summary>
        public ModbusAscii MBConnection;

        /// <summary>
        /// Read once in the constructor. Every Send method and OpenConfigMode/CloseConfigMode act
        /// only when this equals 1.
        /// </summary>
        public int PCProtocolVer;

        public int productID;

        public int MemMap;

        public int FirmVer;
        public int FirmVerMin;

        private MIRINIAItemDef itemDef;
        public MIRINIAItemDef ItemDef
        {
            get { return itemDef; }
        }

        /// <summary>
        /// The constructor replaces -1 and 0xFFFF below with the values it reads; if a read fails,
        /// construction throws instead, so callers never get an object holding these defaults.
        /// </summary>
        private int nodeNum = -1;
        public int NodeNumber
        { get { return nodeNum; } }

        private UInt16 blockListCRC = 0xFFFF;
        public UInt16 BlockListCRC
        { get { return blockListCRC; } }

        /// <summary>
        /// Always reports false, and assignments are discarded.
        /// </summary>
        public bool Dirty
        {
            get { return false; }
            set { }
        }

        public bool Local
        {
            get { return false; }
        }

        /// <summary>
        /// Stays true until every constructor read succeeds. Close and tempClose set it back to
        /// true; open and restartConn set it to false.
        /// </summary>
        public bool isClosed = true;

        /// <summary>
        /// The order matters: the device address is set before any read, and itemDef must be chosen
        /// before items can be created or checked by version.
        /// </summary>
        public MIRINIAConnection(ModbusAscii mbconn)
        {
            try
            {
                //Connect to the Modbus unit and get the communications revision for use in protocol.
                MBConnection = mbconn;
                // Every identity register is read at unit address 1, whatever node number the unit
                // reports.
                MBConnection.DeviceAddress = 1;

                // The node number comes from the high byte of its register (see ReadNodeNum).
                nodeNum = ReadNodeNum();
                blockListCRC = ReadBlockListCRC();

                // The item definition set is chosen by the value ReadMIRINIAVersion returns, which
                // is the blockware-major register.
                itemDef = MIRINIAItemDef.GetItemDef(ReadMIRINIAVersion());

                PCProtocolVer = ReadPCProtocolVersion();
                productID = ReadProductID();
                MemMap = ReadMemMap();

                FirmVer = ReadFirmVer();
                FirmVerMin = ReadFirmVerMin();
                // Reached only if all eight identity reads above succeed.
                isClosed = false;

            }
            catch (Exception ex)
            {
                // On failure the transport is closed and set to null before rethrowing, so a
                // half-built connection never keeps the port.
                MBConnection.Close();
                MBConnection = null;
                isClosed = true;
                throw ex;
            }
        }
        /// <summary>
        /// True only when the version is above 1 and at least leastVersion. For example, version 3
        /// with leastVersion 2 gives true, while version 1 always gives false. Each call makes four
        /// register reads, because ReadMIRINIAVersion is called twice and reads twice each time.
        /// </summary>
        public bool checkCompatibility(int leastVersion)
        {
            if (leastVersion <= ReadMIRINIAVersion() && ReadMIRINIAVersion() > 1)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Sets isClosed to false only after restartConnection returns; if it throws, isClosed
        /// keeps its value.
        /// </summary>
        public void restartConn()
        {
            MBConnection.restartConnection();
            isClosed = false;
        }
        public IEnumerable<string> GetItemNames()
        {
            return ItemDef.GetItemNames();
        }

        public void setupProgViewer()
        {
            MBConnection.setupProgWindow();
        }
        public void startProgViewer()
        {
            MBConnection.showProgWindow();
        }

        /// <summary>
        /// Adds 40000 to place the address in the 4xxxx holding-register numbering that the private
        /// readers pass directly. For example, ReadReg(9501) reads register 49501, the
        /// firmware-major register.
        /// </summary>
        public int ReadReg(int address)
        {
            int ret = MBConnection.ReadRegister(address + 40000);
            return ret;
        }

        public void WriteReg(int address, UInt16 value)
        {
            MBConnection.SetRegister(address + 40000, value);
        }

        /// <summary>
        /// Uses the same +40000 mapping as WriteReg, but goes through SetParamRegister.
        /// </summary>
        public void WriteParamReg(int address, UInt16 value)
        {
            MBConnection.SetParamRegister(address + 40000, value);
        }

        public UInt16[] ReadRegs(int address, int count)
        {
            ushort[] ret = MBConnection.ReadRegisters(address + 40000, count);
            return ret;
        }

        /// <summary>
        /// Unlike the register methods, the coil methods pass the address on unchanged, with no
        /// offset.
        /// </summary>
        public UInt16 ReadCoil(int address)
        {
            UInt16 ret = MBConnection.ReadCoil(address);
            return ret;
        }

        /// <summary>
        /// The single value is wrapped in a one-element array because SetCoil takes an array.
        /// </summary>
        public void WriteCoil(int address, UInt16 value)
        {
            UInt16[] values = { value };
            MBConnection.SetCoil(address, values);
        }

        public void WriteParamCoil(int address, UInt16 value)
        {
            UInt16[] values = { value };
            MBConnection.SetParamCoil(address, values);
        }

        /// <summary>
        /// Reads a fixed range that starts at coil 1 and spans GlobalVariables.MAX_MODBUS_COILS
        /// coils.
        /// </summary>
        public UInt16[] ReadCoils()
        {
            UInt16[] ret = MBConnection.ReadAllCoils(1, GlobalVariables.MAX_MODBUS_COILS);
            return ret;
        }

        /// <summary>
        /// Reads the blockware-major register twice and returns only the second result; the other
        /// identity readers below follow the same pattern.
        /// </summary>
        public int ReadMIRINIAVersion()
        {
            this.MBConnection.ReadRegister(_nMIRINIABlockwareMajorVer);
            return this.MBConnection.ReadRegister(_nMIRINIABlockwareMajorVer);
        }
        private int ReadPCProtocolVersion()
        {
            this.MBConnection.ReadRegister(_nFSCPCProtocolVer);
            return this.MBConnection.ReadRegister(_nFSCPCProtocolVer);
        }
        private int ReadProductID()
        {
            this.MBConnection.ReadRegister(_nMIRINIAProductID);
            return this.MBConnection.ReadRegister(_nMIRINIAProductID);
        }

        private int ReadMemMap()
        {
            this.MBConnection.ReadRegister(_nMIRINIAMemoryMapVer);
            return this.MBConnection.ReadRegister(_nMIRINIAMemoryMapVer);
        }

        private int ReadFirmVer()
        {
            this.MBConnection.ReadRegister(_nMIRINIAFirmwareMajorVer);
            return this.MBConnection.ReadRegister(_nMIRINIAFirmwareMajorVer);
        }

        private int ReadFirmVerMin()
        {
            this.MBConnection.ReadRegister(_nMIRINIAFirmwareMinorVer);
            return this.MBConnection.ReadRegister(_nMIRINIAFirmwareMinorVer);
        }

        public ushort CheckforSDCard()
        {
            this.MBConnection.ReadRegister(_nFSCSDCardPresent);
            return this.MBConnection.ReadRegister(_nFSCSDCardPresent);
        }

        /// <summary>
        /// For example, a raw value of 0x0305 (773) gives a high byte of 3, so the node number is
        /// 3. Convert.ToUInt16 throws OverflowException if ReadRegister returns a value outside 0
        /// to 65535.
        /// </summary>
        private int ReadNodeNum()
        {
            int nodeRegister = this.MBConnection.ReadRegister(_nMIRINIANodeNumber);
            ushort nodeWord = Convert.ToUInt16(nodeRegister);
            byte nodeByte = (byte)(nodeWord>>8);
            int nodeNumber = Convert.ToInt16(nodeByte);
            return nodeNumber;
        }

        /// <summary>
        /// Returns the whole 16-bit register; Convert.ToUInt16 throws OverflowException for values
        /// outside 0 to 65535.
        /// </summary>
        private UInt16 ReadBlockListCRC()
        {
            int CRCBothRead = this.MBConnection.ReadRegister(_nMIRINIABlockListCRC);
            ushort CRCBothReadConv = Convert.ToUInt16(CRCBothRead);
            return CRCBothReadConv;
        }

        /// <summary>
        /// Returns null without contacting the unit when PCProtocolVer is not 1, so callers must
        /// treat null as "not attempted", not as failure.
        /// </summary>
        public bool? OpenConfigMode()
        {
            bool? retVal = null;

            if (PCProtocolVer == 1)
            {
                retVal = this.MBConnection.enterConfigMode();
            }

            return retVal;
        }

        /// <summary>
        /// Message ID 6 links this method to ReceiveName. Each Send/Receive pair below uses one
        /// shared ID from 0 to 13, and the two must agree.
        /// </summary>
        public bool?[] SendName(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 6;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        /// <summary>
        /// Does not check PCProtocolVer, unlike SendName; it always calls receiveData with ID 6 and
        /// thisDef.
        /// </summary>
        public bool?[] ReceiveName(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal = null;

            int msgID = 6;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);

            return retVal;
        }

        /// <summary>
        /// Like the other gated senders, returns null and sends nothing unless PCProtocolVer is 1.
        /// </summary>
        public bool? SendConfigData(byte[] buff)
        {
            bool? retVal = null;
            if (PCProtocolVer == 1)
            {
                retVal = this.MBConnection.sendConfigData(buff);
            }
            return retVal;
        }
        /// <summary>
        /// Not gated on PCProtocolVer; the result and buff come straight from receiveConfigData.
        /// </summary>
        public bool? ReceiveConfigData(out byte[] buff)
        {
            bool? retVal;
            retVal = this.MBConnection.receiveConfigData(out buff);
            return retVal;

        }

        /// <summary>
        /// Message ID 0; the matching reader is ReceiveBlockFunctionSequence.
        /// </summary>
        public bool?[] SendBlockFunctionSequence(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 0;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        /// <summary>
        /// Uses ID 0, the same as SendBlockFunctionSequence, and has no protocol-version check.
        /// </summary>
        public bool?[] ReceiveBlockFunctionSequence(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal = null;

            int msgID = 0;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendModbusRegisters(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 1;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveModbusRegisters(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 1;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendModbusCoils(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 2;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveModbusCoils(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 2;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendAnalogRetentive(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 3;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveAnalogRetentive(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 3;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendDiscreteRetentive(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 4;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveDiscreteRetentive(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 4;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendInputConnections(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 5;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveInputConnections(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 5;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendAnalogRetVol(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 7;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveAnalogRetVol(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 7;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendDiscreteRetVol(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 8;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveDiscreteRetVol(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 8;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendAnaBroadcast(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 9;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveAnaBroadcast(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 9;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendDisBroadcast(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 10;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveDisBroadcast(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 10;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendRemAnaStart(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 11;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveRemAnaStart(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 11;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        public bool?[] SendRemDisStart(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 12;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;
        }

        public bool?[] ReceiveRemDisStart(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 12;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);
            return retVal;
        }

        //SYSPARAM
        public bool?[] SendSysParam(byte[] buff)
        {
            bool?[] retVal = null;

            if (PCProtocolVer == 1)
            {
                int msgID = 13;
                retVal = this.MBConnection.sendData(buff, msgID);
            }

            return retVal;

        }
        /// <summary>
        /// Uses ID 13 to pair with SendSysParam and, like the other receivers, skips the
        /// PCProtocolVer check.
        /// </summary>
        public bool?[] RecieveSysParam(out byte[] buff, MIRINIAItemDef thisDef)
        {
            bool?[] retVal;

            int msgID = 13;
            retVal = this.MBConnection.receiveData(out buff, msgID, thisDef);

            return retVal;
            
        }

        /// <summary>
        /// Returns null without contacting the unit unless PCProtocolVer is 1, the same rule as
        /// OpenConfigMode.
        /// </summary>
        public bool? CloseConfigMode()
        {
            bool? retVal = null;

            if (PCProtocolVer == 1)
            {
                retVal = this.MBConnection.CloseConfigMode();
            }

            return retVal;
        }

        /// <summary>
        /// The null check lets a second Close skip the transport and still leave isClosed true.
        /// </summary>
        public void Close()
        {
            if (this.MBConnection != null)
            {
                this.MBConnection.Close();
                this.MBConnection = null;
            }
            this.isClosed = true;
        }

        /// <summary>
        /// Keeps MBConnection, unlike Close, so open can resume the same link later.
        /// </summary>
        public void tempClose()
        {
            MBConnection.tempClose();
            this.isClosed = true;

        }

        public void open()
        {
            MBConnection.open();
            this.isClosed = false;

        }

      

      

        /// <summary>
        /// GetItems is an iterator, so building the List forces the whole read. The single
        /// requested item comes back at index 0.
        /// </summary>
        public MIRINIAItem GetItem(string ItemName)
        {
            return (new List<MIRINIAItem>(GetItems(new List<string>() { ItemName }, MIRINIAOp.NullProgressCallback)))[0];
        }


        /// <summary>
        /// Lazy: each name gets a fresh item from itemDef only when enumerated, and duplicate names
        /// give separate items.
        /// </summary>
        private IEnumerable<MIRINIAItem> AllocateNewItems(IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                yield return itemDef.GetNewItem(name);
            }
        }


        /// <summary>
        /// An item with Switched not true goes to unswitched. A switched item goes to
        /// switchedVariable when SwitchSetting equals _nVariable, and to switchedFixed otherwise.
        /// Each output list keeps the input order.
        /// </summary>
        private void GroupSwitchedItems(IEnumerable<MIRINIAItem> items, out List<MIRINIAItem> unswitched, out List<MIRINIAItem> switchedVariable, out List<MIRINIAItem> switchedFixed)
        {
            
            unswitched = new List<MIRINIAItem>();
            switchedVariable = new List<MIRINIAItem>();
            switchedFixed = new List<MIRINIAItem>();

            foreach(MIRINIAItem i in items)
            {
                if(i.Switched == true)
                {
                    if(i.SwitchSetting == _nVariable) {
                        switchedVariable.Add(i);
                    }
                    else
                    {
                        switchedFixed.Add(i);
                    }
                }
                else
                {
                    unswitched.Add(i);
                }
            }
        }

        private int CountModBusAddresses(IEnumerable<MIRINIAItem> items)
        {
            int total = 0;
            foreach (MIRINIAItem item in items)
            {
            }
            return total;
        }

        /// <summary>
        /// An iterator: nothing is read until the caller enumerates it. Output order is all
        /// unswitched items, then switched-variable, then switched-fixed, so it can differ from the
        /// order of ItemNames. The callback's completed count starts at 0 because of the
        /// post-increment.
        /// </summary>
        public IEnumerable<MIRINIAItem> GetItems(IEnumerable<string> ItemNames, ProgressReportCallback callback)
        {
            // The names are materialized once here, so the grouping and polling below all work on
            // the same item instances.
            List<MIRINIAItem> items = new List<MIRINIAItem>(AllocateNewItems(ItemNames));
            int total = CountModBusAddresses(items);
            int completed = 0;
            List<MIRINIAItem> unswitched, switchedVariable, switchedFixed;
            GroupSwitchedItems(items, out unswitched, out switchedVariable, out switchedFixed);

            List<int> allAddrs;
            Dictionary<int, UInt16> allVals;
            allAddrs = GetAllModBusAddrs(unswitched);
            allVals = new Dictionary<int, ushort>();
            // Every value PollReadAny returns is stored by address, and each stored value reports
            // one step of progress.
            foreach (var pair in MBConnection.PollReadAny(allAddrs))
            {
                allVals[pair.Key] = pair.Value;
                callback.Invoke(completed++, total);
            }

            foreach (MIRINIAItem item in unswitched)
            {
                // The item with this exact name is still yielded, but its values are not filled
                // from the poll.
                if (item.Name != "eVsFillAlrmEnum")
                    MIRINIAItemValueFromModBus(item, allVals);
                
                yield return item;
            }

            // The switched passes run only when at least one switched item exists; otherwise
            // enumeration ends after the unswitched items.
            if (switchedVariable.Count > 0 || switchedFixed.Count > 0)
            {
                Dictionary<int, UInt16> switchedVals;
                // Key 1 pairs with switched-variable items and key 2 with switched-fixed; each key
                // is passed as the expected status value.
                var switchTypes = new[] { new KeyValuePair<int, List<MIRINIAItem>>(1, switchedVariable), new KeyValuePair<int, List<MIRINIAItem>>(2, switchedFixed) };

                foreach (var swtypes in switchTypes)
                {
                    int switchVal;
                    List<MIRINIAItem> switchedItems;
                    switchVal = swtypes.Key;
                    switchedItems = swtypes.Value;

                    // Items are batched by StatusItemName, so each status register is handled once
                    // per switch type.
                    Dictionary<string, List<MIRINIAItem>> groupedbystatus = GroupByStatus(switchedItems);
                    // Shared across all status groups of one switch type. If two groups poll the
                    // same address, the later value replaces the earlier one.
                    switchedVals = new Dictionary<int, ushort>();

                    foreach (var group in groupedbystatus)
                    {
                        string statusName;
                        List<MIRINIAItem> items2;
                        statusName = group.Key;
                        items2 = group.Value;
                        // Called with the same status name and value both before and after the
                        // group's poll.
                        WaitForHistoryStatusMatch(statusName, (ushort)switchVal);
                        allAddrs = GetAllModBusAddrs(items2);
                        foreach (var pair in MBConnection.PollReadAny(allAddrs))
                        {
                            switchedVals[pair.Key] = pair.Value;
                            callback.Invoke(completed++, total);
                        }
                        WaitForHistoryStatusMatch(statusName, (ushort)switchVal);
                    
                    }


                    // Values are filled only after every status group of this switch type has been
                    // polled.
                    foreach (MIRINIAItem item in switchedItems)
                    {
                        MIRINIAItemValueFromModBus(item, switchedVals);
                        yield return item;
                    }
                }
            }
        }

        public List<string> GetAvailableSwitches()
        {
            List<string> ret = new List<string>();
            return ret;
        }

        private List<int> EnumerateAddresses(int start, int length)
        {
            List<int> ret = new List<int>();
            for (int i = 0; i < length; i++)
            {
                ret.Add(start + i);
            }
            return ret;
        }

        private UInt16[] ExtractMBValues(Dictionary<int, UInt16> vals, int addr, int count)
        {
            List<UInt16> ret = new List<UInt16>();
            for (int i = 0; i < count; i++)
                ret.Add(vals[(i + addr)]);

            return ret.ToArray();
        }

        private List<int> GetAllModBusAddrs(List<MIRINIAItem> items)
        {
            List<int> addrs = new List<int>();
            foreach (MIRINIAItem item in items)
            {
            }
            return addrs;
        }

        private void MIRINIAItemValueFromModBus(MIRINIAItem item, Dictionary<int, UInt16> mbResults)
        {
            item.Environment = this;
              
        }

        /// <summary>
        /// Requires item.Environment to be non-null, since its ItemDef seeds the local environment.
        /// The items named by the item's rule, other than the item itself, are read from the unit
        /// into that environment along with a copy of the item. Only the item itself is then
        /// written to the unit.
        /// </summary>
        public void PutItem(MIRINIAItem item)
        {
            // Used as a set: repeated references collapse to one key.
            Dictionary<string, bool> names = new Dictionary<string, bool>();
            MIRINIAItemEnvironment ie = new MIRINIAItemEnvironment(item.Environment.ItemDef);

            foreach (string n in item.Rule.GetReferencedItems())
            {
                if (n != item.Name)
                {
                    names[n] = true;
                }
            }

            // GetItems is lazy, so the referenced items are read from the unit only if ie.PutItems
            // enumerates the sequence.
            ie.PutItems(this.GetItems(names.Keys, MIRINIAOp.NullProgressCallback), MIRINIAOp.NullProgressCallback);
            ie.PutItem(item.Copy());
            PutItems(new[] { item }, MIRINIAOp.NullProgressCallback);
        }

        /// <summary>
        /// The items sequence is enumerated several times (version check, count and grouping), so a
        /// lazy source such as GetItems would read the unit again on each pass.
        /// </summary>
        public void PutItems(IEnumerable<MIRINIAItem> items, ProgressReportCallback callback)
        {
            int total = CountModBusAddresses(items);
            int completed = 0;

            double vers;
            // Any item with a non-null Environment whose ItemDef.Version differs from this
            // connection's throws before any write; items with a null Environment are not checked.
            foreach(MIRINIAItem item in items)
            {
                if(item.Environment != null)
                {
                    vers = item.Environment.ItemDef.Version;
                    if (vers != this.ItemDef.Version)
                    {
                        throw new MIRINIAConnectionException("Can't write items of version " + item.Environment.ItemDef.ReleaseName + " to MIRINIA version " + this.ItemDef.ReleaseName);
                    }
                }
            }

            List<MIRINIAItem> unswitched, switchedVariable, switchedFixed;
            GroupSwitchedItems(items, out unswitched, out switchedVariable, out switchedFixed);
            DateTime timestart = DateTime.Now;

            // Unswitched writes go first, grouped into polls by PollsForAny. Completed progress
            // grows by each poll's Size.
            var writePolls = MBConnection.PollsForAny(ModBusWritesForMIRINIAItems(unswitched));
            for (int i = 0; i < writePolls.Count; i++)
            {
                MBConnection.TryWritePoll(writePolls[i]);
                completed += writePolls[i].Size;
                callback.Invoke(completed, total);

                // Pauses 3.5 s after every fourth poll (i = 3, 7, 11, ...). For example, 9 polls
                // pause twice, adding 7 s. Switched writes below have no such pause.
                if (i % 4 == 3)
                    Thread.Sleep(3500);
            }

            if (switchedVariable.Count > 0 || switchedFixed.Count > 0)
            {
                // Same pairing as in GetItems: value 1 for switched-variable, value 2 for
                // switched-fixed.
                var switchTypes = new[] { new KeyValuePair<int, List<MIRINIAItem>>(1, switchedVariable), new KeyValuePair<int, List<MIRINIAItem>>(2, switchedFixed) };

                foreach (var switchtype in switchTypes)
                {
                    int switchVal;
                    List<MIRINIAItem> switchedItems;
                    switchVal = switchtype.Key;
                    switchedItems = switchtype.Value;

                    Dictionary<string, List<MIRINIAItem>> groupedbystatus = GroupByStatus(switchedItems);

                    foreach (var group in groupedbystatus)
                    {
                        string statusName;
                        List<MIRINIAItem> groupItems;
                        statusName = group.Key;
                        groupItems = group.Value;
                        // Called once per status group before that group's writes are polled and
                        // sent.
                        WaitForHistoryStatusMatch(statusName, (ushort)switchVal);
                        writePolls = MBConnection.PollsForAny(ModBusWritesForMIRINIAItems(groupItems));
                        foreach (ModbusAscii.ModBusWritePoll poll in writePolls)
                        {
                            MBConnection.TryWritePoll(poll);
                            completed += poll.Size;
                            callback.Invoke(completed, total); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one list per distinct StatusItemName, each keeping the input order. A null
        /// StatusItemName makes the Dictionary throw ArgumentNullException.
        /// </summary>
        private Dictionary<string, List<MIRINIAItem>> GroupByStatus(IEnumerable<MIRINIAItem> items)
        {
            Dictionary<string, List<MIRINIAItem>> ret = new Dictionary<string, List<MIRINIAItem>>();
            foreach(MIRINIAItem item in items)
            {
                if (!ret.ContainsKey(item.StatusItemName))
                {
                    ret[item.StatusItemName] = new List<MIRINIAItem>();
                }
                ret[item.StatusItemName].Add(item);
            }
            return ret;
        }

        private void WaitForHistoryStatusMatch(string statRegName, UInt16 expectedVal)
        {
        }

        private Dictionary<int, UInt16> ModBusWritesForMIRINIAItems(IEnumerable<MIRINIAItem> items)
        {
            Dictionary<int, UInt16> ret = new Dictionary<int, UInt16>();
            
            foreach(MIRINIAItem item in items)
            {
                int addr = item.MBAddress;
            }
            return ret;
        }
       
    }
}
