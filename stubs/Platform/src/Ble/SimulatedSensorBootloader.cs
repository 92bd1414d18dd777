// Stand-in for a sensor's bootloader (no sensor here), part of SimulatedSensor. Announced an image (0xE1
// release, 0xE2 beta: version text of 16 bytes, length, CRC-32, time), it asks for it piece by piece: each
// answer is [reply code][the command for the next piece, 0xE3][offset wanted, 4 bytes], the codes those of
// the bootloader (0x80 success, 0x81.. errors). With the last piece it checks the image's CRC-32 (IEEE)
// against the announced one. A reset (0xE4) drops the link and, if the image was whole and its CRC right,
// the sensor comes back with the new firmware; otherwise it keeps the old one.
using System;
using System.Collections.Generic;
using System.IO.Hashing;

namespace Plugin.BLE.Simulation
{
   public partial class SimulatedSensor
   {
      const byte CMD_FW_RELEASE = 0xE1, CMD_FW_BETA = 0xE2, CMD_FW_PIECE = 0xE3, CMD_RESET_DEVICE = 0xE4;
      // the loader's reply codes, which the log, tare and password reset answers start with too
      const byte RSP_SUCCESS = 0x80, RSP_LEN_ERR = 0x81, RSP_CMD_ERR = 0x82, RSP_ADDR_ERR = 0x84, RSP_CRC_ERR = 0x85,
         RSP_VERIFY_ERR = 0x88, RSP_LOCKED = 0x90;
      const int FLASH_SIZE = 0x40000, VERSION_SIZE = 16;

      string _fwVersion, _fwLoaded;
      byte[] _fwImage;
      uint _fwCrc;
      int _fwOffset;

      List<byte> AnnounceFw(byte[] frame)
      {
         int length = (int)BitConverter.ToUInt32(frame, 8 + VERSION_SIZE);
         _fwLoaded = null;
         _fwImage = null;
         _fwOffset = 0;
         if (length <= 0 || length > FLASH_SIZE)
            return LoaderReply(RSP_LEN_ERR);
         _fwVersion = Text(frame, 8, VERSION_SIZE);
         _fwBeta = frame[7] == CMD_FW_BETA;
         _fwCrc = BitConverter.ToUInt32(frame, 12 + VERSION_SIZE);
         _fwImage = new byte[length];
         return LoaderReply(RSP_SUCCESS);
      }

      List<byte> PieceFw(byte[] frame)
      {
         int start = 12 + VERSION_SIZE, size = frame.Length - 1 - start;
         if (_fwImage == null || _fwOffset == _fwImage.Length || Text(frame, 8, VERSION_SIZE) != _fwVersion)
            return LoaderReply(RSP_CMD_ERR);
         if (BitConverter.ToUInt32(frame, 8 + VERSION_SIZE) != _fwOffset)
            return LoaderReply(RSP_ADDR_ERR);
         if (size <= 0 || _fwOffset + size > _fwImage.Length)
            return LoaderReply(RSP_LEN_ERR);
         Array.Copy(frame, start, _fwImage, _fwOffset, size);
         _fwOffset += size;
         if (_fwOffset < _fwImage.Length)
            return LoaderReply(RSP_SUCCESS);
         if (Crc32.HashToUInt32(_fwImage) != _fwCrc)
         {
            _fwImage = null;
            return LoaderReply(RSP_CRC_ERR);
         }
         _fwLoaded = _fwVersion;
         return LoaderReply(RSP_SUCCESS);
      }

      /// <summary>Restarts: into the loaded firmware if there is one; the phone sees the link lost.</summary>
      void ResetDevice()
      {
         if (_fwLoaded != null)
         {
            Firmware = _fwLoaded;
            LogFirmware(_fwBeta);
         }
         _fwLoaded = _fwVersion = null;
         _fwImage = null;
         DropLink();
      }

      List<byte> LoaderReply(byte code)
      {
         var b = new List<byte> { code, CMD_FW_PIECE };
         Put(b, _fwOffset, 4);
         return b;
      }
   }
}
