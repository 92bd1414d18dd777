using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using FrimwareTools.Server;
using Xunit;

namespace DrameTo.Tests.Firmware
{
   /// <summary>
   /// Runs stubs/FirmwareServer on a free local port over a folder built here, and points LoaderFw
   /// at it. LSWL has a release and a beta; the TKLS release is announced with a wrong CRC, the
   /// AGLS release with a wrong length; AMWL is not served.
   /// </summary>
   public class FirmwareServerFixture : IDisposable
   {
      public const string Setting = "DRAMETO_FIRMWARE_SERVER";
      public readonly Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();
      readonly string _folder = Path.Combine(Path.GetTempPath(), "fwserver-" + Guid.NewGuid().ToString("N"));
      readonly Process _server;

      public FirmwareServerFixture()
      {
         Directory.CreateDirectory(_folder);
         File.WriteAllLines(Path.Combine(_folder, "firmware.txt"), new[]
         {
            Image("release", "LSWL-03.08", 600, 0, 0),
            Image("beta", "LSWL-03.09", 700, 0, 0),
            Image("release", "TKLS-01.53", 300, 0, 1),
            Image("release", "AGLS-02.05", 300, 1, 0),
         });
         _server = Process.Start(new ProcessStartInfo("dotnet")
         {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "FirmwareServer.dll"), _folder, "0" },
            RedirectStandardOutput = true,
         });
         string line;
         while (!(line = _server.StandardOutput.ReadLine()).StartsWith("Listening on")) { }
         _ = _server.StandardOutput.ReadToEndAsync();
         Environment.SetEnvironmentVariable(Setting, "localhost:" + line.Substring(line.LastIndexOf(':') + 1));
      }

      string Image(string channel, string version, int length, int lengthError, uint crcError)
      {
         byte[] image = Enumerable.Range(0, length).Select(i => (byte)(i * 31 + version.Length * length)).ToArray();
         Images[version] = image;
         File.WriteAllBytes(Path.Combine(_folder, version + ".bin"), image);
         return $"{channel} {version} 1717286400 {length + lengthError} {Crc32.HashToUInt32(image) ^ crcError:X8} {version}.bin";
      }

      public void Dispose()
      {
         _server.Kill();
         _server.Dispose();
         Directory.Delete(_folder, true);
      }
   }
}
