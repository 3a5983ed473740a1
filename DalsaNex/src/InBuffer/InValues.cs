/*
 * Unpacks raw byte arrays into lists of integers: 32-bit and 16-bit little-endian numbers, pairs
 * split 4 bits and 12 bits, and single bits. Each method creates a new list and walks the array in
 * fixed strides with no length check, so for the multi-byte formats a length that isn't a multiple
 * of the stride throws on the last group.
 */
using System.Collections.Generic;

namespace DalsaNex.InBuffer
{
    static class InValues
    {
        //function to convert a byte array into a list of analog values
        public static void convertAnalogValues(byte[] valueBytes, out List<int> valueList)
        {
            valueList = new List<int>();
            for (int i = 0; i < valueBytes.Length; i = i + 4)
            {
                int convert = 0;
                convert = (int)valueBytes[i];
                // The result is signed. Bytes 0x01, 0x00, 0x00, 0x80 give -2147483647, because the
                // top byte's high bit lands in the sign bit.
                unchecked
                {
                    convert += (int)valueBytes[i + 1] << 8;
                    convert += (int)valueBytes[i + 2] << 16;
                    convert += (int)valueBytes[i + 3] << 24;
                }

                valueList.Add(convert);
            }
        }

        //function to convert a byte arary into a list of 16bit analog values
        public static void convertAnalog16Values(byte[] valueBytes, out List<int> valueList)
        {
            valueList = new List<int>();
            for (int i = 0; i < valueBytes.Length; i = i + 2)
            {
                int convert = 0;
                convert = (int)valueBytes[i];
                unchecked
                {
                    // No sign extension here, so values run from 0 to 65535: bytes 0xFF, 0xFF give
                    // 65535.
                    convert += (int)valueBytes[i + 1] << 8;
                }

                valueList.Add(convert);
            }
        }

        // function to convert an array into a list of int2d
        public static void convertArrayIndexPairs(byte[] pairs, out List<int[]> converted)
        {
            converted = new List<int[]>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                // The low 4 bits are src (0–15) and the upper 12 bits are dst (0–4095). Bytes
                // 0x35, 0x12 give 0x1235, so src is 5 and dst is 0x123 = 291.
                ushort data = (ushort)((pairs[i + 1] << 8) + pairs[i]);
                ushort src = (ushort)(data & 0x000F);
                ushort dst = (ushort)((data & 0xFFF0) >> 4);
                converted.Add(new int[] { src, dst });
            }
        }

        public static void convertDiscreteValues(byte[] valueBytes, out List<int> valueList)
        {
            valueList = new List<int>();
            for (int i = 0; i < valueBytes.Length; i++)
            {
                // Eight entries per byte, least significant bit first: 0x05 yields
                // 1,0,1,0,0,0,0,0.
                for (int j = 0; j < 8; j++)
                {
                    int convert = 0;
                    if ((valueBytes[i] & (1 << j)) != 0)
                        convert = 1;
                    else
                        convert = 0;

                    valueList.Add(convert);
                }
            }
        }

    }
}
