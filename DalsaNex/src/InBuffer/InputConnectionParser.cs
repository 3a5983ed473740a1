/*
 * Turns packed connection words into text pairs, using the same split as convertArrayIndexPairs:
 * bytes 0x35, 0x12 give "[5,291]".
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace DalsaNex.InBuffer
{
    class InputConnectionParser
    {
        public List<string> ConMap = new List<string>();
        public InputConnectionParser(byte[] inputConns)
        {
            // An odd-length array throws when it reads past the last byte.
            for (int i = 0; i < inputConns.Length; i += 2)
            {
                ushort Pair = (ushort)((inputConns[i + 1] << 8) | inputConns[i]);
                ushort src = (ushort)(Pair & 0x000F);
                ushort dst = (ushort)((Pair & 0xFFF0) >> 4);
                String set = "[" + src + "," + dst + "]";
                ConMap.Add(set);
            }
        }
    }


}
