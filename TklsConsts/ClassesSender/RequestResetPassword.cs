/*
 * Builds a 25-byte reset-password frame carrying a 16-byte array, and reads the device's one-byte
 * reply as an ELoaderCmd code.
 */
using System;
using System.Collections.Generic;

namespace TklsConsts.ClassesSender
{
    public class RequestResetPassword : BaseSender
    {
        Byte[] _arrayResetPassword;
        public RequestResetPassword(Byte[] arrayResetPassword)
        {
            // Sending is enabled only for a non-null array of exactly 16 bytes; the array is
            // stored by reference.
            needWriteParam = (arrayResetPassword != null) && (arrayResetPassword.Length == 16);
            _arrayResetPassword = arrayResetPassword;
        }
        public override Byte[] WriteParam()
        {
            Byte[] lpParam = new Byte[25];
            // Same layout as the hash request: length 25 low byte first, low 32 time bits, two
            // command bytes, then payload in bytes 8-23.
            lpParam[0] = 25; lpParam[1] = 0;
            Int64 time =  TKLSConfigConst.GetTimeSpan();
            lpParam[2] = (Byte)((time >> 0) & 0xff);
            lpParam[3] = (Byte)((time >> 8) & 0xff);
            lpParam[4] = (Byte)((time >> 16) & 0xff);
            lpParam[5] = (Byte)((time >> 24) & 0xff);
            lpParam[6] = 130;
            lpParam[7] = 240;
            Int32 n = 8;
            for (int i = 0; i < 16; i++)
            {
                lpParam[n++] = _arrayResetPassword[i];
            }
            // n is 24 after the loop, so the checksum covers bytes 0-23 and lands in the last
            // byte.
            lpParam[n] = TKLSConfigConst.CRC_1wire(lpParam, 0, n );
            return lpParam;
        }

        public ELoaderCmd ParsResetPassword(IList<Byte> buff, Int32 startOffset)
        {
            // One reply byte at startOffset is cast directly, e.g. 0x80 becomes lcOk.
            return (ELoaderCmd)buff[startOffset];
        }
    }
}
