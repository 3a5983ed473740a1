using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelviLia;
using DalsaNex.InBuffer;
using Xunit;

namespace DalsaNex.Tests
{
    public class ReadConfigTests
    {
        /// <summary>
        /// Decodes configuration data read from a device through non-public InBuffer types that are
        /// reached by reflection: section checksums, value encodings and the hardware IO tag
        /// addresses.
        /// </summary>
        [Fact]
        public void DownloadCheck_TakesEachSectionsChecksum_FromItsOwnSlotOfTheConfigBlock()
        {
            MIRINIAMemModifier memmod = new MIRINIAMemModifier(MIRINIAItemDef.GetItemDef(2));
            memmod.getAvailableMaps();
            MIRINIAItemDef def = MIRINIAItemDef.GetMemAdjustedItemDef(2, memmod.GetMemMap(3));
            // CalculateCRC's parameter order
            string[] slots = { "NameCRC", "BlockListCRC", "DiscreteRetentiveCRC", "DiscreteRetentiveVolatileCRC", "AnalogRetentiveCRC",
                "AnalogRetentiveVolatileCRC", "InputsCRC", "ModbusRegistersCRC", "ModbusCoilsCRC", "SystemParametersCRC",
                "AnalogBroadcastListCRC", "DiscreteBroadcastListCRC", "RemoteAnalogStartsCRC", "RemoteDiscreteStartsCRC" };
            // Section i holds i + 3 bytes of value b * i + 1, so the sections differ in length and
            // mostly in content, and their checksums differ too.
            byte[][] sections = slots.Select((s, i) => Enumerable.Range(0, i + 3).Select(b => (byte)(b * i + 1)).ToArray()).ToArray();
            byte[] config = new byte[def.CONFIG_INFO_FORMAT.Length * 2];
            for (int i = 0; i < slots.Length; i++)
            {
                ushort crc = new CRC16().CRCrev16(sections[i]);
                // Each CONFIG_INFO_FORMAT entry takes two bytes of the config block, so a slot's
                // checksum starts at twice its index, with the low byte first.
                int at = 2 * Array.IndexOf(def.CONFIG_INFO_FORMAT, slots[i]);
                config[at] = (byte)crc;
                config[at + 1] = (byte)(crc >> 8);
            }
            // compareCRC uses MessageBox, which Mono cannot load: its steps are taken here and its comparisons read back
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            Type inCRC = typeof(ReadDump).Assembly.GetType("DalsaNex.InBuffer.InCRC");
            // Fields are paired by name, readX with calcX. readConfigCRC and the volatile
            // sections' fields, those containing "Vo", are left out, which leaves 12 pairs.
            FieldInfo[] compared = inCRC.GetFields(flags).Where(f => f.Name.StartsWith("read") && f.Name.EndsWith("CRC") && f.Name != "readConfigCRC" && !f.Name.Contains("Vo")).ToArray();
            Assert.Equal(12, compared.Length);
            foreach (bool swapped in new[] { false, true })
            {
                object[] args = sections.Concat(new object[] { new CRC16(), def }).ToArray();
                if (swapped)
                {
                    // Arguments 7 and 8 are the Modbus registers and coils sections, so only those
                    // two comparisons should differ.
                    args[7] = sections[8];
                    args[8] = sections[7];
                }
                // Both methods fill static fields, so each pass runs them again: first the stored
                // checksums are read from the config block, then the calculated ones are computed.
                inCRC.GetMethod("breakdownConfigDataCRC").Invoke(null, new object[] { config, def });
                inCRC.GetMethod("CalculateCRC").Invoke(null, args);
                // Sorting the mismatched field names makes the comparison independent of the order
                // in which reflection returns the fields.
                Assert.Equal(swapped ? new[] { "readmodbusCoilCRC", "readmodbusRegCRC" } : new string[0],
                    compared.Where(f => !f.GetValue(null).Equals(inCRC.GetField("calc" + f.Name.Substring(4), flags).GetValue(null))).Select(f => f.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void ReadConfiguration_ValuesDecodeAsTheUploadEncodesThem()
        {
            Type inValues = typeof(ReadDump).Assembly.GetType("DalsaNex.InBuffer.InValues");
            Func<string, byte[], List<int>> decode = (name, bytes) =>
            {
                object[] args = { bytes, null };
                inValues.GetMethod(name).Invoke(null, args);
                // The second argument is the method's out list, which Invoke writes back into
                // args.
                return (List<int>)args[1];
            };
            // analog parameters: 4 bytes low first, signed; remote starts: 2 bytes low first; discrete: bit 0 first
            Assert.Equal(new[] { -2, 10000 }, decode("convertAnalogValues", new byte[] { 0xFE, 0xFF, 0xFF, 0xFF, 0x10, 0x27, 0, 0 }));
            // FF FF is 65535 with no sign, and 02 01 is 0x0102, which is 258.
            Assert.Equal(new[] { 65535, 258 }, decode("convertAnalog16Values", new byte[] { 0xFF, 0xFF, 2, 1 }));
            // 0x85 sets bits 0, 2 and 7 of the first eight values, and 0x02 sets bit 1 of the next
            // eight.
            Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0, 0, 0, 0 }, decode("convertDiscreteValues", new byte[] { 0x85, 0x02 }));
        }

        [Fact]
        public void HardwareIO_TakesEachChannelsRegisterAndBit_FromTheDefaultTags()
        {
            string[] csv = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ItemDefs", "DefaultTags.csv"));
            // as NodeManager.ReadCSV builds them: the category line, the header, then a tag a row
            List<DefaultTag> tags = csv.Skip(2).Select(row => new DefaultTag(row.Split(',')[0], csv[0]) { Categories = csv[1].Split(','), Values = row.Split(',') }).ToList();
            PhantomTagCollection io = new PhantomTagCollection(tags, true);
            io.buildAllTags(null);
            List<PhantomTag> din = io.NodedDins[9], rout = io.NodedRouts[9];
            // Discrete inputs 0 to 15 share one register and input 16 starts the next. Each analog
            // input and output takes a register of its own, so the addresses step by one per
            // channel.
            Assert.Equal(new[] { "409852", "409852", "409853", "409854", "409855", "409862", "409863", "409865" },
                new[] { din[0], din[15], din[16], rout[9], io.NodedAins[9][0], io.NodedAins[9][7], io.NodedAouts[9][0], io.NodedAouts[9][2] }.Select(t => t.Address));
            // Bit locations restart at 0 in each new register, so input 16 is bit 0 and input 23
            // is bit 7.
            Assert.Equal(new[] { 0, 15, 0, 7, 5, 14 }, new[] { din[0], din[15], din[16], din[23], rout[0], rout[9] }.Select(t => t.bitLocation));
        }
    }
}
