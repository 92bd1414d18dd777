using System;
using System.Linq;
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
         // Eight password bytes left zero, since none of these tags needs it, then the tags.
         return RequestFrame.Frame(245, new Byte[8].Concat(_tags).ToArray());
      }
   }
}
