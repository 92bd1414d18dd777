// Stands in for the firmware update server's catalogue: one release and one beta image per sensor
// family (TKLS, LSWL, AGLS, AMWL), read from the file firmware.txt of a folder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace FirmwareServer
{
    class FirmwareImage
    {
        public string Channel;
        public string Version;
        public string Prefix;
        public int Number;
        public uint Time;
        public int Length;
        public uint Crc;
        public string Path;

        /// <summary>
        /// Each line of firmware.txt is "channel version time_t length crc32 file", e.g.
        /// "release LSWL-03.08 1717200000 640 1A2B3C4D LSWL-03.08.bin"; the CRC is hexadecimal, the
        /// plain CRC-32 of the file. The server announces these values as written and serves the
        /// file as it is. Lines starting with '#' are comments. Keys are "channel prefix".
        /// </summary>
        public static Dictionary<string, FirmwareImage> ReadFolder(string folder)
        {
            Dictionary<string, FirmwareImage> images = new Dictionary<string, FirmwareImage>();
            foreach (string line in File.ReadAllLines(System.IO.Path.Combine(folder, "firmware.txt")))
            {
                string[] parts = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;
                FirmwareImage image = new FirmwareImage
                {
                    Channel = parts[0],
                    Version = parts[1],
                    Time = uint.Parse(parts[2]),
                    Length = int.Parse(parts[3]),
                    Crc = uint.Parse(parts[4], NumberStyles.HexNumber),
                    Path = System.IO.Path.Combine(folder, parts[5]),
                };
                if (!TryParseVersion(image.Version, out image.Prefix, out image.Number))
                    throw new InvalidDataException("Bad version in firmware.txt: " + line);
                images[image.Channel + " " + image.Prefix] = image;
            }
            return images;
        }

        /// <summary>
        /// "LSWL-03.08" gives prefix "LSWL" and number 308 (major * 100 + minor).
        /// </summary>
        public static bool TryParseVersion(string version, out string prefix, out int number)
        {
            prefix = null;
            number = 0;
            int i = version.IndexOf('-');
            string[] parts = version.Substring(i + 1).Split('.');
            if (i <= 0 || parts.Length != 2 || !int.TryParse(parts[0], out int major) || !int.TryParse(parts[1], out int minor))
                return false;
            prefix = version.Substring(0, i);
            number = major * 100 + minor;
            return true;
        }
    }
}
