/*
 * Holds one firmware check outcome: a successful answer's version, size, CRC and time, or a
 * base-class error. Version text is stored as a prefix plus a packed number, and ToString shows
 * the version or the error message.
 */
using System;

namespace FrimwareTools.Server
{
    public class ResultCheckFw : BaseResponseServer
    {
        internal TypeComand Type;

        internal ResultCheckFw (TypeComand type, string versionFw, int lenghtFw, uint crcFw, uint time_t)
        {
            Type = type;
            // Splits at the first '-'; without one, i is -1 and Substring(0, i) throws.
            int i = versionFw.IndexOf('-');
            string[] parts = versionFw.Substring(i + 1).Split('.');
            PrefixFW = versionFw.Substring(0, i);
            // Packs major and minor into one number: "FW-2.5" gives 2*100+5 = 205, which VersionFw
            // renders as "FW-02.05".
            NumberFW = int.Parse(parts[0]) * 100 + int.Parse(parts[1]);
            LenghtFw = lenghtFw;
            CrcFw = crcFw;
            TimeT = time_t;
        }

        internal ResultCheckFw(string message, TypeServerError typeError, bool isErrorServer)
            : base(message, typeError, isErrorServer)
        {
            // A length of -1 marks an error result that has no firmware size.
            LenghtFw = -1;
        }

        public int LenghtFw { get; private set; }
        public uint CrcFw { get; private set; }
        public uint TimeT { get; private set; }

        public string VersionFw => string.Format("{0}-{1:d2}.{2:d2}", PrefixFW, NumberFW / 100, NumberFW % 100);

        public int NumberFW { get; private set; }
        public string PrefixFW { get; private set; }

        public override string ToString()
        {
            if (IsError == false)
            {
                return VersionFw;
            }
            else
            {
                return Message;
            }
        }
    }
}
