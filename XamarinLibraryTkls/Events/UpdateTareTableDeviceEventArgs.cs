/*
 * Carries each answer about the tare table (its count, reading it or writing it) to
 * UpdateTareTableDevice handlers.
 */
using System;
using XamarinLibraryTkls.ClassesSender;

namespace XamarinLibraryTkls.Events
{
   public class UpdateTareTableDeviceEventArgs : EventArgs
   {
      public UpdateTareTableDeviceEventArgs(TareTableDeviceResult tareTableDevice)
      {
         TareTableDevice = tareTableDevice;
      }

      public TareTableDeviceResult TareTableDevice { get; }
   }
}
