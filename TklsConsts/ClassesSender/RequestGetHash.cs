/*
 * Builds a 9-byte hash request frame and copies a 16-byte hash out of a reply buffer.
 */
using System;
using System.Collections.Generic;

namespace TklsConsts.ClassesSender
{
    public class RequestGetHash : BaseSender
    {
        public override Byte[]  WriteParam()
        {
            Byte[] param = new Byte[9];
            // Bytes 0-1 hold the frame length, low byte first; bytes 2-5 take the time value's low
            // 32 bits, low byte first.
            param[0] = 9; param[1] = 0;
            Int64 time = TKLSConfigConst.GetTimeSpan();
            param[2] = (Byte)( (time >> 0) & 0xff);
            param[3] = (Byte)((time >> 8) & 0xff);
            param[4] = (Byte)((time >> 16) & 0xff);
            param[5] = (Byte)((time >> 24) & 0xff);
            param[6] = 130;
            param[7] = 241;
            // The checksum covers bytes 0-7 and fills the final byte.
            param[8] = TKLSConfigConst.CRC_1wire(param, 0, param.Length - 1);
            return param;
        }

        public Byte[] ParsHash(IList<Byte> buff, Int32 startOffset)
        {
            // Returns null if fewer than 16 bytes follow startOffset, e.g. Count 20 with offset 5
            // needs 21.
            if(buff.Count >= startOffset + 16)
            {
                Byte[] hash = new Byte[16];
                for(int q=0;q<hash.Length;q++)
                {
                    hash[q] = buff[q + startOffset];
                }
                return hash;
            }
            return null;
        }

    }
}
