using System.Text;
using BelviLia;
using Xunit;

namespace BelviLia.Tests
{
    /// <summary>
    /// Checks the checksum and byte conversion helpers of Helper and CRC16 against fixed values and
    /// round trips.
    /// </summary>
    public class ChecksumAndConversionTests
    {
        [Fact]
        public void CRCrev16_GivesTheModbusCheckValue_AndCallsDoNotDependOnEachOther()
        {
            CRC16 crc = new CRC16();
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            // 0x4B37 is the standard CRC-16/MODBUS check value for the ASCII digits "123456789".
            // Repeating the call after other input shows that no state is kept between calls.
            Assert.Equal(0x4B37, crc.CRCrev16(check));
            crc.CRCrev16(new byte[] { 1, 2, 3 });
            Assert.Equal(0x4B37, new CRC16().CRCrev16(check));
            // With no input bytes the starting register value 0xFFFF comes back unchanged.
            Assert.Equal(0xFFFF, crc.CRCrev16(new byte[0]));
        }

        [Fact]
        public void CalcLRC_IsTheTwosComplementOfTheByteSum()
        {
            // read holding register frame body: node 1, function 3, address 0x0001, count 1
            byte[] frame = { 0x01, 0x03, 0x00, 0x01, 0x00, 0x01 };
            byte lrc = Helper.CalcLRC(frame);
            // The bytes sum to 6, and the two's complement of 6 in one byte is 0xFA. The loop then
            // confirms that the frame plus its LRC sums to zero modulo 256.
            Assert.Equal(0xFA, lrc);
            int sum = lrc;
            foreach (byte b in frame)
            {
                sum += b;
            }
            Assert.Equal(0, sum & 0xFF);
            // 0xFF + 0xF4 = 0x1F3. Only the low byte 0xF3 counts, and its complement is 0x0D.
            Assert.Equal(0x0D, Helper.CalcLRC(new byte[] { 0xFF, 0xF4 }));
        }

        [Fact]
        public void AsciiHex_RoundTripsEveryByte_InUppercase()
        {
            Assert.Equal(Encoding.ASCII.GetBytes("3A"), Helper.ByteToAcsiiHex(0x3A));
            Assert.Equal(Encoding.ASCII.GetBytes("F0"), Helper.ByteToAcsiiHex(0xF0));
            for (int i = 0; i < 256; i++)
            {
                string text = Encoding.ASCII.GetString(Helper.ByteToAcsiiHex((byte)i));
                Assert.Equal((byte)i, Helper.AsciiHexToByte(text));
            }
            // Lowercase hex is read as well; both non-hex digits and a value that does not fit in
            // one byte throw.
            Assert.Equal(0xAB, Helper.AsciiHexToByte("ab"));
            Assert.ThrowsAny<System.Exception>(() => Helper.AsciiHexToByte("1G"));
            Assert.ThrowsAny<System.Exception>(() => Helper.AsciiHexToByte("100"));
        }

        [Fact]
        public void UInt16AndTwoBytes_AreBigEndianInverses()
        {
            Assert.Equal(new byte[] { 0x12, 0x34 }, Helper.CvtUInt16ToByte2(0x1234));
            Assert.Equal(0x1234, Helper.CvtByte2ToUInt16(new byte[] { 0x12, 0x34 }));
            foreach (ushort v in new ushort[] { 0, 1, 0xFF, 0x100, 0xFFFF })
            {
                Assert.Equal(v, Helper.CvtByte2ToUInt16(Helper.CvtUInt16ToByte2(v)));
            }
        }

        [Fact]
        public void Coils_ArePackedLeastSignificantBitFirst_AndRoundTrip()
        {
            ushort[] coils = { 1, 0, 1, 1, 0, 0, 0, 0, 1 };
            byte[] packed = Helper.ConvertToCoils(coils);
            // Coils 0, 2 and 3 set bits 0, 2 and 3 of the first byte (0x0D), and the ninth coil
            // becomes bit 0 of a second byte.
            Assert.Equal(new byte[] { 0x0D, 0x01 }, packed);
            Assert.Equal(coils, Helper.ConvertCoils(packed, coils.Length));
            Assert.Equal(new ushort[] { 1, 0, 1 }, Helper.ConvertCoils(packed, 3));
            // 17 coils would need a third byte, so reading them from two bytes throws.
            Assert.Throws<System.ArgumentException>(() => Helper.ConvertCoils(packed, 17));
        }
    }
}
