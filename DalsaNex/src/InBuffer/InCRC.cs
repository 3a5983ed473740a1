/*
 * Checks a configuration that was read back as byte sections against CRCs computed from those same
 * sections. compareCRC first calls breakdownConfigDataCRC, which pulls each stored 16-bit word out
 * of the config info block using the names in thisSet.CONFIG_INFO_FORMAT. CalculateCRC then
 * computes a CRCrev16 value per section into the calc fields, and findconfigInfoCRC rebuilds the
 * whole info block and computes that block's own CRC. The read and calc fields are static and
 * shared. The breakdown must therefore run first, because findconfigInfoCRC copies the node count,
 * node number and global ID from the read fields. Each section pair that differs shows a dialog
 * and makes the result false.
 */
using BelviLia;
using System.Windows;


namespace DalsaNex.InBuffer
{
    /// <summary>
    /// Static, so every caller shares one set of read and calc fields, and a second check started
    /// before the first finishes would overwrite its values.
    /// </summary>
    static class InCRC
    {
        /// <summary>
        /// Values pulled from the config info block by breakdownConfigDataCRC, one per format name.
        /// They are never reset, so a name missing from CONFIG_INFO_FORMAT leaves the value from an
        /// earlier call, or 0 on the first call.
        /// </summary>
        private static ushort readNumberofNodes = 0;
        private static ushort readGlobalID = 0;
        private static ushort readNodeNumber = 0;
        private static ushort readConfigCRC = 0;
        private static ushort readConfigBlockwareVersion = 0;
        private static ushort readnameCRC = 0;
        private static ushort readblockSeqCRC = 0;
        private static ushort readmodbusRegCRC = 0;
        private static ushort readmodbusCoilCRC = 0;
        private static ushort readanaRetCRC = 0;
        private static ushort readanaRetVoCRC = 0;
        private static ushort readdisRetCRC = 0;
        private static ushort readdisRetVoCRC = 0;
        private static ushort readinConCRC = 0;
        private static ushort readSysParCRC = 0;
        private static ushort readAnaBrCRC = 0;
        private static ushort readDisBrCRC = 0;
        private static ushort readRemAnStCRC = 0;
        private static ushort readRemDiStCRC = 0;

        /// <summary>
        /// CRCs computed by CalculateCRC from the section arrays, plus calcConfigCRC, which
        /// findconfigInfoCRC computes over the rebuilt info block. compareCRC checks the section
        /// CRCs against their matching read fields.
        /// </summary>
        private static ushort calcConfigCRC = 0;
        private static ushort calcConfigBlockwareVersion = 0;
        private static ushort calcnameCRC = 0;
        private static ushort calcblockSeqCRC = 0;
        private static ushort calcmodbusRegCRC = 0;
        private static ushort calcmodbusCoilCRC = 0;
        private static ushort calcanaRetCRC = 0;
        private static ushort calcanaRetVoCRC = 0;
        private static ushort calcdisRetCRC = 0;
        private static ushort calcdisRetVoCRC = 0;
        private static ushort calcinConCRC = 0;
        private static ushort calcSysParCRC = 0;
        private static ushort calcAnaBrCRC = 0;
        private static ushort calcDisBrCRC = 0;
        private static ushort calcRemAnStCRC = 0;
        private static ushort calcRemDiStCRC = 0;



        /// <summary>
        /// Returns true only when all twelve compared section CRCs match. Every check runs even
        /// after a failure, so the user sees one dialog per mismatching section and the caller gets
        /// a single false.
        /// </summary>
        public static bool compareCRC(
            byte[] configData,
            byte[] blockwareName,
            byte[] blockSequence,
            byte[] discreteRetentive,
            byte[] discreteRetentiveVolatile,
            byte[] analogRetentive,
            byte[] analogRetentiveVolatile,
            byte[] inputConnections,
            byte[] modbusRegisters,
            byte[] modbusCoils,
            byte[] AnalogBroadcastList,
            byte[] DiscreteBroadcastList,
            byte[] RemoteAnalogStart,
            byte[] RemoteDiscreteStart,
            byte[] SystemParameters,
            MIRINIAItemDef thisSet)
        {
            bool result = true;

            // Must come before CalculateCRC, because findconfigInfoCRC reads readNumberofNodes,
            // readNodeNumber and readGlobalID, which this call fills in.
            breakdownConfigDataCRC(configData, thisSet);
            // One CRC16 instance is passed down and used for every section and for the info block.
            BelviLia.CRC16 calculatedCRC = new BelviLia.CRC16();
            // Arguments are positional. SystemParameters comes after modbusCoils here because
            // CalculateCRC's signature puts it there, unlike this method's own parameter list.
            CalculateCRC(blockwareName,
                         blockSequence,
                         discreteRetentive,
                         discreteRetentiveVolatile,
                         analogRetentive,
                         analogRetentiveVolatile,
                         inputConnections,
                         modbusRegisters,
                         modbusCoils,
                         SystemParameters,
                         AnalogBroadcastList,
                         DiscreteBroadcastList,
                         RemoteAnalogStart,
                         RemoteDiscreteStart,
                         calculatedCRC,
                         thisSet);

            // The comparisons are independent and none returns early, so result can only move from
            // true to false.
            if (readnameCRC != calcnameCRC)
            {
                // MessageBox.Show is modal, so each mismatch blocks until the user presses OK
                // before the next comparison runs.
                MessageBox.Show("Blockware Name CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readblockSeqCRC != calcblockSeqCRC)
            {
                MessageBox.Show("Blockware Sequence CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readmodbusRegCRC != calcmodbusRegCRC)
            {
                MessageBox.Show("Modbus Register CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readmodbusCoilCRC != calcmodbusCoilCRC)
            {
                MessageBox.Show("Modbus Coils CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readanaRetCRC != calcanaRetCRC)
            {
                MessageBox.Show("Analog Retentive Value CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readdisRetCRC != calcdisRetCRC)
            {
                MessageBox.Show("Discrete Retentive Value CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readinConCRC != calcinConCRC)
            {
                MessageBox.Show("Input Connection CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readSysParCRC != calcSysParCRC)
            {
                MessageBox.Show("System Parameter CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readAnaBrCRC != calcAnaBrCRC)
            {
                MessageBox.Show("Analog Broadcast CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readDisBrCRC != calcDisBrCRC)
            {
                MessageBox.Show("Discrete Broadcast CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readRemAnStCRC != calcRemAnStCRC)
            {
                MessageBox.Show("Remote Analog Start CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }
            if (readRemDiStCRC != calcRemDiStCRC)
            {
                MessageBox.Show("Remote Discrete Start CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                result = false;
            }

            // False if any one of the twelve pairs differed; which ones differed was only shown in
            // the dialogs.
            return result;
        }


        /// <summary>
        /// Computes one CRCrev16 value per section into the matching calc field, then passes all
        /// fourteen to findconfigInfoCRC so the info block's CRC is built from the same values. It
        /// can be called on its own, but findconfigInfoCRC then uses whatever node values the last
        /// breakdown left in the read fields.
        /// </summary>
        public static void CalculateCRC(
            byte[] blockwareName,
            byte[] blockSequence,
            byte[] discreteRetentive,
            byte[] discreteRetentiveVolatile,
            byte[] analogRetentive,
            byte[] analogRetentiveVolatile,
            byte[] inputConnections,
            byte[] modbusRegisters,
            byte[] modbusCoils,
            byte[] SystemParameters,
            byte[] AnalogBroadcastList,
            byte[] DiscreteBroadcastList,
            byte[] RemoteAnalogStart,
            byte[] RemoteDiscreteStart,
            CRC16 newCRC, MIRINIAItemDef thisSet)
        {
            // Each section is hashed separately with the same CRC16 object, and each result lands
            // in the calc field that compareCRC pairs with the read field of the same section.
            calcnameCRC = newCRC.CRCrev16(blockwareName);
            calcblockSeqCRC = newCRC.CRCrev16(blockSequence);
            calcdisRetCRC = newCRC.CRCrev16(discreteRetentive);
            calcdisRetVoCRC = newCRC.CRCrev16(discreteRetentiveVolatile);
            calcanaRetCRC = newCRC.CRCrev16(analogRetentive);
            calcanaRetVoCRC = newCRC.CRCrev16(analogRetentiveVolatile);
            calcinConCRC = newCRC.CRCrev16(inputConnections);
            calcmodbusRegCRC = newCRC.CRCrev16(modbusRegisters);
            calcmodbusCoilCRC = newCRC.CRCrev16(modbusCoils);
            calcSysParCRC = newCRC.CRCrev16(SystemParameters);
            calcAnaBrCRC = newCRC.CRCrev16(AnalogBroadcastList);
            calcDisBrCRC = newCRC.CRCrev16(DiscreteBroadcastList);
            calcRemAnStCRC = newCRC.CRCrev16(RemoteAnalogStart);
            calcRemDiStCRC = newCRC.CRCrev16(RemoteDiscreteStart);

            // Passed in the order findconfigInfoCRC declares. Swapping two ushort arguments still
            // compiles and puts a CRC in the wrong slot of the rebuilt block.
            findconfigInfoCRC(calcnameCRC, calcblockSeqCRC, calcmodbusRegCRC, calcmodbusCoilCRC, calcanaRetCRC, calcanaRetVoCRC, calcdisRetCRC, calcdisRetVoCRC,
                                calcinConCRC, calcSysParCRC, calcAnaBrCRC, calcDisBrCRC, calcRemAnStCRC, calcRemDiStCRC, newCRC, thisSet);
        }




        /// <summary>
        /// Walks CONFIG_INFO_FORMAT, where entry i names the 16-bit word stored at bytes 2i and
        /// 2i+1 of ConfigData, and stores each recognised word in its read field. Unlisted names
        /// are skipped, and a repeated name keeps its last occurrence. ConfigData must hold at
        /// least twice as many bytes as there are format entries, or the indexing throws.
        /// </summary>
        public static void breakdownConfigDataCRC(byte[] ConfigData, MIRINIAItemDef thisSet)
        {
            for (int i = 0; i < thisSet.CONFIG_INFO_FORMAT.Length; i++)
            {
                if (i < thisSet.CONFIG_INFO_FORMAT.Length)
                {
                    switch (thisSet.CONFIG_INFO_FORMAT[i])
                    {
                        case "ConfigCRC":
                            // Words are little-endian, low byte first. With 0x34 at byte 2i and
                            // 0x12 at byte 2i+1, the word is (0x12 << 8) + 0x34 = 0x1234.
                            readConfigCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "ConfigNumberOfNodes":
                            readNumberofNodes = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "ConfigNodeNumber":
                            readNodeNumber = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "ConfigGlobalID":
                            readGlobalID = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "NameCRC":
                            readnameCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "BlockListCRC":
                            readblockSeqCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "ModbusRegistersCRC":
                            readmodbusRegCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "ModbusCoilsCRC":
                            readmodbusCoilCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "AnalogRetentiveCRC":
                            readanaRetCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "AnalogRetentiveVolatileCRC":
                            readanaRetVoCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "DiscreteRetentiveCRC":
                            readdisRetCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "DiscreteRetentiveVolatileCRC":
                            readdisRetVoCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "InputsCRC":
                            readinConCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "SystemParametersCRC":
                            readSysParCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "AnalogBroadcastListCRC":
                            readAnaBrCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "DiscreteBroadcastListCRC":
                            readDisBrCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "RemoteAnalogStartsCRC":
                            readRemAnStCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                        case "RemoteDiscreteStartsCRC":
                            readRemDiStCRC = (ushort)((ConfigData[(i * 2) + 1] << 8) + ConfigData[i * 2]);
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Rebuilds the config info block as it should look. It uses the computed section CRCs, the
        /// versions and product code from thisSet, and the node values just read, then computes the
        /// block's CRC with the CRC slot left out and stores it in calcConfigCRC.
        /// </summary>
        public static void findconfigInfoCRC(ushort NameCRC, ushort BlockListCRC, ushort ModbusRegistersCRC, ushort ModbusCoilsCRC,
            ushort AnalogRetentiveCRC, ushort AnalogRetentiveVolatileCRC, ushort DiscreteRetentiveCRC, ushort DiscreteRetentiveVolatileCRC,
            ushort InputsCRC, ushort SystemParametersCRC, ushort AnalogBroadcastListCRC, ushort DiscreteBroadcastListCRC,
            ushort RemoteAnalogStartsCRC, ushort RemoteDiscreteStartsCRC, CRC16 crcObject, MIRINIAItemDef thisSet)
        {
            // Two bytes per format entry, the same layout breakdownConfigDataCRC reads. Entries
            // that match no case stay 0.
            byte[] output = new byte[thisSet.CONFIG_INFO_FORMAT.Length * 2];
            // Stays 0 if there is no ConfigCRC entry, in which case the first two bytes of the
            // block are the ones dropped from the CRC input.
            int CRCposition = 0;
            ushort MajorFWVersion = (ushort)thisSet.FIRMWARE_MAJOR_VERSION;
            ushort MinorFWVersion = (ushort)thisSet.FIRMWARE_MINOR_VERSION;
            ushort MajorBrVersion = (ushort)thisSet.BLOCKWARE_MAJOR_VERSION;
            ushort MinorBrVersion = (ushort)thisSet.BLOCKWARE_MINOR_VERSION;
            // Only the first compatible hardware version goes into the block, and an empty list
            // throws here.
            ushort hardwareVersion = (ushort)thisSet.COMPATIBLE_HARDWARE_VERSIONS[0];
            ushort memMapVersion = (ushort)thisSet.MEMORY_MAP_VERSION;
            ushort ProductCode = (ushort)thisSet.PRODUCT_CODE;

            // Node count, global ID and node number come from the block that was read, not from
            // thisSet, so they hold the right values only after breakdownConfigDataCRC has run.
            ushort numberOfNodesRead = readNumberofNodes;
            ushort GlobalID = readGlobalID;
            ushort NodeNumber = readNodeNumber;

            for (int i = 0; i < thisSet.CONFIG_INFO_FORMAT.Length; i++)
            {
                if (i < thisSet.CONFIG_INFO_FORMAT.Length)
                {
                    switch (thisSet.CONFIG_INFO_FORMAT[i])
                    {
                        case "ConfigCRC":
                            // The CRC slot is zeroed and its byte offset is kept, so the slot can
                            // be cut out below and filled in afterwards.
                            CRCposition = i * 2;
                            output[i * 2] = 0;
                            output[i * 2 + 1] = 0;
                            break;
                        case "ConfigFirmwareMajorVersion":
                            // Every word is written low byte first, mirroring how
                            // breakdownConfigDataCRC reads it: 0x1234 becomes 0x34 followed by
                            // 0x12.
                            output[i * 2] = (byte)(MajorFWVersion & 0x00FF);
                            output[i * 2 + 1] = (byte)(MajorFWVersion >> 8);
                            break;
                        case "ConfigFirmwareMinorVersion":
                            output[i * 2] = (byte)(MinorFWVersion & 0x00FF);
                            output[i * 2 + 1] = (byte)(MinorFWVersion >> 8);
                            break;
                        case "ConfigBlockwareMajorVersion":
                            output[i * 2] = (byte)(MajorBrVersion & 0x00FF);
                            output[i * 2 + 1] = (byte)(MajorBrVersion >> 8);
                            break;
                        case "ConfigBlockwareMinorVersion":
                            output[i * 2] = (byte)(MinorBrVersion & 0x00FF);
                            output[i * 2 + 1] = (byte)(MinorBrVersion >> 8);
                            break;
                        case "ConfigHardwareVersion":
                            output[i * 2] = (byte)(hardwareVersion & 0x00FF);
                            output[i * 2 + 1] = (byte)(hardwareVersion >> 8);
                            break;
                        case "ConfigMemoryMapVersion":
                            output[i * 2] = (byte)(memMapVersion & 0x00FF);
                            output[i * 2 + 1] = (byte)(memMapVersion >> 8);
                            break;
                        case "ConfigProductCode":
                            output[i * 2] = (byte)(ProductCode & 0x00FF);
                            output[i * 2 + 1] = (byte)(ProductCode >> 8);
                            break;
                        case "ConfigNumberOfNodes":
                            // These three come from the read fields, so a wrong node value in the
                            // device's block also changes the rebuilt block and its CRC.
                            output[i * 2] = (byte)(numberOfNodesRead & 0x00FF);
                            output[i * 2 + 1] = (byte)(numberOfNodesRead >> 8);
                            break;
                        case "ConfigNodeNumber":
                            output[i * 2] = (byte)(NodeNumber & 0x00FF);
                            output[i * 2 + 1] = (byte)(NodeNumber >> 8);
                            break;
                        case "ConfigGlobalID":
                            output[i * 2] = (byte)(GlobalID & 0x00FF);
                            output[i * 2 + 1] = (byte)(GlobalID >> 8);
                            break;
                        case "NameCRC":
                            output[i * 2] = (byte)(NameCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(NameCRC >> 8);
                            break;
                        case "BlockListCRC":
                            output[i * 2] = (byte)(BlockListCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(BlockListCRC >> 8);
                            break;
                        case "ModbusRegistersCRC":
                            output[i * 2] = (byte)(ModbusRegistersCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(ModbusRegistersCRC >> 8);
                            break;
                        case "ModbusCoilsCRC":
                            output[i * 2] = (byte)(ModbusCoilsCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(ModbusCoilsCRC >> 8);
                            break;
                        case "AnalogRetentiveCRC":
                            output[i * 2] = (byte)(AnalogRetentiveCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(AnalogRetentiveCRC >> 8);
                            break;
                        case "AnalogRetentiveVolatileCRC":
                            output[i * 2] = (byte)(AnalogRetentiveVolatileCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(AnalogRetentiveVolatileCRC >> 8);
                            break;
                        case "DiscreteRetentiveCRC":
                            output[i * 2] = (byte)(DiscreteRetentiveCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(DiscreteRetentiveCRC >> 8);
                            break;
                        case "DiscreteRetentiveVolatileCRC":
                            output[i * 2] = (byte)(DiscreteRetentiveVolatileCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(DiscreteRetentiveVolatileCRC >> 8);
                            break;
                        case "InputsCRC":
                            output[i * 2] = (byte)(InputsCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(InputsCRC >> 8);
                            break;
                        case "SystemParametersCRC":
                            output[i * 2] = (byte)(SystemParametersCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(SystemParametersCRC >> 8);
                            break;
                        case "AnalogBroadcastListCRC":
                            output[i * 2] = (byte)(AnalogBroadcastListCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(AnalogBroadcastListCRC >> 8);
                            break;
                        case "DiscreteBroadcastListCRC":
                            output[i * 2] = (byte)(DiscreteBroadcastListCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(DiscreteBroadcastListCRC >> 8);
                            break;
                        case "RemoteAnalogStartsCRC":
                            output[i * 2] = (byte)(RemoteAnalogStartsCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(RemoteAnalogStartsCRC >> 8);
                            break;
                        case "RemoteDiscreteStartsCRC":
                            output[i * 2] = (byte)(RemoteDiscreteStartsCRC & 0x00FF);
                            output[i * 2 + 1] = (byte)(RemoteDiscreteStartsCRC >> 8);
                            break;
                    }
                }

            }


            // Copy of output without the two CRC bytes. With 5 format entries and ConfigCRC at
            // entry 2, output is 10 bytes and CRCposition is 4. Bytes 0–3 copy straight across and
            // bytes 6–9 shift down to 4–7. An empty format makes this length negative and throws.
            byte[] nocrc = new byte[output.Length - 2];
            for (int i = 0; i < CRCposition; i++)
            {
                nocrc[i] = output[i];
            }
            // Bytes after the slot move two places down to close the gap left by the CRC.
            for (int i = CRCposition; i < (output.Length - 2); i++)
            {
                nocrc[i] = output[i + 2];
            }

            // The block's CRC covers every word except itself.
            ushort value = crcObject.CRCrev16(nocrc);
            calcConfigCRC = value;


            // Written back low byte first into the zeroed slot, so output now holds the complete
            // block.
            output[CRCposition] = (byte)(value & 0x00FF);
            output[CRCposition + 1] = (byte)(value >> 8);
        }
    }
}
