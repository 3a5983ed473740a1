/*
 * Talks Modbus ASCII over a serial link held in a MIRINIASerial object. Each request is a function
 * code plus payload; FmtIntoAscii wraps it with the device address and an LRC, hex-encodes it and
 * frames it with ':' and CR LF. Each reply goes back through ConvertFromAscii, which checks the
 * LRC and strips the address and LRC so that index 0 is the reply's function code. Standard coil
 * and register reads and writes map user-facing numbers (coils 1-9999, registers 40001-49999) to
 * zero-based wire addresses, while device-specific codes enter and leave a configuration mode and
 * move configuration tables in 128-byte chunks addressed by byte offset. The polling API splits
 * address lists into coils and registers, builds single-address polls and retries each up to three
 * times, pausing between exchanges.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.IO;

namespace BelviLia
{
    /// <summary>
    /// Holds one serial connection and one device address, and every exchange uses both, so one
    /// instance talks to one device. Each exchange writes one frame and then reads one frame, and
    /// the frame read is taken as the answer to the one just written.
    /// </summary>
    public class ModbusAscii
    {
         /// <summary>
        /// Defines variables 
        /// </summary>
        #region ModBus protocol definitions

        const int _nCoilAddAdj = -1;                        //Coils include a 1 address wide "hole" at xx000 so start the count at -1
        /// <summary>
        /// Maps a five-digit register number to its zero-based wire address: 40001 becomes 0 and
        /// 40123 becomes 122.
        /// </summary>
        const int _nRegAddAdj = -40001;                     //Subtract 40001 to correct address to reality (-1 base off .net array) -40000
        /// <summary>
        /// Used instead of _nRegAddAdj when a register number is above 400000, so six-digit numbers
        /// map the same way: 400001 becomes 0 and 400123 becomes 122. Only ReadRegisters and
        /// SetRegister check for this case.
        /// </summary>
        const int _ExtraRegAdjust = -400001;                //For subtracting 400001 from an address

        /// <summary>
        /// Standard Modbus function codes. Every request's first payload byte is one of these or a
        /// device-specific code below, and a good reply carries the same byte first after decoding.
        /// </summary>
        const byte _FuncReadCoils = 1;
        const byte _FuncReadRegs = 3;
        const byte _FuncWriteCoil = 5;
        const byte _FuncWriteReg = 6;
        const byte _FuncWriteCoils = 15;
        const byte _FuncWriteRegs = 16;
        /// <summary>
        /// Device-specific codes start here. 0x2F and 0x2E (below) enter and leave configuration
        /// mode, 0x30-0x39 and 0x49-0x4D send configuration data to the device, and 0x4E and 0x4F
        /// write parameter registers and coils.
        /// </summary>
        const byte _FuncEnConfigMode = 0x2F;
        const byte _FuncSendConfigInfo = 0x30;
        const byte _FuncSendBlockwareName = 0x31;
        const byte _FuncSendBlockInfo = 0x32;
        const byte _FuncSendModbusRegisters = 0x33;
        const byte _FuncSendModbusCoils = 0x34;
        const byte _FuncSendAnalogRetentive = 0x35;
        const byte _FuncSendDiscreteRetentive = 0x36;
        const byte _FuncSendInputConnections = 0x37;
        const byte _FuncSendAnalogRetenVolat = 0x38;
        const byte _FuncSendDiscreteRetenVolat = 0x39;
        const byte _FuncSendAnalogBroadcastList = 0x49;
        const byte _FuncSendDiscreteBroadcastList = 0x4A;
        const byte _FuncSendRemoteAnalogNodeStartOffsets = 0x4B;
        const byte _FuncSendRemoteDiscreteNodeStartOffsets = 0x4C;
        const byte _FuncSendSystemParameters = 0x4D;
        const byte _FuncWriteParamReg = 0x4E;
        const byte _FuncWriteParamCoil = 0x4F;
        /// <summary>
        /// Receive codes 0x3A-0x48 ask the device for configuration data. receiveData picks one
        /// from its functionIndex in the same order that sendData uses for the send codes.
        /// </summary>
        const byte _FuncReceiveConfigInfo = 0x3A;
        const byte _FuncReceiveBlockwareName = 0x3B;
        const byte _FuncReceiveBlockInfo = 0x3C;
        const byte _FuncReceiveModbusRegisters = 0x3D;
        const byte _FuncReceiveModbusCoils = 0x3E;
        const byte _FuncReceiveAnalogRetentive = 0x3F;
        const byte _FuncReceiveDiscreteRetentive = 0x40;
        const byte _FuncReceiveInputConnections = 0x41;
        const byte _FuncReceiveAnalogRetenVolat = 0x42;
        const byte _FuncReceiveDiscreteRetenVolat = 0x43;
        const byte _FuncReceiveAnalogBroadcastList = 0x44;
        const byte _FuncReceiveDiscreteBroadcastList = 0x45;
        const byte _FuncReceiveRemoteAnalogNodeStartOffsets = 0x46;
        const byte _FuncReceiveRemoteDiscreteNodeStartOffsets = 0x47;
        const byte _FuncReceiveSystemParameters = 0x48;
        const byte _FuncClConfigMode = 0x2E;
        /// <summary>
        /// Range every wire address must fall in after adjustment; the standard read and write
        /// methods throw ArgumentOutOfRangeException outside 0-65535.
        /// </summary>
        const int _nMinAdd = 0;
        const int _nMaxAdd = 0xffff;

        /// <summary>
        /// User-facing ranges the polling API uses to sort addresses. 1-9999 are coils and
        /// 40001-49999 are registers; PartitionMBAddrs rejects anything else except 0 and -1.
        /// </summary>
        const int MinCoil = 1;
        const int MaxCoil = 9999;
        const int MinReg = 40001;
        const int MaxReg = 49999;

        #endregion

        #region Public Functions

        /// <summary>
        /// Shared by every request. Close sets it to null, after which any exchange throws
        /// NullReferenceException.
        /// </summary>
        private MIRINIASerial SerialConnection;
        public object thisProg; // a ProgressWindow; typed object so ModbusAscii loads where WPF is missing
        //The constructor instantiates the class from the MIRINIASerial class object and passes it in.
        public ModbusAscii(MIRINIASerial serconn)
        {
            // The port is opened as soon as the object is built, so callers do not need to call
            // open first.
            SerialConnection = serconn;
            SerialConnection.OpenPort();
        }
        public void open()
        {
            // Reopens the port after tempClose. After Close the reference is gone and this throws
            // NullReferenceException.
            SerialConnection.OpenPort();
        }
        public void restartConnection()
        {
            // Closing before opening resets the port while reusing the same MIRINIASerial object.
            SerialConnection.ClosePort();
            SerialConnection.OpenPort();
        }

        internal void setupProgWindow()
        {
            // Must run before showProgWindow, which casts this field and calls ShowDialog; while
            // the field is still null that call throws NullReferenceException.
            thisProg = new ProgressWindow();
        }
        internal void showProgWindow()
        {
            ((ProgressWindow)thisProg).ShowDialog();
        }
        /// <summary>
        /// 0x2F 47 Enter Configuration Mode
        /// </summary>
        public bool? enterConfigMode()
        {
            // Sends a request whose payload is only the function code 0x2F and reports whether the
            // device echoes it. A bad start character or LRC throws FormatException from
            // ConvertFromAscii, which the catch rethrows, so false means only that the function
            // byte was wrong. Both branches assign a value, so null is never returned.
            try
            {
                bool? retValue;
                byte[] forAscii;
                List<byte> buff = new List<byte>();
                buff.Add(_FuncEnConfigMode);                         //Function code 47
                // With the default address 1, the PDU {0x2F} becomes three bytes (address, code,
                // LRC) and is sent as nine characters: ':' then six hex digits then CR LF.
                forAscii = FmtIntoAscii(buff.ToArray());

                //forAscii [0] = 58 ':' [end in 13][10]
                SerialConnection.WriteToPort(forAscii);
                forAscii = SerialConnection.ReadFromPort();

                // A reply that decodes to only the address and LRC leaves retbuf empty, and
                // retbuf[0] then throws IndexOutOfRangeException.
                byte[] retbuf = ConvertFromAscii(forAscii);
                if (retbuf[0] != _FuncEnConfigMode)
                {
                    //client is not in configmode
                    retValue = false;
                }
                else
                {
                    //Client is in configmode
                    retValue = true;
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 0x30 48 Send Server configuration information
        /// </summary>
        internal bool? sendConfigData(byte[] buff)
        {
            byte[] forAscii, SerialBuf;
            List<byte> ModbusReqBuf;
            bool? retValue;

            // Sends the whole payload in one frame after code 0x30, with no chunking or offset
            // header, unlike sendData. Returns true when the reply echoes 0x30.
            try
            {
                ModbusReqBuf = new List<byte>();
                ModbusReqBuf.Add(_FuncSendConfigInfo);                   //Function code 48
                // Payload bytes follow the function code in their original order.
                foreach (byte b in buff)
                {
                    ModbusReqBuf.Add(b);
                }
                forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());

                //forAscii [0] = 58 (end in 13)(10)
                SerialConnection.WriteToPort(forAscii);
                SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;
                retbuf = ConvertFromAscii(SerialBuf);
                if (retbuf[0] != _FuncSendConfigInfo)
                {
                    //client did not echo the function code
                    retValue = false;
                }
                else
                {
                    //Client echoed the function code
                    retValue = true;
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw e;
            }

        }


        /// <summary>
        /// Same exchange as sendConfigData but with code 0x33: one frame carrying the whole buffer,
        /// true when the reply echoes the code. sendData with functionIndex 1 sends the same code
        /// in 128-byte chunks with an offset instead.
        /// </summary>
        internal bool? sendModbusReg(byte[] buff)
        {
            byte[] forAscii, SerialBuf;
            List<byte> ModbusReqBuf;
            bool? retValue;

            try
            {
                ModbusReqBuf = new List<byte>();
                ModbusReqBuf.Add(_FuncSendModbusRegisters);                   //Function code 51
                foreach (byte b in buff)
                {
                    ModbusReqBuf.Add(b);
                }
                forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());

                //forAscii [0] = 58 (end in 13)(10)
                SerialConnection.WriteToPort(forAscii);
                SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;
                retbuf = ConvertFromAscii(SerialBuf);
                if (retbuf[0] != _FuncSendModbusRegisters)
                {
                    //client did not echo the function code
                    retValue = false;
                }
                else
                {
                    //Client echoed the function code
                    retValue = true;
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Same as sendModbusReg with code 0x34, the code sendData uses for functionIndex 2.
        /// </summary>
        internal bool? sendModbusCoil(byte[] buff)
        {
            byte[] forAscii, SerialBuf;
            List<byte> ModbusReqBuf;
            bool? retValue;

            try
            {
                ModbusReqBuf = new List<byte>();
                ModbusReqBuf.Add(_FuncSendModbusCoils);                   //Function code 52
                foreach (byte b in buff)
                {
                    ModbusReqBuf.Add(b);
                }
                forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());

                //forAscii [0] = 58 (end in 13)(10)
                SerialConnection.WriteToPort(forAscii);
                SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;
                retbuf = ConvertFromAscii(SerialBuf);
                if (retbuf[0] != _FuncSendModbusCoils)
                {
                    //client did not echo the function code
                    retValue = false;
                }
                else
                {
                    //Client echoed the function code
                    retValue = true;
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Splits buff into 128-byte blocks and sends each block in its own frame. It returns one
        /// entry per frame, true when the reply echoed the function code. A reply that fails to
        /// decode throws and abandons the remaining blocks.
        /// </summary>
        internal bool?[] sendData(byte[] buff, int functionIndex)
        {
            try
            {
                int index = 0;
                // Frame count is the length divided by 128, rounded up. For 300 bytes that is 2,
                // plus 1 for the remainder of 44, so three frames. An empty buff gives zero
                // frames, sends nothing and returns an empty array.
                int responseArraySizeReq = buff.Length / 128;//have to determine how many messages would be needed.
                //instantiate return array with said size
                if (buff.Length % 128 != 0)
                {
                    responseArraySizeReq++;
                }
                bool?[] respValues = new bool?[responseArraySizeReq];
                int allDataPointer = 0;
                byte byteToUse = 0;
                int iterations;
                int datacounter;

                // functionIndex picks the send code. Any index outside 0-13 leaves byteToUse at 0,
                // so the frames go out with function byte 0.
                switch (functionIndex)
                {
                    #region Switch

                    case 0:
                        {
                            byteToUse = _FuncSendBlockInfo;
                            break;
                        }
                    case 1:
                        {
                            byteToUse = _FuncSendModbusRegisters;
                            break;
                        }
                    case 2:
                        {
                            byteToUse = _FuncSendModbusCoils;
                            break;
                        }
                    case 3:
                        {
                            byteToUse = _FuncSendAnalogRetentive;
                            break;
                        }
                    case 4:
                        {
                            byteToUse = _FuncSendDiscreteRetentive;
                            break;
                        }
                    case 5:
                        {
                            byteToUse = _FuncSendInputConnections;
                            break;
                        }
                    case 6:
                        {
                            byteToUse = _FuncSendBlockwareName;
                            break;
                        }
                    case 7:
                        {
                            byteToUse = _FuncSendAnalogRetenVolat;
                            break;
                        }
                    case 8:
                        {
                            byteToUse = _FuncSendDiscreteRetenVolat;
                            break;
                        }
                    case 9:
                        {
                            byteToUse = _FuncSendAnalogBroadcastList;
                            break;
                        }
                    case 10:
                        {
                            byteToUse = _FuncSendDiscreteBroadcastList;
                            break;
                        }
                    case 11:
                        {
                            byteToUse = _FuncSendRemoteAnalogNodeStartOffsets;
                            break;
                        }
                    case 12:
                        {
                            byteToUse = _FuncSendRemoteDiscreteNodeStartOffsets;
                            break;
                        }
                    case 13:
                        {
                            byteToUse = _FuncSendSystemParameters;
                            break;
                        }
                    #endregion
                }

                byte[] forAscii, SerialBuf;
                List<byte> ModbusReqBuf;

                for (iterations = 0; iterations < responseArraySizeReq; iterations++)
                {

                    ModbusReqBuf = new List<byte>();
                    // Each frame's PDU is the code, then a two-byte offset of the block's first
                    // byte with the low byte first, then exactly 128 data bytes, 131 bytes in all.
                    ModbusReqBuf.Add(byteToUse);
                    // For the third block of 300 bytes, index is 256, so the header bytes are 0x00
                    // then 0x01.
                    ModbusReqBuf.Add((byte)(index & 255));
                    ModbusReqBuf.Add((byte)(index >> 8));
                    for (datacounter = 0; datacounter < 128; datacounter++)
                    {
                        if (index < buff.Length)
                        {
                            ModbusReqBuf.Add(buff[index]);
                            index++;
                        }
                        else
                        {
                            // The last block is padded with zeros to the full 128 bytes; in the
                            // 300-byte example the third frame carries 44 data bytes and then 84
                            // zeros. index still advances so that it stays the offset of the next
                            // block.
                            ModbusReqBuf.Add((byte)0);
                            index++;
                        }
                    }
                    forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());

                    //forAscii [0] = 58 (end in 13)(10)
                    SerialConnection.WriteToPort(forAscii);
                    SerialBuf = SerialConnection.ReadFromPort();
                    byte[] retbuf = null;
                    retbuf = ConvertFromAscii(SerialBuf);
                    // A wrong function byte is recorded as false but does not stop the loop, so
                    // later blocks are still sent.
                    if (retbuf[0] != byteToUse)
                    {
                        //client did not echo the function code
                        respValues[allDataPointer] = false;
                        allDataPointer++;
                    }
                    else
                    {
                        //Client echoed the function code
                        respValues[allDataPointer] = true;
                        allDataPointer++;
                    }

                }
                return respValues;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        /// <summary>
        /// 0x3A 58 Receive Server Configuration Information
        /// </summary>
        internal bool? receiveConfigData(out byte[] buff)
        {
            // Requests the configuration block with code 0x3A and hands back every reply byte
            // after the function code through buff. buff is filled before the echo check, so the
            // caller gets the bytes even when the method returns false.
            try
            {
                byte[] forAscii, SerialBuf;
                List<byte> ModbusReqBuf;
                bool? retValue;

                ModbusReqBuf = new List<byte>();
                ModbusReqBuf.Add(_FuncReceiveConfigInfo);                   //Function code 58
                forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());
                //forAscii [0] = 58 (end in 13)(10)
                SerialConnection.WriteToPort(forAscii);


                SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;
                retbuf = ConvertFromAscii(SerialBuf);
                // retbuf already excludes the address and LRC, so buff is the reply's data without
                // the function byte. An empty retbuf makes the length -1, and the allocation
                // throws OverflowException.
                buff = new byte[retbuf.Length - 1];

                for (int i = 0; i < retbuf.Length - 1; i++)
                {
                    //outputs for the received data
                    buff[i] = retbuf[i + 1];
                }
                if (retbuf[0] != _FuncReceiveConfigInfo)
                {
                    //client did not echo the function code
                    retValue = false;
                }
                else
                {
                    //Client echoed the function code

                    retValue = true;
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads one configuration table from the device in pieces of up to 128 bytes. It returns
        /// one true/false per request, true when the reply's function byte matched. The table size
        /// comes from thisDef for the chosen functionIndex and fixes how many requests are made.
        /// Each request asks for the bytes starting at the count already received.
        /// </summary>
        internal bool?[] receiveData(out byte[] buff, int functionIndex, MIRINIAItemDef thisDef)
        {
            try
            {
                int iterations;
                int respValIndex = 0;
                byte byteToUse = 0;
                byte[] forAscii, SerialBuf, retbuf;
                List<byte> ModbusReqBuf;
                int allDataPointer;
                int datacounter;
                // Covers an index outside 0-13: the switch then leaves a one-byte buffer and
                // byteToUse at 0, so one request goes out with function byte 0.
                buff = new byte[1];
                switch (functionIndex)
                {
                    #region Switch

                    case 0:
                        {
                            byteToUse = _FuncReceiveBlockInfo;
                            buff = new byte[thisDef.MAX_NUM_BLOCKS];
                            break;
                        }
                    case 1:
                        {
                            byteToUse = _FuncReceiveModbusRegisters;
                            // Two bytes per register; the coil case below also reserves two bytes
                            // per coil.
                            buff = new byte[(thisDef.MAX_MODBUS_REGISTERS) * 2];
                            break;
                        }
                    case 2:
                        {
                            byteToUse = _FuncReceiveModbusCoils;
                            buff = new byte[(thisDef.MAX_MODBUS_COILS) * 2];
                            break;
                        }
                    case 3:
                        {
                            byteToUse = _FuncReceiveAnalogRetentive;
                            buff = new byte[(thisDef.MAX_ANALOG_RETENTIVE) * thisDef.RETENTIVE_ANALOG_BYTES];
                            break;
                        }
                    case 4:
                        {
                            byteToUse = _FuncReceiveDiscreteRetentive;
                            // The product is a double, so Convert.ToInt16 rounds a fractional byte
                            // count to the nearest whole number, and a result above 32767 throws
                            // OverflowException.
                            buff = new byte[(Convert.ToInt16((Convert.ToDouble(thisDef.MAX_DISCRETE_RETENTIVE)) * thisDef.RETENTIVE_DISCRETE_BYTES))];
                            break;
                        }
                    case 5:
                        {
                            byteToUse = _FuncReceiveInputConnections;
                            buff = new byte[thisDef.MAX_BLOCK_INPUTS * thisDef.INPUT_BYTES];
                            break;
                        }
                    case 6:
                        {
                            byteToUse = _FuncReceiveBlockwareName;
                            buff = new byte[thisDef.MAX_CHARS_BLOCKWARE_NAME];
                            break;
                        }
                    case 7:
                        {
                            byteToUse = _FuncReceiveAnalogRetenVolat;
                            buff = new byte[(thisDef.MAX_ANALOG_RETENTIVE_VOLATILE) * thisDef.VOLATILE_ANALOG_BYTES];
                            break;
                        }
                    case 8:
                        {
                            byteToUse = _FuncReceiveDiscreteRetenVolat;
                            buff = new byte[(Convert.ToInt16((Convert.ToDouble(thisDef.MAX_DISCRETE_RETENTIVE_VOLATILE)) * thisDef.VOLATILE_DISCRETE_BYTES))];
                            break;
                        }
                    case 9:
                        {
                            byteToUse = _FuncReceiveAnalogBroadcastList;
                            buff = new byte[(thisDef.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE) * thisDef.BROADCAST_ITEM_BYTES];
                            break;
                        }
                    case 10:
                        {
                            byteToUse = _FuncReceiveDiscreteBroadcastList;
                            buff = new byte[(thisDef.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE) * thisDef.BROADCAST_ITEM_BYTES];
                            break;
                        }
                    case 11:
                        {
                            byteToUse = _FuncReceiveRemoteAnalogNodeStartOffsets;
                            //20 bytes for 10 offset values
                            buff = new byte[20];
                            break;
                        }
                    case 12:
                        {
                            byteToUse = _FuncReceiveRemoteDiscreteNodeStartOffsets;
                            //20 bytes for 10 offset values
                            buff = new byte[20];
                            break;
                        }
                    case 13:
                        {
                            byteToUse = _FuncReceiveSystemParameters;
                            // System parameters use a fixed 16-byte buffer, so a single request is
                            // made.
                            buff = new byte[16];
                            break;
                        }
                    #endregion
                }
                // Same rounding as sendData. For 200 bytes, 200/128 is 1 with a remainder of 72,
                // so two requests are made.
                int responseArraySizeReq = buff.Length / 128;//have to determine how many messages would be needed.
                //instantiate return array with said size
                if (buff.Length % 128 != 0)
                {
                    responseArraySizeReq++;
                }
                bool?[] respValues = new bool?[responseArraySizeReq];
                allDataPointer = 0;

                for (iterations = 0; iterations < responseArraySizeReq; iterations++)
                {
                    ModbusReqBuf = new List<byte>();
                    ModbusReqBuf.Add(byteToUse);
                    // The request header is the offset of the next byte wanted, low byte first. It
                    // comes from how many bytes have been stored so far, not from a fixed multiple
                    // of 128.
                    ModbusReqBuf.Add((byte)(allDataPointer & 255));
                    ModbusReqBuf.Add((byte)(allDataPointer >> 8));
                    forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());

                    //forAscii [0] = 58 (end in 13)(10)
                    SerialConnection.WriteToPort(forAscii);
                    SerialBuf = SerialConnection.ReadFromPort();
                    retbuf = null;

                    retbuf = ConvertFromAscii(SerialBuf);
                    bool thisResp;
                    if (retbuf[0] == byteToUse)
                    {
                        thisResp = true;
                    }
                    else
                    {
                        //client is not in returning a corresponding function entrance
                        thisResp = false;
                    }

                    // Reply data is stored even when the function byte did not match. A reply
                    // longer than the space left in buff throws IndexOutOfRangeException. A short
                    // reply moves the next request's offset back by the same amount, but the
                    // number of requests stays fixed, so the table can end partly unfilled.
                    for (datacounter = 0; datacounter < retbuf.Length - 1; datacounter++)
                    {
                        buff[allDataPointer] = retbuf[datacounter + 1];
                        allDataPointer++;
                    }
                    if (thisResp)
                    {
                        respValues[respValIndex] = true;
                        respValIndex++;
                    }
                    else
                    {
                        respValues[respValIndex] = false;
                        respValIndex++;
                    }
                }
                return respValues;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// 0x2E 46 Leave Configuration Mode
        /// </summary>
        internal bool? CloseConfigMode()
        {
            // Sends code 0x2E with no payload and returns true when the device echoes it. There is
            // no try block here, so exceptions from the port or from ConvertFromAscii reach the
            // caller directly.
            byte[] forAscii, SerialBuf;
            List<byte> ModbusReqBuf;
            bool? retValue;  //return value, the prefered method of returning errors.
            ModbusReqBuf = new List<byte>();

            ModbusReqBuf.Add(_FuncClConfigMode);                         //Function Code 46
            forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());
            //forAscii [0] = 58 ':' [end in 13][10]
            SerialConnection.WriteToPort(forAscii);
            SerialBuf = SerialConnection.ReadFromPort();
            byte[] retbuf = null;
            retbuf = ConvertFromAscii(SerialBuf);

            if (retbuf[0] != _FuncClConfigMode)
            {
                //client did not finish config mode
                retValue = false;
            }
            else
            {
                //Client is now finished config mode'
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Address byte that FmtIntoAscii puts first in every request frame; it defaults to 1.
        /// ConvertFromAscii drops the reply's address byte without comparing it to this value.
        /// </summary>
        public byte DeviceAddress
        {
            get
            {
                return deviceAddress;
            }
            set
            {
                deviceAddress = value;
            }
        }

        #endregion

        #region Public functions connecting to Internal ModBus functions

        /// <summary>
        /// Closes the port and drops the reference, so this object cannot be reopened. Use
        /// tempClose to close while keeping open and restartConnection usable.
        /// </summary>
        public void Close()
        {
            SerialConnection.ClosePort();
            SerialConnection = null;
        }

        public void tempClose()
        {
            // Closes the port but keeps the reference, so open or restartConnection can reopen it.
            SerialConnection.ClosePort();
        }

        #endregion
        #region Internal Variables
        /// <summary>
        /// Starts at 1 and changes only through DeviceAddress.
        /// </summary>
        byte deviceAddress = 1;
        #endregion

        #region private functions

        /// <summary>
        /// Builds a full Modbus ASCII frame. It prefixes deviceAddress, appends the LRC that
        /// Helper.CalcLRC computes over address and PDU, and writes each byte as two hex characters
        /// from Helper.ByteToAcsiiHex. The result is ':' then the hex pairs then CR LF, so a PDU of
        /// n bytes gives a frame of 2(n+2)+3 bytes.
        /// </summary>
        private byte[] FmtIntoAscii(byte[] yModbusReqBuf)
        {
            byte[] yFuncSend = null;
            try
            {
                byte[] yBufOut = new byte[yModbusReqBuf.Length + 1];

                yBufOut[0] = deviceAddress;
                Buffer.BlockCopy(yModbusReqBuf, 0, yBufOut, 1, yModbusReqBuf.Length);
                byte[] yABuf = CalcAndAppendLRC(yBufOut);
                // Two characters per byte plus ':' and CR LF. A 5-byte read request becomes 7
                // bytes with address and LRC, and then a 17-byte frame.
                yFuncSend = new byte[(yABuf.Length * 2) + 3];
                int index = 0;
                // index starts at 0 and is pre-incremented, so the hex pairs land at positions 1
                // to 2n. That leaves position 0 for ':' and the last two positions for CR LF.
                foreach (byte i in yABuf)
                {
                    byte[] ba = Helper.ByteToAcsiiHex(i);
                    yFuncSend[++index] = ba[0];
                    yFuncSend[++index] = ba[1];
                }

                yFuncSend[0] = 0x3A;       // ':'
                yFuncSend[++index] = 0x0D;       // 13
                yFuncSend[++index] = 0x0A;       // 10
            }
            catch { yFuncSend = null; }
            string frameText = (System.Text.Encoding.UTF8.GetString(yFuncSend, 0, yFuncSend.Length));
            
            return yFuncSend;
        }

        /// <summary>
        /// Reverses FmtIntoAscii on a reply. It checks the ':' start, drops it and the final two
        /// bytes, decodes the hex pairs and checks the LRC. It returns the bytes between the
        /// address and the LRC, so index 0 is the function code.
        /// </summary>
        private byte[] ConvertFromAscii(byte[] ModbusRespBuf)
        {
            byte[] SerRespBuf = null;
            if (ModbusRespBuf[0] != 0x3A)
                throw new FormatException("ModBus ASCII frame must start with a ':' character");


            // Takes the last two characters to be the line ending; a 9-byte frame leaves 6 hex
            // characters.
            byte[] yABuf = new byte[ModbusRespBuf.Length - 3];
            Buffer.BlockCopy(ModbusRespBuf, 1, yABuf, 0, yABuf.Length);

            // Each pair of characters becomes one byte, so 6 characters give 3 bytes. An odd
            // character count makes yABuf[i + 1] run past the end and throw.
            byte[] ybuf = new byte[yABuf.Length / 2];
            int index = -1;
            for (int i = 0; i < yABuf.Length; i += 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append((char)yABuf[i]);
                sb.Append((char)yABuf[i + 1]);
                ybuf[++index] = Helper.AsciiHexToByte(sb.ToString());
            }

            // Helper.CalcLRC runs over the address, the data and the received LRC together, and
            // any non-zero result is treated as a corrupted frame.
            if (Helper.CalcLRC(ybuf) != 0)
                throw new FormatException("ModBus ASCII LRC failure");

            // Drops the first byte (address) and the last (LRC), so 3 decoded bytes give a 1-byte
            // result.
            SerRespBuf = new byte[ybuf.Length - 2];
            Buffer.BlockCopy(ybuf, 1, SerRespBuf, 0, SerRespBuf.Length);
            return SerRespBuf;
        }

        /// <summary>
        /// Returns a new array one byte longer with the LRC of the input at the end; the input
        /// array is not changed.
        /// </summary>
        private static byte[] CalcAndAppendLRC(byte[] yBufIn)
        {
            byte[] buf = new byte[yBufIn.Length + 1];
            Buffer.BlockCopy(yBufIn, 0, buf, 0, yBufIn.Length);
            buf[yBufIn.Length] = Helper.CalcLRC(yBufIn);
            return buf;
        }

        #endregion

        #region Polling API and related functions

        /// <summary>
        /// One planned exchange: a user-facing start address (a coil or register number, not a wire
        /// address) and how many consecutive addresses it covers.
        /// </summary>
        public class ModBusPoll
        {
            public int Address;
            public int Size;

            public ModBusPoll(int addr, int size)
            {
                Address = addr;
                Size = size;
            }
        }

        /// <summary>
        /// Adds the values to write, one per address from Address onward.
        /// </summary>
        public class ModBusWritePoll : ModBusPoll
        {
            public ushort[] Values;

            public ModBusWritePoll(int addr, int size, ushort[] vals) :
                base(addr, size)
            {
                Values = vals;
            }
        }

        /// <summary>
        /// Sorts addrs in place, then groups them greedily. Each poll starts at the lowest address
        /// not yet covered and takes every following address less than pollSize above it, with Size
        /// reaching to the last one taken. With pollSize 10, addresses 40001, 40003 and 40012 give
        /// polls (40001, 3) and (40012, 1).
        /// </summary>
        private List<ModBusPoll> BuildReadPollList(List<int> addrs, int pollSize)
        {
            List<ModBusPoll> polls = new List<ModBusPoll>();
            addrs.Sort();

            int i = 0;
            while (i < addrs.Count)
            {
                int start = addrs[i];

                int size = 0;
                // Duplicate addresses fall into the same poll because their difference is 0. With
                // pollSize 1, every distinct address gets a poll of size 1.
                while (i < addrs.Count && addrs[i] - start < pollSize)
                {
                    size = addrs[i] - start + 1;
                    i++;
                }

                polls.Add(new ModBusPoll(start, size));
            }

            return polls;
        }

        /// <summary>
        /// Groups write addresses into runs of consecutive numbers no longer than pollSize and
        /// copies their values in order. Keys 5, 6, 7 and 9 with pollSize 4 give (5, three values)
        /// and (9, one value); with pollSize 1 each key is its own poll.
        /// </summary>
        private List<ModBusWritePoll> BuildWritePollList(
            Dictionary<int, ushort> writes, int pollSize)
        {
            List<ModBusWritePoll> polls = new List<ModBusWritePoll>();
            List<int> addrs = new List<int>(writes.Keys);
            addrs.Sort();

            int i = 0;
            while (i < addrs.Count)
            {
                int startAddr = addrs[i++];
                int nAddrs = 1;

                // addrs[i - 1] is the last address taken, so a run stops at the first gap.
                while (i < addrs.Count && nAddrs < pollSize && addrs[i - 1] + 1 == addrs[i])
                {
                    nAddrs++;
                    i++;
                }

                ushort[] vals = new ushort[nAddrs];
                for (int j = 0; j < nAddrs; j++)
                    vals[j] = writes[startAddr + j];

                polls.Add(new ModBusWritePoll(startAddr, nAddrs, vals));
            }

            return polls;
        }

        /// <summary>
        /// This is an iterator, so no read happens until the caller enumerates it. It makes up to
        /// three attempts, reading registers when the start address is in 40001-49999 and coils
        /// otherwise, and sleeps one second after each failure. If all three fail it throws the
        /// last exception; otherwise it yields the values paired with their user-facing addresses.
        /// </summary>
        private IEnumerable<KeyValuePair<int, ushort>> TryReadPoll(ModBusPoll poll)
        {
            ushort[] vals = null;
            bool wasSuccess = false;
            Exception cause = null;

            int nTries = 3;
            // nTries is tested before it is decremented, so the body runs at most three times
            // (with nTries at 3, 2 and 1).
            while (nTries-- > 0 && !wasSuccess)
            {
                try
                {
                    if (IsRegAddr(poll.Address))
                        vals = ReadRegisters(poll.Address, poll.Size);
                    else
                        vals = ReadCoils(poll.Address, poll.Size);
                    wasSuccess = true;
                }
                catch (Exception e)
                {
                    cause = e;
                    System.Threading.Thread.Sleep(1000);
                }
            }

            if (!wasSuccess)
                throw cause;

            // The value at index i belongs to address poll.Address + i, since each poll covers a
            // contiguous run.
            for (int i = 0; i < vals.Length; i++)
                yield return new KeyValuePair<int, ushort>(poll.Address + i, vals[i]);
        }

        private bool IsCoilAddr(int addr)
        {
            return addr >= MinCoil && addr <= MaxCoil;
        }

        /// <summary>
        /// Six-digit register numbers above 400000 fall outside this range, so the polling API
        /// rejects them even though ReadRegisters accepts them.
        /// </summary>
        private bool IsRegAddr(int addr)
        {
            return addr >= MinReg && addr <= MaxReg;
        }

        /// <summary>
        /// Splits addrs into coil and register lists, keeping the given order. Addresses 0 and -1
        /// are skipped without error. Any other address outside both ranges throws
        /// ArgumentException and leaves the out lists partly filled.
        /// </summary>
        void PartitionMBAddrs(List<int> addrs, out List<int> regs, out List<int> coils)
        {
            regs = new List<int>();
            coils = new List<int>();
            foreach (int addr in addrs)
            {
                if (IsCoilAddr(addr))
                    coils.Add(addr);
                else if (IsRegAddr(addr))
                    regs.Add(addr);
                else if (addr != 0 && addr != -1)
                    throw new ArgumentException("Must provide a valid register or coil addresses",
                        "addrs");
            }
        }

        /// <summary>
        /// Lazily reads every requested address and yields address/value pairs, registers first and
        /// then coils, each address in ascending order in its own poll of size 1. Because this is
        /// an iterator, bad addresses and read failures only surface once enumeration reaches them.
        /// </summary>
        public IEnumerable<KeyValuePair<int, ushort>> PollReadAny(
            List<int> addrs)
        {
            // Set of requested addresses, used to drop any value a poll returns for an address
            // that was not asked for.
            Dictionary<int, bool> addrLookup = new Dictionary<int, bool>();
            foreach (int addr in addrs)
                addrLookup[addr] = true;
            List<int> regs;
            List<int> coils;

            PartitionMBAddrs(addrs, out regs, out coils);

            // pollSize 1 means one exchange per distinct address. A larger size would read runs
            // that can include unrequested addresses, which the lookup then filters out.
            var polls = BuildReadPollList(regs, 1);
            polls.AddRange(BuildReadPollList(coils, 1));

            foreach (ModBusPoll poll in polls)
            {
                foreach (var result in TryReadPoll(poll))
                {
                    if (addrLookup.ContainsKey(result.Key))
                        yield return result;
                    // Pauses half a second after each value, whether it was yielded or filtered
                    // out, which spaces out the following requests.
                    System.Threading.Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Returns the value for addr. It throws KeyNotFoundException when no pair comes back, as
        /// for 0 or -1, which PartitionMBAddrs skips. Returning on the first match ends the
        /// enumeration, so the pause that follows the yield in PollReadAny does not run.
        /// </summary>
        public ushort PollReadSingle(int addr)
        {
            foreach (var pair in PollReadAny(new List<int>(new int[] { addr })))
            {
                if (pair.Key == addr)
                    return pair.Value;
            }

            throw new KeyNotFoundException();
        }


        /// <summary>
        /// Writes one poll with up to three attempts, sleeping one second after a failure and half
        /// a second after a success, and rethrows the last exception if no attempt succeeds.
        /// Registers go through SetRegister and anything else through SetCoil. Both use only the
        /// first value of poll.Values, which matches the size-1 polls that PollsForAny builds.
        /// </summary>
        public void TryWritePoll(ModBusWritePoll poll)
        {
            bool wasSuccess = false;
            Exception cause = null;

            int nTries = 3;
            while (nTries-- > 0 && !wasSuccess)
            {
                try
                {
                    if (IsRegAddr(poll.Address))
                    {
                        SetRegister(poll.Address, poll.Values[0]);
                        System.Threading.Thread.Sleep(500);
                    }
                    else
                    {
                        SetCoil(poll.Address, poll.Values);
                        System.Threading.Thread.Sleep(500);
                    }
                    wasSuccess = true;
                }
                catch (Exception e)
                {
                    cause = e;
                    System.Threading.Thread.Sleep(1000);
                }
            }

            if (!wasSuccess)
                throw cause;

        }

        /// <summary>
        /// Plans writes without sending them. It splits the keys into registers and coils, then
        /// builds one poll per address, register polls first. Invalid addresses throw
        /// ArgumentException from PartitionMBAddrs, and 0 and -1 are dropped.
        /// </summary>
        public List<ModBusWritePoll> PollsForAny(Dictionary<int, ushort> writes)
        {
            List<int> regs;
            List<int> coils;

            Dictionary<int, ushort> regWrites = new Dictionary<int, ushort>(), coilWrites = new Dictionary<int, ushort>();

            PartitionMBAddrs(new List<int>(writes.Keys), out regs, out coils);

            foreach (int addr in regs)
                regWrites[addr] = writes[addr];

            foreach (int addr in coils)
                coilWrites[addr] = writes[addr];

            var polls = BuildWritePollList(regWrites, 1);
            polls.AddRange(BuildWritePollList(coilWrites, 1));

            return polls;
        }

        /// <summary>
        /// Sends each planned poll in turn, with another half-second pause after each one on top of
        /// TryWritePoll's own pause. A poll that fails three times throws, and later polls are not
        /// sent.
        /// </summary>
        public void PollWriteAny(Dictionary<int, ushort> writes)
        {
            List<ModBusWritePoll> polls = PollsForAny(writes);

            foreach (ModBusWritePoll poll in polls)
            {
                TryWritePoll(poll);
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Writes one value through the same planning and retry path as PollWriteAny.
        /// </summary>
        public void PollWriteSingle(int addr, ushort val)
        {
            Dictionary<int, ushort> w = new Dictionary<int, ushort>();
            w[addr] = val;
            PollWriteAny(w);
        }

        #endregion

        #region ModBus functions

        #region Read coils

        /// <summary>
        /// Reads one coil by its user-facing number and returns the first unpacked value.
        /// </summary>
        public ushort ReadCoil(int nCoilAdd)
        {
            return (ReadCoils(nCoilAdd, 1))[0];
        }

        /// <summary>
        /// Reads coils in blocks of up to 128 coils (up to 16 data bytes per reply) and packs them into
        /// ceil(count/8) bytes before unpacking. For example, count 300 gives 3 requests and a
        /// 38-byte buffer.
        /// </summary>
        public ushort[] ReadAllCoils(int addr, int count)
        {
            try
            {
                byte[] SerRespBuf = new byte[0];
                List<byte> ModbusRespBuf = new List<byte>();
                List<byte> ModbusReqBuf;
                // Coil 1 becomes wire address 0.
                addr += _nCoilAddAdj;

                if (count <= 0)
                    throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");

                // Checked after the -1 adjustment, so coil 0 is rejected and coil 65536 is the
                // highest accepted.
                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");

                int numIterations = count / 128;
                if (count % 128 != 0)
                {
                    numIterations++;
                }

                int dataArrayOffset = 0;
                int returnArraySize = count / 8;
                if (count % 8 != 0)
                {
                    returnArraySize++;
                }
                SerRespBuf = new byte[returnArraySize];

                for (int i = 0; i < numIterations; i++)
                {
                    // Each request asks for 128 coils from the current address, or for the
                    // remainder on the last pass.
                    ModbusReqBuf = new List<byte>();
                    //ModbusReqBuf[0]
                    ModbusReqBuf.Add(_FuncReadCoils);

                    //ModbusReqBuf[1:2]
                    ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)(addr)));

                    //ModbusReqBuf[3:4]
                    ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)Math.Min(128, count - (i * 128))));

                    byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());
                    SerialConnection.WriteToPort(forAscii);

                    byte[] SerialBuf = SerialConnection.ReadFromPort();
                    byte[] retbuf = null;
                    

                    retbuf = ConvertFromAscii(SerialBuf);
                    #region Error check
                    // A reply function byte above 128 marks an exception response; its next byte
                    // is the exception code, which is passed to ModBusException.
                    if (retbuf[0] > 128)  //If negative response
                        throw new ModBusException(retbuf[1]);
                    #endregion

                    for (int j = 0; j < retbuf.Length; j++)
                    {
                        ModbusRespBuf.Add(retbuf[j]);
                    }
                    //addr starting address
                    //so next time around, start with coil count
                    addr += 128;

                    // Skips the function code and byte count and appends the packed coil bytes
                    // where the previous block ended. A reply carrying more data bytes than
                    // SerRespBuf has room for makes ConstrainedCopy throw ArgumentException.
                    System.Array.ConstrainedCopy(ModbusRespBuf.ToArray(), 2,
                        SerRespBuf, dataArrayOffset,
                        ModbusRespBuf.ToArray().Length - 2);

                    // Advances by the number of data bytes actually received, not by a fixed 16.
                    dataArrayOffset = (ModbusRespBuf.ToArray().Length - 2) + dataArrayOffset;
                    ModbusRespBuf = new List<byte>();
                }

                // Unpacks the collected bytes into coil values, passing count as the number
                // wanted.
                ushort[] o = Helper.ConvertCoils(SerRespBuf, count);
                
                return o;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Reads count coils in one request without splitting, unlike ReadAllCoils. The result
        /// comes from Helper.ConvertCoils over the reply's data bytes.
        /// </summary>
        public ushort[] ReadCoils(int addr, int count)
        {
            try
            {

                byte[] SerRespBuf = new byte[0];
                addr += _nCoilAddAdj;

                if (count <= 0)
                    throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");

                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");

                List<byte> ModbusReqBuf = new List<byte>();
                //ModbusReqBuf[0]
                ModbusReqBuf.Add(_FuncReadCoils);

                //ModbusReqBuf[1:2]
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));

                //ModbusReqBuf[3:4]
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));

                byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());
                SerialConnection.WriteToPort(forAscii);

                byte[] SerialBuf = SerialConnection.ReadFromPort();

                byte[] retbuf = null;
                retbuf = ConvertFromAscii(SerialBuf);

                if (retbuf[0] > 128)  //If negative response
                    throw new ModBusException(retbuf[1]);

                // Drops the function code and byte count, leaving only the packed coil bytes. A
                // one-byte reply makes this length negative and throws.
                SerRespBuf = new byte[retbuf.Length - 2];

                System.Array.ConstrainedCopy(retbuf, 2, SerRespBuf, 0, SerRespBuf.Length);
                return Helper.ConvertCoils(SerRespBuf, count);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        #endregion

        #region Set coil(s)

        /// <summary>
        /// Writes a single coil with function 5 using only coils[0]. A value of 1 sends 0xFF 0x00
        /// (on), and any other value sends 0x00 0x00. Returns 1 whenever the reply is not an
        /// exception response; the echoed address and value are not compared.
        /// </summary>
        public int SetCoil(int addr, ushort[] coils)
        {
            try
            {
                int retValue = 0;
                addr += _nCoilAddAdj;

                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");

                List<byte> ModbusReqBuf = new List<byte>();
                ModbusReqBuf.Add(_FuncWriteCoil);
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
                if (coils[0] == 1)
                {
                    ModbusReqBuf.AddRange(new byte[] { 0xff, 0 });
                }
                else if (coils[0] == 0)
                {
                    ModbusReqBuf.AddRange(new byte[] { 0, 0 });
                }
                else
                {
                    ModbusReqBuf.AddRange(new byte[] { 0, 0 });
                }

                byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());
                SerialConnection.WriteToPort(forAscii);
                
                byte[] SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;
                retbuf = ConvertFromAscii(SerialBuf);

                if (retbuf[0] > 128)  //If negative response
                    throw new ModBusException(retbuf[1]);

                retValue = 1;
                return retValue;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Writes coils.Length coils with function 15: start address, quantity, byte count and the
        /// packed bytes from Helper.ConvertToCoils. Returns the quantity the device echoes and
        /// throws IOException if it differs from the number sent.
        /// </summary>
        public int SetCoils(int addr, ushort[] coils)
        {
            try
            {
                int retValue = 0;

                int count = coils.Length;
                // Packing runs before the count check, so an empty array reaches
                // Helper.ConvertToCoils before ArgumentOutOfRangeException is thrown.
                byte[] bytecoils = Helper.ConvertToCoils(coils);
                addr += _nCoilAddAdj;

                if (count <= 0)
                    throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");

                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");

                List<byte> ModbusReqBuf = new List<byte>();
                ModbusReqBuf.Add(_FuncWriteCoils);
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));
                ModbusReqBuf.Add((byte)bytecoils.Length);
                ModbusReqBuf.AddRange(bytecoils);

                byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());
                SerialConnection.WriteToPort(forAscii);
                byte[] SerialBuf = SerialConnection.ReadFromPort();

                byte[] retbuf = ConvertFromAscii(SerialBuf);

                if (retbuf[0] > 128)  //If negative response
                    throw new ModBusException(retbuf[1]);
                // The reply echoes function, address and quantity; retbuf[4] is the second byte of
                // the quantity field.
                retValue = retbuf[4];

                if (retValue != count)
                    throw new IOException("Server set fewer than the requested number of coils");

                return retValue;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        #endregion

        #region Read register

        /// <summary>
        /// Reads one register, using the same address rules as ReadRegisters.
        /// </summary>
        public ushort ReadRegister(int addr)
        {
            ushort retValue = 0;
            retValue = (ReadRegisters(addr, 1))[0];
            return retValue;
        }

        public ushort[] ReadRegisters(int addr, int count)
        {
            try
            {
                // Allocated before the count check, so a negative count throws OverflowException
                // here instead of the ArgumentOutOfRangeException below.
                ushort[] retValue = new ushort[count];

                // For example, 40101 becomes 100, and 400101 also becomes 100.
                if (addr > 400000)
                    addr += _ExtraRegAdjust;
                else
                    addr += _nRegAddAdj;

                if (count <= 0)
                    throw new ArgumentOutOfRangeException("count",
                        "Count must be a positive integer");

                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");

                // A count of 300 gives 300/122 = 2, plus 1 for the remainder of 56, so three
                // requests of 122, 122 and 56 registers.
                int numIterations = count / 122;
                if (count % 122 != 0)
                {
                    numIterations++;
                }

                int dataArrayOffset = 0;

                // dataArrayOffset counts the requests already made, so numIterations -
                // dataArrayOffset is the number still to send, this one included.
                for (int iteration = 0; iteration < numIterations; iteration++)
                {
                    List<byte> ModbusReqBuf = new List<byte>() ;

                    int messageRegCountForSize = 0;
                    ModbusReqBuf.Add(_FuncReadRegs);

                    //ModbusReqBuf[1:2]
                    ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)(addr)));

                    //ModbusReqBuf[3:4]
                    if (numIterations - dataArrayOffset <= 1)
                    {
                        // Last request: asks only for what is left, which is 300 - 2 * 122 = 56 in
                        // the example.
                        ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)(count - (dataArrayOffset * 122))));
                        messageRegCountForSize = (count - (dataArrayOffset * 122));
                    }
                    else
                    {
                        ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2(122));
                        messageRegCountForSize = 122;
                    }
                    // The next request starts 122 registers further on. This runs before sending,
                    // so it also happens on the last pass, where it has no effect.
                    addr += 122;
                    dataArrayOffset++;

                    byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());

                    byte[] SerialBuf = null;
                    byte[] SerRespBuf;
                    SerialConnection.WriteToPort(forAscii);
                    SerialBuf = SerialConnection.ReadFromPort();

                    SerRespBuf = ConvertFromAscii(SerialBuf);

                    if (SerRespBuf[0] > 128)  //If negative response
                        throw new ModBusException(SerRespBuf[1]);
                    //check framing

                    if (SerRespBuf.Length < 4)
                        throw new IOException("Server responded with a truncated message");

                    //parse out the real values
                    byte[] respVal = new byte[2];

                    // Register values start at index 2, after the function code and byte count,
                    // two bytes each, decoded by Helper.CvtByte2ToUInt16. A reply with fewer
                    // values than requested throws IndexOutOfRangeException. Results go to
                    // position i + iteration * 122, so the second request fills from 122 onward.
                    for (int i = 0; i < messageRegCountForSize; i++)
                    {
                        respVal[0] = SerRespBuf[2 + (i * 2)];
                        respVal[1] = SerRespBuf[2 + (i * 2) + 1];
                        retValue[i+(iteration*122)] = Helper.CvtByte2ToUInt16(respVal);
                    }
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        #endregion

        #region Set Register, Coil to Zero, or to On

        /// <summary>
        /// Writes one register with function 6 and returns 1 when the device echoes the value
        /// bytes, or 0 when it echoes different ones. Accepts both 4xxxx and 4xxxxx numbering, like
        /// ReadRegisters.
        /// </summary>
        public int SetRegister(int addr, ushort reg)
        {
            try
            {
                int retValue = 0;

                if (addr > 400000)
                    addr += _ExtraRegAdjust;
                else
                    addr += _nRegAddAdj;

                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");
                List<byte> ModbusReqBuf = new List<byte>();
                //ModbusReqBuf[0]
                ModbusReqBuf.Add(_FuncWriteReg);
                //ModbusReqBuf[1:2]
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)(addr)));

                //ModbusReqBuf[3:4]
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2(reg));

                byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());

                SerialConnection.WriteToPort(forAscii);
                byte[] SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;

                retbuf = ConvertFromAscii(SerialBuf);

                if (retbuf[0] > 128)  //If negative response
                    throw new ModBusException(retbuf[1]);

                // ModbusReqBuf[3] and [4] are the value bytes; the echoed address bytes are not
                // compared.
                if (retbuf[3] == ModbusReqBuf[3] && retbuf[4] == ModbusReqBuf[4])
                    retValue++;

                return retValue;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }
        /// <summary>
        /// Same as SetRegister but with the device-specific code 0x4E and only 4xxxx numbering. For
        /// example, 400001 would become 360000 and fail the range check.
        /// </summary>
        public int SetParamRegister(int addr, ushort reg)
        {
            try
            {
                int retValue = 0;

                addr += _nRegAddAdj;

                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");
                List<byte> ModbusReqBuf = new List<byte>();
                //ModbusReqBuf[0]
                ModbusReqBuf.Add(_FuncWriteParamReg);
                //ModbusReqBuf[1:2]
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)(addr)));

                //ModbusReqBuf[3:4]
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2(reg));

                byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());

                SerialConnection.WriteToPort(forAscii);
                byte[] SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;
                retbuf = ConvertFromAscii(SerialBuf);

                if (retbuf[0] > 128)  //If negative response
                    throw new ModBusException(retbuf[1]);

                if ((retbuf[3] == ModbusReqBuf[3]) && (retbuf[4] == ModbusReqBuf[4]))
                    retValue++;

                return retValue;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Same frame and value rule as SetCoil, sent with the device-specific code 0x4F. Returns 1
        /// unless the reply is an exception response.
        /// </summary>
        public int SetParamCoil(int addr, ushort[] coils)
        {
            try
            {
                int retValue = 0;
                addr += _nCoilAddAdj;

                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");

                List<byte> ModbusReqBuf = new List<byte>();
                ModbusReqBuf.Add(_FuncWriteParamCoil);
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
                if (coils[0] == 1)
                    ModbusReqBuf.AddRange(new byte[] { 0xff, 0 });
                else if (coils[0] == 0)
                    ModbusReqBuf.AddRange(new byte[] { 0, 0 });
                else
                    ModbusReqBuf.AddRange(new byte[] { 0, 0 });

                byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());
                SerialConnection.WriteToPort(forAscii);

                byte[] SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;

                retbuf = ConvertFromAscii(SerialBuf);

                if (retbuf[0] > 128)  //If negative response
                    throw new ModBusException(retbuf[1]);

                retValue = 1;
                return retValue;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }
        #endregion

        #region Write registers

        /// <summary>
        /// Writes all of regs in one function-16 request, with no splitting and only 4xxxx
        /// numbering. Returns quietly when the reply's first five bytes match the request and
        /// otherwise throws IOException.
        /// </summary>
        public void SetRegisters(int addr, ushort[] regs)
        {
            try
            {
                int count = regs.Length;
                addr += _nRegAddAdj;

                if (addr < _nMinAdd || addr > _nMaxAdd)
                    throw new ArgumentOutOfRangeException("addr",
                        "Address must be a within the legal range for ModBus addresses");

                List<byte> ModbusReqBuf = new List<byte>();
                ModbusReqBuf.Add(_FuncWriteRegs);
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
                ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));
                // Byte count field at two bytes per register, so 10 registers give 20.
                ModbusReqBuf.Add((byte)(count * 2));

                foreach (ushort i in regs)
                {
                    ModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2(i));
                }

                byte[] forAscii = FmtIntoAscii(ModbusReqBuf.ToArray());
                SerialConnection.WriteToPort(forAscii);

                byte[] SerialBuf = SerialConnection.ReadFromPort();
                byte[] retbuf = null;

                retbuf = ConvertFromAscii(SerialBuf);

                if (retbuf[0] > 128)  //If negative response
                    throw new ModBusException(retbuf[1]);

                // Compares the function code, address and quantity. The request goes on to carry
                // the byte count and values while the reply ends after the quantity, so these five
                // bytes are the only ones that line up.
                for (int i = 0; i < 5; i++)
                {
                    if (retbuf[i] != ModbusReqBuf[i])
                        throw new IOException("Server returned unexpected response");
                }
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        #endregion

        #endregion
    }
}
