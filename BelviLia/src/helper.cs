namespace BelviLia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// provides methods for converting values, byte arrays, etc.
    /// </summary>
    public class Helper
    {        
        public static byte[] CvtUInt16ToByte2(UInt16 uNum)
        {
            byte[] yTmp = new byte[2];
            // Big-endian: the high byte goes first. Example: 0x1234 becomes {0x12, 0x34}.
            yTmp[1] = (byte)(uNum & 0xFF);
            yTmp[0] = (byte)((uNum >> 8) & 0xFF);
            return yTmp;
        }

        public static UInt16 CvtByte2ToUInt16(byte[] yNum)
        {
            // This is the inverse of CvtUInt16ToByte2 and needs at least two bytes, read
            // big-endian.
            int v = (yNum[0] * 0x100) + yNum[1];
            return ((UInt16)v);
        }

        /// <summary>
        /// Longitudinal Redundancy Check function to calculate LRC:
        /// Eight bit (2 byte) checksum*.  Will be shown as 2 bytes NOT zero extended to 16 bits.
        /// </summary>
        /// <param name="yBuf">buffer to calculate LRC from</param>
        /// <returns>the LRC checksum</returns>
        public static byte CalcLRC(byte[] yBuf)
        {
            // LRC has the form LRC LRC
            // Hex Characters   
            int    iSum = 0;
            for (int i = 0; i < yBuf.Length; i++)
            {
                iSum += yBuf[i];
            }

            // This is the two's complement of the byte sum, and the cast keeps only the low 8
            // bits. Example: bytes summing to 0x1F3 give 0x0D, and sum plus LRC ends in 0x00.
            int    iTmp = (0xFF - iSum) + 0x01;
            byte    yTmp = (byte)iTmp;
            return yTmp;
        }

        public static byte[] ByteToAcsiiHex(byte yByte)
        {
            byte[] yRet = new byte[2];
            byte yTmp = (byte)(yByte & 0x0F);
            // High nibble first, so 0x3A becomes the ASCII characters '3','A'.
            byte yTmp2 = (byte)((byte)(yByte >> 4) & 0x0F);
            yRet[0] = ToHex(yTmp2);
            yRet[1] = ToHex(yTmp);
            return yRet;
        }

        private static byte ToHex(byte yByte)
        {
            if ((yByte >= 0) && (yByte <= 9))
            {
                return (byte)(yByte + 48);
            }
            else
            {
                // Adding 55 maps 10 to 15 onto 'A' to 'F', which gives uppercase hex digits.
                return (byte)(yByte + 55);
            }
        }

        public static byte AsciiHexToByte(string AscHex)
        {
            // Up to two hex digits are allowed with no "0x" prefix; longer or invalid text throws.
            byte yRet = Byte.Parse(AscHex, System.Globalization.NumberStyles.AllowHexSpecifier);
            return yRet;
        }

        /// <summary>
        /// Convert byte array of coils to bit array
        /// </summary>
        /// <param name="yCoils">Byte coils</param>
        /// <param name="nNumCoils">the number of coils to convert</param>
        /// <returns>Bit array of coils</returns>
        public static UInt16[] ConvertCoils(byte[] yCoils, int nNumCoils)
        {
            UInt16[] yRet = null;
            // Asking for more coils than the bytes hold throws; fewer is allowed, and the spare
            // high bits are ignored.
            if (nNumCoils <= yCoils.Length * 8)
            {
                yRet = new UInt16[nNumCoils];
                Int16 bitValue = 0;
                int byteIndex = 0;
                for (var i = 0; i < nNumCoils; i++)
                {
                    if (bitValue == 8)
                    {
                        bitValue = 0;
                        byteIndex++;
                    }

                    byte yReg = 0x01;
                    // Bits are read least significant first within each byte, so coil 0 is bit 0
                    // of byte 0 and coil 8 is bit 0 of byte 1.
                    yReg <<= bitValue;
                    if ((yCoils[byteIndex] & yReg) != 0)
                    {
                        yRet[i] = 1;
                    }
                    else
                    {
                        yRet[i] = 0;
                    }

                    bitValue++;
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Tried to read {0} coil(s) from a response containing {1}", nNumCoils, yCoils.Length * 8));
            }


            return yRet;
        }

        public static byte[] ConvertToCoils(UInt16[] vals)
        {
            // Round up to whole bytes: 9 coils need 2 bytes.
            int len = vals.Length / 8;
            if (vals.Length % 8 != 0)
            {
                len++;
            }

            byte[] array = new byte[len];

            for (var i = 0; i < vals.Length; i++)
            {
                int idx = i / 8;  // determines the byte number
                int bitPos = i % 8; // determines the bit number i.e. (when i = 9, bit position = 1)

                byte mask = (byte)(1 << bitPos);

                if (vals[i] != 0)
                {
                    array[idx] |= mask;  // turn the bit on
                }
                else
                {
                    array[idx] &= (byte)~mask;  // turn the bit off (~ = not then and)
                }
            }

            return array;
        }

        public static Common.eD4AHistorySel SwitchSettingToHistorySel(int Setting)
        {
            if (Setting == 2)
            {
                return Common.eD4AHistorySel.eFixed;
            }
            else
            {
                return Common.eD4AHistorySel.eVariable;
            }
        }

        // T is constrained to a type which can be cloned
        public static T[] OneLevelDeepCopy<T>(T[] origA) where T : ICloneable
        {
            T[] retA = new T[origA.Length];
            for (int i = 0; i < origA.Length; ++i)
            {
                // Each element is cloned once; what the clone itself shares depends on that
                // element's Clone, and a null element throws.
                retA[i] = (T)origA[i].Clone();
            }

            return retA;
        }

        public static void UpdateDictionary<TKey, TVal>(Dictionary<TKey, TVal> To, Dictionary<TKey, TVal> From)
        {
            foreach (KeyValuePair<TKey, TVal> i in From)
            {
                // Existing keys are overwritten and keys only in To are kept.
                To[i.Key] = From[i.Key];
            }
        }

        public static void UpdateDictionary<TKey, TVal>(Dictionary<TKey, TVal> To, IEnumerable<KeyValuePair<TKey, TVal>> From)
        {
            foreach (KeyValuePair<TKey, TVal> i in From)
            {
                // If From repeats a key, the last value wins.
                To[i.Key] = i.Value;
            }
        }

        // Returns the Intersection of 2 lists based on the individual elements (in any order)
        public static List<T> ListIntersection<T>(List<T> l1, List<T> l2)
        {
            // Both input lists are sorted in place, so callers see their order changed. Duplicates
            // in l1 are kept.
            l1.Sort();
            l2.Sort();
            List<T> l3 = new List<T>();
            foreach (T t in l1)
            {
                if (l2.BinarySearch(t) >= 0)
                {
                    l3.Add(t);
                }
            }

            return l3;
        }

        // Returns the Difference of 2 lists based on the individual elements (first - second, in any order)
        public static List<T> ListDifference<T>(List<T> l1, List<T> l2)
        {
            // Sorting changes the caller's lists as well; duplicates in l1 that are missing from
            // l2 all appear in the result.
            l1.Sort();
            l2.Sort();
            List<T> l3 = new List<T>();
            foreach (T t in l1)
            {
                if (l2.BinarySearch(t) < 0)
                {
                    l3.Add(t);
                }
            }

            return l3;
        }

        public static string FormatRptString(string sRpt)
        {
            DateTime Now = DateTime.Now;
            // The long date and time formats follow the current culture, so the report text
            // differs by locale.
            return string.Format("{0}, {1} : {2}", Now.ToLongDateString(), Now.ToLongTimeString(), sRpt);
        }
    }

    /// <summary>
    /// ModBus RTU communication exception control
    /// </summary>
    public class ModBusException : System.IO.IOException
    {
        public ModBusException(int code) : base() { this.ExceptionCode = code; }
        /// <summary>
        /// Holds the numeric code passed in; the base IOException message is left at its default.
        /// </summary>
        public readonly int ExceptionCode;
    }
}
