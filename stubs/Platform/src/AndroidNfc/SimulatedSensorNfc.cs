// Stand-in for the NFC tag of a wireless sensor (LSWL, AMWL; none is here): the sensor of the sensors file
// answers through its tag the same frames as over Bluetooth, and also gives its hash (command 0xF1) and resets
// its password to "testtest" (command 0xF0) for the code that support would send for it, which its entry in
// the file holds as "resetCode" (32 hex digits); any other code is refused with the loader error 0x88.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.BLE.Simulation
{
   public partial class SimulatedSensor
   {
      const byte CMD_RESET_PASSWORD = 0xF0, CMD_GET_HASH = 0xF1;
      const byte LOADER_OK = 0x80, LOADER_VERIFY_ERROR = 0x88;

      public string ResetCode = "";

      internal bool HasNfcTag => Family == "LSWL" || Family == "AMWL";

      /// <summary>The 16 bytes support turns into the reset code: MD5 of the sensor's name.</summary>
      internal byte[] Hash => MD5.HashData(Encoding.UTF8.GetBytes(Name ?? ""));

      /// <summary>The answer to a frame from the tag, null for one that is cut, has a wrong checksum, or a command
      /// the sensor does not know.</summary>
      internal byte[] AnswerNfc(byte[] frame)
      {
         if (frame.Length < 9 || (frame[0] | (frame[1] << 8)) != frame.Length || Crc(frame, frame.Length - 1) != frame[frame.Length - 1])
            return null;
         lock (_lock)
         {
            switch (frame[7])
            {
               case CMD_GET_HASH:
                  return Frame(CMD_GET_HASH, new List<byte>(Hash));
               case CMD_RESET_PASSWORD:
                  return Frame(CMD_RESET_PASSWORD, new List<byte> { ResetPassword(frame) });
               default:
                  return Answer(frame);
            }
         }
      }

      byte ResetPassword(byte[] frame)
      {
         if (frame.Length != 25 || ResetCode.Length != 32 || !Convert.FromHexString(ResetCode).AsSpan().SequenceEqual(frame.AsSpan(8, 16)))
            return LOADER_VERIFY_ERROR;
         Password = "testtest";
         return LOADER_OK;
      }
   }
}
