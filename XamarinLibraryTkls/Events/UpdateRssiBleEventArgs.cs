/*
 * Carries the signal strength of one sensor's Bluetooth link to UpdateRssiBle handlers.
 */
using System;

namespace XamarinLibraryTkls.Events
{
   public class UpdateRssiBleEventArgs : EventArgs
   {
      public UpdateRssiBleEventArgs(int rssi)
      {
         Rssi = rssi;
      }

      /// <summary>Signal strength in dBm.</summary>
      public int Rssi { get; }
   }
}
