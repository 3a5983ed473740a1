using System;
using System.IO;
using BelviLia;
using Xunit;

namespace BelviLia.Tests
{
    // One class: the stand-in controller (stubs/FTD2XX) is one device for the whole process.
    public class ControllerTests : IDisposable
    {
        /// <summary>
        /// Has the same shape as the connection's Receive methods, so they can be stored in one
        /// array; the out buffer takes the section read from the device.
        /// </summary>
        delegate bool?[] Receive(out byte[] buff, MIRINIAItemDef thisDef);

        readonly string serial;
        readonly MIRINIAConnection conn;

        public ControllerTests()
        {
            // The constructor needs exactly one attached device. xUnit builds a new instance for
            // each test, so every test opens the connection here and closes it in Dispose.
            string[] serials = UsbCsWrapper.ListAttachedFSCsByUSBSN();
            Assert.Single(serials);
            serial = serials[0];
            conn = new MIRINIAConnection(new ModbusAscii(new UsbCsWrapper(serial)));
        }

        public void Dispose()
        {
            conn.Close();
        }

        [Fact]
        public void Connect_ReadsTheIdentity_AndTheDeviceOpensOnlyOnce()
        {
            Assert.Equal(1, conn.NodeNumber);
            Assert.NotNull(conn.ItemDef);
            Assert.Equal(1, conn.PCProtocolVer);
            Assert.Equal(conn.ItemDef.PRODUCT_CODE, conn.productID);
            Assert.Contains(conn.MemMap, conn.ItemDef.COMPATIBLE_MEMORY_MAP_VERSIONS);
            Assert.Contains(conn.FirmVer, conn.ItemDef.COMPATIBLE_FIRMWARE_MAJOR_VERSIONS);
            Assert.True(conn.FirmVer >= 2);
            Assert.Equal(0, conn.CheckforSDCard());
            // While this test's connection holds the device open, a second open on the same serial
            // number throws IOException.
            Assert.Throws<IOException>(() => new ModbusAscii(new UsbCsWrapper(serial)));
        }

        [Fact]
        public void RegistersAndCoils_ReadBackWhatWasWritten()
        {
            conn.WriteReg(9851, 7);
            Assert.Equal(7, conn.ReadReg(9851));
            conn.WriteParamReg(1257 + 125, 0xBEEF);
            // Index 125 of a 130-register read starting at 1257 is register 1382, the one written
            // just above.
            Assert.Equal(0xBEEF, conn.ReadRegs(1257, 130)[125]);
            conn.WriteCoil(2025, 1);
            Assert.Equal(1, conn.ReadCoil(2025));
            conn.WriteCoil(2025, 0);
            Assert.Equal(0, conn.ReadCoil(2025));
        }

        [Fact]
        public void AnExceptionReply_SurfacesAsModBusException()
        {
            // The code from the device's exception reply comes through in
            // ModBusException.ExceptionCode.
            Assert.Equal(2, Assert.Throws<ModBusException>(() => conn.ReadCoil(20000)).ExceptionCode);
        }

        [Fact]
        public void EverySectionSentInConfigMode_IsReceivedBackUnchanged()
        {
            Receive[] receives = { conn.ReceiveName, conn.ReceiveBlockFunctionSequence, conn.ReceiveModbusRegisters,
                conn.ReceiveModbusCoils, conn.ReceiveAnalogRetentive, conn.ReceiveDiscreteRetentive,
                conn.ReceiveInputConnections, conn.ReceiveAnalogRetVol, conn.ReceiveDiscreteRetVol,
                conn.ReceiveAnaBroadcast, conn.ReceiveDisBroadcast, conn.ReceiveRemAnaStart, conn.ReceiveRemDisStart,
                conn.RecieveSysParam };
            Func<byte[], bool?[]>[] sends = { conn.SendName, conn.SendBlockFunctionSequence, conn.SendModbusRegisters,
                conn.SendModbusCoils, conn.SendAnalogRetentive, conn.SendDiscreteRetentive, conn.SendInputConnections,
                conn.SendAnalogRetVol, conn.SendDiscreteRetVol, conn.SendAnaBroadcast, conn.SendDisBroadcast,
                conn.SendRemAnaStart, conn.SendRemDisStart, conn.SendSysParam };
            byte[][] sent = new byte[sends.Length][];
            byte[] config = { 1, 0, 2, 0, 3, 0 };
            byte[] got;

            // Sections are sent only inside config mode: it is opened first, and the config block
            // goes out before any of the sections.
            Assert.True(conn.OpenConfigMode());
            Assert.True(conn.SendConfigData(config));
            for (int i = 0; i < sends.Length; i++)
            {
                // In this pass the receive serves only to get a buffer of the section's size; its
                // contents are then overwritten.
                receives[i](out sent[i], conn.ItemDef);
                for (int j = 0; j < sent[i].Length; j++)
                {
                    // The pattern starts at i + 1 for each section and wraps modulo 256, so if two
                    // sections were swapped on the device, the read-back would show it.
                    sent[i][j] = (byte)(i + j + 1);
                }
                Assert.All(sends[i](sent[i]), r => Assert.True(r));
            }
            Assert.True(conn.CloseConfigMode());
            // After CloseConfigMode the device turns sections down, so the first result flag is
            // false.
            Assert.False(conn.SendSysParam(new byte[16])[0]);

            conn.ReceiveConfigData(out got);
            Assert.Equal(config, got);
            for (int i = 0; i < sends.Length; i++)
            {
                // Each section must be read back exactly as it was sent in the first loop.
                receives[i](out got, conn.ItemDef);
                Assert.Equal(sent[i], got);
            }
        }
    }
}
