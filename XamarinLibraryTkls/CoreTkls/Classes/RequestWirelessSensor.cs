using System;
using TklsConsts;
using TklsConsts.ClassesSender;
using XamarinLibraryTkls.ClassesSender;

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
         // No password (eight zero bytes), since none of these tags needs it.
         return new RequestReadParam(string.Empty, _tags).WriteParam();
      }
   }
}
