// Stand-in for a sensor's hash and password reset (part of SimulatedSensor; no sensor is here): it gives its
// hash (command 0xF1) and resets its password to "testtest" (command 0xF0) for the code that support would
// send for it, which its entry in the sensors file holds as "resetCode" (32 hex digits); any other code is
// refused with the loader error 0x88. The NFC stand-in answers these frames through a wireless sensor's tag.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.BLE.Simulation
{
   public partial class SimulatedSensor
   {
      const byte CMD_RESET_PASSWORD = 0xF0, CMD_GET_HASH = 0xF1;

      public string ResetCode = "";

      /// <summary>The 16 bytes support turns into the reset code: MD5 of the sensor's name.</summary>
      internal byte[] Hash => MD5.HashData(Encoding.UTF8.GetBytes(Name ?? ""));

      byte ResetPassword(byte[] frame)
      {
         if (frame.Length != 25 || ResetCode.Length != 32 || !Convert.FromHexString(ResetCode).AsSpan().SequenceEqual(frame.AsSpan(8, 16)))
            return RSP_VERIFY_ERR;
         Password = "testtest";
         return RSP_SUCCESS;
      }
   }
}
