using System;
using TklsConsts;

namespace XamarinLibraryTkls.Events
{
   public class UpdateConnectEventArgs : EventArgs
   {
      public UpdateConnectEventArgs(bool isConnect, DeviceBaseParam deviceBaseParam)
      {
         IsConnect = isConnect;
         DeviceBaseParam = deviceBaseParam;
      }

      public bool IsConnect { get; }

      /// <summary>The reading or configuration received; null with the loss of the link.</summary>
      public DeviceBaseParam DeviceBaseParam { get; }
   }
}
