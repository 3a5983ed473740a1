namespace BelviLia
{
    using System;

    /// <summary>
    /// The reflected CRC-16 that Modbus devices use: polynomial 0xA001 (0x8005 reflected),
    /// initial value 0xFFFF, no final XOR. The table is static, so one instance serves many calls.
    /// </summary>
    public class CRC16
    {
        private static ushort[] table;

        public CRC16()
        {
            if (table != null)
            {
                return;
            }
            ushort[] t = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                ushort crc = (ushort)i;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
                t[i] = crc;
            }
            table = t;
        }

        public ushort CRCrev16(byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc = (ushort)((crc >> 8) ^ table[(crc ^ b) & 0xFF]);
            }
            return crc;
        }
    }
}
