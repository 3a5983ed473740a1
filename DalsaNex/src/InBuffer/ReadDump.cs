/*
 * Writes and reads text dumps of fifteen device memory buffers, each buffer as uppercase hex and
 * each one preceded by a ':'. WriteDump saves the bare dump; WriteDumpwBWMM puts a header of
 * "/tag/value" lines in front of it, taken from the item definition and the node. ReadDumpwBWMM
 * asks for a file and passes it to ProcessDump, which reads /BWMaj/ and /MMVer/ from the header.
 * SeparateDump then cuts the fields back into arrays in the order PrepareDump wrote them, and
 * returns the item definition built for those two numbers.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using DalsaNex;
using BelviLia;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Controls;

namespace DalsaNex.InBuffer {
    public static class ReadDump {

        /// <summary>
        /// Saves the buffers as one line of ':'-separated hex, with no version header; ProcessDump
        /// can still read such a file, but it then finds neither /BWMaj/ nor /MMVer/ and uses 0 for
        /// both.
        /// </summary>
        public static void WriteDump(byte[] configData, byte[] blockwareName, byte[] blockSequence,
                                                     byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive,byte[] analogRetentiveVolatile,
                                                     byte[] inputConnections, byte[] modbusRegisters, byte[] modbusCoils, byte[] AnalogBroadcastList, byte[] DiscreteBroadcastList,
                                                     byte[] RemoteAnalogStart, byte[] RemoteDiscreteStart, byte[] SystemParameters) {

            SaveFileDialog sFD = new SaveFileDialog();
            sFD.Filter = "Files (*.eep)|*.eep|All Files (*.*)|*.*";

            // ShowDialog returns a nullable bool, which is true only when the user confirms a
            // file; on cancel nothing is written.
            if (sFD.ShowDialog() == true) {

                try {
                    string ToWrite = PrepareDump(configData, blockwareName, blockSequence, discreteRetentive, discreteRetentiveVolatile, analogRetentive, analogRetentiveVolatile , inputConnections,
                                                 modbusRegisters, modbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);

                    // WriteAllText creates or overwrites the chosen file.
                    System.IO.File.WriteAllText(sFD.FileName, ToWrite, Encoding.UTF8);
                }
                catch (Exception err) {
                    // Any failure while building or writing the dump is shown to the user and not
                    // rethrown: the stack trace is the message text and the exception message is
                    // the caption.
                    MessageBox.Show(err.StackTrace, err.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Same dump as WriteDump, with a header in front of it that names the versions of thisDef
        /// and the compare fields of thisNode, so that ProcessDump can pick the matching item
        /// definition and memory map when the file is read back.
        /// </summary>
        public static void WriteDumpwBWMM(string readFW, Node thisNode, MIRINIAItemDef thisDef, byte[] configData, byte[] blockwareName, byte[] blockSequence,
                                             byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile,
                                             byte[] inputConnections, byte[] modbusRegisters, byte[] modbusCoils, byte[] AnalogBroadcastList, byte[] DiscreteBroadcastList,
                                             byte[] RemoteAnalogStart, byte[] RemoteDiscreteStart, byte[] SystemParameters) {

            SaveFileDialog sFD = new SaveFileDialog();
            sFD.Filter = "Files (*.pfscr)|*.pfscr|All Files (*.*)|*.*";

            if (sFD.ShowDialog() == true) {

                try {
                    string ToWrite = PrepareDump(configData, blockwareName, blockSequence, discreteRetentive, discreteRetentiveVolatile, analogRetentive, analogRetentiveVolatile, inputConnections,
                                                 modbusRegisters, modbusCoils, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);
                    // Ten header lines, each of them "/tag/value" and a newline, come before the
                    // first ':'. ProcessDump takes everything before the first ':' as the header,
                    // so none of these values may contain a ':'; of them, only /BWMaj/ and /MMVer/
                    // are read back.
                    ToWrite = "/FWMaj/" + thisDef.FIRMWARE_MAJOR_VERSION + "\n/FWMin/" + thisDef.FIRMWARE_MINOR_VERSION + "\n/BWMaj/" + thisDef.BLOCKWARE_MAJOR_VERSION + "\n/BWMin/" + thisDef.BLOCKWARE_MINOR_VERSION + "\n/HWVer/" + thisDef.HARDWARE_VERSION + "\n/MMVer/" + thisDef.MEMORY_MAP_VERSION + "\n/ProCo/" + thisNode.compProductCode + "\n/NumNo/" + thisNode.compNumberofNodes + "\n/GloID/" + thisNode.compGlobalID + "\n/NoNum/" + thisNode.compNodeNumber + "\n" + ToWrite;

                    // When readFW is given, the dump goes to a sibling file and the name chosen in
                    // the dialog is not written at all.
                    if (readFW != null) {
                        // Every '.' in the file name becomes "." + readFW + "."; for example
                        // "plant.pfscr" with readFW "A" becomes "plant.A.pfscr".
                        string fwFileName = Path.Combine(Path.GetDirectoryName(sFD.FileName), Path.GetFileName(sFD.FileName).Replace(".", "." + readFW + "."));
                        System.IO.File.WriteAllText(fwFileName, ToWrite, Encoding.UTF8);
                    }
                    else {
                        System.IO.File.WriteAllText(sFD.FileName, ToWrite, Encoding.UTF8);
                    }
                }
                catch (Exception err) {
                    MessageBox.Show(err.StackTrace, err.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Asks for a .pfscr file and fills all fifteen buffers from it. Exceptions thrown by
        /// ProcessDump are not caught here and reach the caller.
        /// </summary>
        public static MIRINIAItemDef ReadDumpwBWMM(out byte[] ConfigData, out byte[] BlockwareName, out byte[] BlockSequence,
                                                out byte[] DiscreteRetentive, out byte[] DiscreteRetentiveVolatile, out byte[] AnalogRetentive, out byte[] AnalogRetentiveVolatile,
                                                out byte[] InputConnections, out byte[] ModbusRegisters, out byte[] ModbusCoils, out byte[] AnalogBroadcastList, out byte[] DiscreteBroadcastList,
                                                out byte[] RemoteAnalogStart, out byte[] RemoteDiscreteStart, out byte[] SystemParameters) {
            MIRINIAItemDef fid;

            OpenFileDialog oFD = new OpenFileDialog();
            oFD.Filter = "Files (*.pfscr)|*.pfscr|All Files (*.*)|*.*";


            if (oFD.ShowDialog() == true) {//File Selected                            
                fid = ProcessDump(oFD.FileName, out ConfigData, out BlockwareName, out BlockSequence, out DiscreteRetentive, out DiscreteRetentiveVolatile, out AnalogRetentive, out AnalogRetentiveVolatile,
                                       out InputConnections, out ModbusRegisters, out ModbusCoils, out AnalogBroadcastList, out DiscreteBroadcastList, out RemoteAnalogStart,
                                       out RemoteDiscreteStart, out SystemParameters);
            }
            else {//Aborted
                // Cancelled: every buffer is a one-byte array and null is returned, so callers
                // tell a cancelled read apart by the null item definition.
                ConfigData = new byte[1];
                BlockwareName = new byte[1];
                BlockSequence = new byte[1];
                DiscreteRetentive = new byte[1];
                DiscreteRetentiveVolatile = new byte[1];
                AnalogRetentive = new byte[1];
                AnalogRetentiveVolatile = new byte[1];
                InputConnections = new byte[1];
                ModbusRegisters = new byte[1];
                ModbusCoils = new byte[1];
                AnalogBroadcastList = new byte[1];
                DiscreteBroadcastList = new byte[1];
                RemoteAnalogStart = new byte[1];
                RemoteDiscreteStart = new byte[1];
                SystemParameters = new byte[1];
                fid = null;
            }
            return fid;
        }

        /// <summary>
        /// Builds the same fifteen buffers in the same order as PrepareDump, but puts a label line
        /// such as "ConfigData :" before each hex string in place of the ':' separator.
        /// </summary>
        private static string PrepareReadableDump(byte[] byteBuff, byte[] bnamebuff, byte[] funSeqBuff, byte[] disret, byte[] DiReVo, byte[] anaret, byte[] AnReVo, byte[] inpConn,
                                        byte[] modRefbuff, byte[] modCoilbuff, byte[] AnBrList, byte[] DiBrList, byte[] ReAnSt, byte[] ReDiSt, byte[] SysParam) {
            string ToWrite = "";
            ToWrite += "BlockwareName :\n";
            ToWrite += ByteArrayToString(bnamebuff);
            ToWrite += "\n";


            ToWrite += "ConfigData :\n";
            ToWrite += ByteArrayToString(byteBuff);
            ToWrite += "FunctionSequence :\n";
            ToWrite += ByteArrayToString(funSeqBuff);
            ToWrite += "AnalogRetentive :\n";
            ToWrite += ByteArrayToString(anaret);
            ToWrite += "DiscreteRetentive :\n";
            ToWrite += ByteArrayToString(disret);
            ToWrite += "AnalogRetentiveVolatile :\n";
            ToWrite += ByteArrayToString(AnReVo);
            ToWrite += "DiscreteRetentiveVolatile :\n";
            ToWrite += ByteArrayToString(DiReVo);
            ToWrite += "RemoteAnalogStart :\n";
            ToWrite += ByteArrayToString(ReAnSt);
            ToWrite += "RemoteDiscreteStart :\n";
            ToWrite += ByteArrayToString(ReDiSt);
            ToWrite += "AnalogBroadcastList :\n";
            ToWrite += ByteArrayToString(AnBrList);
            ToWrite += "DiscreteBroadcastList :\n";
            ToWrite += ByteArrayToString(DiBrList);
            ToWrite += "SystemParameters :\n";
            ToWrite += ByteArrayToString(SysParam);
            ToWrite += "InputConnections :\n";
            ToWrite += ByteArrayToString(inpConn);
            ToWrite += "ModbusRegisters :\n";
            ToWrite += ByteArrayToString(modRefbuff);
            ToWrite += "ModbusCoils :\n";
            ToWrite += ByteArrayToString(modCoilbuff);

            return ToWrite;
        }

        /// <summary>
        /// The order of the fields in the output is not the order of the parameters, and
        /// SeparateDump reads them back in exactly this order, so a change here has to be made
        /// there too. Because every field starts with ':', the result itself starts with ':'.
        /// </summary>
        private static string PrepareDump(byte[] byteBuff, byte[] bnamebuff, byte[] funSeqBuff, byte[] disret, byte[] DiReVo, byte[] anaret, byte[] AnReVo, byte[] inpConn,
                                        byte[] modRefbuff, byte[] modCoilbuff, byte[] AnBrList, byte[] DiBrList, byte[] ReAnSt, byte[] ReDiSt, byte[] SysParam) {
            string ToWrite = "";

            ToWrite += ":"; ToWrite += ByteArrayToString(bnamebuff);
            ToWrite += ":"; ToWrite += ByteArrayToString(byteBuff);
            ToWrite += ":"; ToWrite += ByteArrayToString(funSeqBuff);
            ToWrite += ":"; ToWrite += ByteArrayToString(anaret);
            ToWrite += ":"; ToWrite += ByteArrayToString(disret);
            ToWrite += ":"; ToWrite += ByteArrayToString(AnReVo);
            ToWrite += ":"; ToWrite += ByteArrayToString(DiReVo);
            ToWrite += ":"; ToWrite += ByteArrayToString(ReAnSt);
            ToWrite += ":"; ToWrite += ByteArrayToString(ReDiSt);
            ToWrite += ":"; ToWrite += ByteArrayToString(AnBrList);
            ToWrite += ":"; ToWrite += ByteArrayToString(DiBrList);
            ToWrite += ":"; ToWrite += ByteArrayToString(SysParam);
            ToWrite += ":"; ToWrite += ByteArrayToString(inpConn);
            ToWrite += ":"; ToWrite += ByteArrayToString(modRefbuff);
            ToWrite += ":"; ToWrite += ByteArrayToString(modCoilbuff);
            return ToWrite;
        }

        /// <summary>
        /// Two uppercase hex digits per byte with no separator; for example {0x0A, 0xFF} gives
        /// "0AFF", and an empty array gives "".
        /// </summary>
        public static string ByteArrayToString(byte[] ba) {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }


        /// <summary>
        /// Inverse of ByteArrayToString: "0AFF" gives {10, 255}. The input must have an even length
        /// and hold only hex digits; otherwise Substring or Convert.ToByte throws.
        /// </summary>
        public static Byte[] StringToByteArray(String hex) {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Reads a dump file written by WriteDumpwBWMM (or by WriteDump, which has no header) and
        /// returns the item definition that SeparateDump builds from the header's versions.
        /// </summary>
        public static MIRINIAItemDef ProcessDump(string filename, out byte[] ConfigData, out byte[] BlockwareName, out byte[] BlockSequence, out byte[] DiscreteRetentive,
                                            out byte[] DiscreteRetentiveVolatile, out byte[] AnalogRetentive, out byte[] AnalogRetentiveVolatile, out byte[] InputConnections,
                                            out byte[] ModbusRegisters, out byte[] ModbusCoils, out byte[] AnalogBroadcastList, out byte[] DiscreteBroadcastList,
                                            out byte[] RemoteAnalogStart, out byte[] RemoteDiscreteStart, out byte[] SystemParameters) {
            MIRINIAItemDef fid;

            // Out parameters must be assigned on every path, so all of them get placeholders
            // before SeparateDump replaces them.
            ConfigData = new byte[1];
            BlockwareName = new byte[1];
            BlockSequence = new byte[1];
            DiscreteRetentive = new byte[1];
            DiscreteRetentiveVolatile = new byte[1];
            AnalogRetentive = new byte[1];
            AnalogRetentiveVolatile = new byte[1];
            InputConnections = new byte[1];
            ModbusRegisters = new byte[1];
            ModbusCoils = new byte[1];
            AnalogBroadcastList = new byte[1];
            DiscreteBroadcastList = new byte[1];
            RemoteAnalogStart = new byte[1];
            RemoteDiscreteStart = new byte[1];
            SystemParameters = new byte[1];


            int BWVersion = 0;
            int MMVersion = 0;

            //Open the file 
            string readContent = File.ReadAllText(filename, Encoding.UTF8);
            // The file must contain at least one ':'; with none, IndexOf returns -1 and Substring
            // throws.
            int placeholderIndex = readContent.IndexOf(':');
            string readContentHeader = readContent.Substring(0, placeholderIndex);
            // readContent2 keeps the first ':', which SeparateDump then skips as an empty leading
            // field.
            string readContent2 = readContent.Substring(placeholderIndex, (readContent.Length - placeholderIndex));
            string[] headerContents = readContentHeader.Split('\n');
            // A header line counts only if it holds the tag, and the tag's length is cut from the
            // start of the line, so the value must follow the tag directly; the trailing empty
            // line after the last newline matches neither tag. A value outside the Int16 range
            // throws.
            foreach (string hc in headerContents) {
                if (hc.Contains("/BWMaj/")) {
                    string tempholdermaj = hc.Remove(0, "/BWMaj/".Length);
                    BWVersion = Convert.ToInt16(tempholdermaj);
                }
                if (hc.Contains("/MMVer/")) {
                    string tempholdermem = hc.Remove(0, "/MMVer/".Length);
                    MMVersion = Convert.ToInt16(tempholdermem);
                }
            }

            fid = SeparateDump(readContent2, BWVersion, MMVersion, out ConfigData, out BlockwareName, out BlockSequence, out DiscreteRetentive, out DiscreteRetentiveVolatile, out AnalogRetentive, out AnalogRetentiveVolatile,
                                       out InputConnections, out ModbusRegisters, out ModbusCoils, out AnalogBroadcastList, out DiscreteBroadcastList, out RemoteAnalogStart,
                                       out RemoteDiscreteStart, out SystemParameters);

            return fid;
        }

        /// <summary>
        /// Expects the dump to start with ':' (or with header text ending in one), then fifteen
        /// ':'-separated hex fields. The last field, ModbusCoils, runs to the end of the string.
        /// </summary>
        public static MIRINIAItemDef SeparateDump(string dump, int BWVersion, int MMVersion, out byte[] ConfigData, out byte[] BlockwareName, out byte[] BlockSequence,
                                                out byte[] DiscreteRetentive, out byte[] DiscreteRetentiveVolatile, out byte[] AnalogRetentive, out byte[] AnalogRetentiveVolatile,
                                                out byte[] InputConnections, out byte[] ModbusRegisters, out byte[] ModbusCoils, out byte[] AnalogBroadcastList, out byte[] DiscreteBroadcastList,
                                                out byte[] RemoteAnalogStart, out byte[] RemoteDiscreteStart, out byte[] SystemParameters) {
            // The plain definition for BWVersion is used only to build the memory modifier;
            // getAvailableMaps is called before GetMemMap(MMVersion) picks the map.
            MIRINIAItemDef thisItemDef = MIRINIAItemDef.GetItemDef(BWVersion);
            MIRINIAMemModifier fxm = new MIRINIAMemModifier(thisItemDef);
            fxm.getAvailableMaps();
            MIRINIAMemoryMap thisMemMap = fxm.GetMemMap(MMVersion);

            // Only this definition, adjusted to the chosen map, is returned.
            MIRINIAItemDef thisModItemDef = MIRINIAItemDef.GetMemAdjustedItemDef(BWVersion, thisMemMap);


            int index = dump.IndexOf(':');
            //Zero line has empty content ending in ":", no data here, read from the 1st line
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            // Each step below cuts off the text up to the next ':' as one field and keeps what
            // follows it; a missing ':' gives -1 and Substring throws, so a dump with fewer fields
            // fails here.
            index = dump.IndexOf(':');
            BlockwareName = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            ConfigData = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            BlockSequence = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            AnalogRetentive = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            DiscreteRetentive = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            AnalogRetentiveVolatile = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            DiscreteRetentiveVolatile = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            RemoteAnalogStart = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            RemoteDiscreteStart = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            AnalogBroadcastList = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            DiscreteBroadcastList = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            index = dump.IndexOf(':');
            SystemParameters = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));


            index = dump.IndexOf(':');
            InputConnections = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));



            index = dump.IndexOf(':');
            ModbusRegisters = StringToByteArray(dump.Substring(0, index));
            dump = dump.Substring(index + 1, (dump.Length - (index + 1)));

            // No separator follows the last field, so it takes the whole remainder; a trailing
            // newline in the file would reach StringToByteArray as part of it.
            ModbusCoils = StringToByteArray(dump.Substring(0, dump.Length));
            return thisModItemDef;
        }
    }
}
