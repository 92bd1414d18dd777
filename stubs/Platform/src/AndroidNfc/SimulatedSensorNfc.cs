// Stand-in for the NFC tag of a wireless sensor (LSWL, AMWL; none is here): the sensor of the sensors file
// answers through its tag the same frames as over Bluetooth, its hash and password reset included
// (SimulatedSensor.Reset.cs).
using System;

namespace Plugin.BLE.Simulation
{
   public partial class SimulatedSensor
   {
      internal bool HasNfcTag => Family == "LSWL" || Family == "AMWL";

      /// <summary>The answer to a frame from the tag, null for one that is cut, has a wrong checksum, or a command
      /// the sensor does not know.</summary>
      internal byte[] AnswerNfc(byte[] frame)
      {
         if (frame.Length < 9 || (frame[0] | (frame[1] << 8)) != frame.Length || Crc(frame, frame.Length - 1) != frame[frame.Length - 1])
            return null;
         lock (_lock)
         {
            return Answer(frame);
         }
      }
   }
}
