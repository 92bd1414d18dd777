/*
 * Carries each answer about the sensor's event log (its count, its entries or clearing it) to
 * UpdateLogsDevice handlers.
 */
using System;
using XamarinLibraryTkls.ClassesSender;

namespace XamarinLibraryTkls.Events
{
   public class UpdateLogsDeviceEventArgs : EventArgs
   {
      public UpdateLogsDeviceEventArgs(LogsDeviceResult logsDevice)
      {
         LogsDevice = logsDevice;
      }

      public LogsDeviceResult LogsDevice { get; }
   }
}
