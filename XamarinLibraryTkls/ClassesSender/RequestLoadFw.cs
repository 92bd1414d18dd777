using System;
using System.Text;
using XamarinLibraryTkls.DevicesParam;

namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>
   /// Frames of a firmware update. The announcement (0xE1 release, 0xE2 beta) carries the version text
   /// (16 bytes, as tag 0x08), the image length, its CRC-32 and time; a piece carries the version, its offset
   /// and up to PIECE_SIZE bytes of the image, with the command the bootloader asked for; 0xE4 restarts the
   /// sensor. Numbers are little-endian.
   /// </summary>
   internal static class RequestLoadFw
   {
      internal const byte CMD_FW_RELEASE = 0xE1;
      internal const byte CMD_FW_BETA = 0xE2;
      internal const byte CMD_RESET_DEVICE = 0xE4;
      internal const int PIECE_SIZE = 128;
      const int VERSION_SIZE = 16;

      internal static byte[] Announce(byte command, string version, int length, uint crc, uint time)
      {
         byte[] payload = new byte[VERSION_SIZE + 12];
         Version(version).CopyTo(payload, 0);
         TKLSMeasuringConst.Write(payload, VERSION_SIZE, length, 4);
         TKLSMeasuringConst.Write(payload, VERSION_SIZE + 4, crc, 4);
         TKLSMeasuringConst.Write(payload, VERSION_SIZE + 8, time, 4);
         return RequestFrame.Frame(command, payload);
      }

      internal static byte[] Piece(byte mode, string version, int offset, byte[] image)
      {
         int size = Math.Min(PIECE_SIZE, image.Length - offset);
         byte[] payload = new byte[VERSION_SIZE + 4 + size];
         Version(version).CopyTo(payload, 0);
         TKLSMeasuringConst.Write(payload, VERSION_SIZE, offset, 4);
         Array.Copy(image, offset, payload, VERSION_SIZE + 4, size);
         return RequestFrame.Frame(mode, payload);
      }

      internal static byte[] Reset()
      {
         return RequestFrame.Frame(CMD_RESET_DEVICE, new byte[0]);
      }

      static byte[] Version(string version)
      {
         byte[] text = new byte[VERSION_SIZE];
         byte[] bytes = Encoding.ASCII.GetBytes(version ?? string.Empty);
         Array.Copy(bytes, text, Math.Min(VERSION_SIZE, bytes.Length));
         return text;
      }
   }
}
