using System;
using TklsConsts;
using TklsConsts.ClassesSender;

namespace XamarinLibraryTkls.CoreTkls.Classes
{
   /// <summary>
   /// Reads a wireless sensor's memory through its NFC tag: a read frame (command 0xF5) asking for the serial,
   /// the firmware and the mode. The answer holds one parameter block for each, as DeviceBaseParam.ParsParamBase
   /// reads them.
   /// </summary>
   public class RequestWirelessSensor : BaseSender
   {
      /// <summary>
      /// The password every sensor shares until the user gives it its own.
      /// </summary>
      public const string PassConfig = "testtest";

      static readonly byte[] _tags = { TKLSConfigConst.PARAM_SERIAL, TKLSConfigConst.PARAM_FW, TKLSConfigConst.PARAM_STATUS_SENSOR_AIR };

      public override Byte[] WriteParam()
      {
         // Header of 16 bytes (length, time, 130, 245, eight password bytes left zero, since none of
         // these tags needs it), the tags, then the CRC.
         int length = 17 + _tags.Length;
         Byte[] wr = new Byte[length];
         wr[0] = (Byte)length; wr[1] = 0;
         Int64 time = TKLSConfigConst.GetTimeSpan();
         for (int i = 0; i < 4; i++)
         {
            wr[2 + i] = (Byte)((time >> (8 * i)) & 0xff);
         }
         wr[6] = 130;
         wr[7] = 245;
         Array.Copy(_tags, 0, wr, 16, _tags.Length);
         wr[length - 1] = TKLSConfigConst.CRC_1wire(wr, 0, length - 1);
         return wr;
      }
   }
}
