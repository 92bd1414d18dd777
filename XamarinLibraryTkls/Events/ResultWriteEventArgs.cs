/*
 * Carries the outcome of a password check or of a write to ErrorPasswordConfig and
 * ResultWriteConfig handlers, with the request it answers.
 */
using System;
using TklsConsts;

namespace XamarinLibraryTkls.Events
{
   public class ResultWriteEventArgs : EventArgs
   {
      public ResultWriteEventArgs(bool isSuccess, DeviceBaseParam lastDeviceBaseParam)
      {
         IsSuccess = isSuccess;
         LastDeviceBaseParam = lastDeviceBaseParam;
      }

      public bool IsSuccess { get; }

      /// <summary>The request this result answers.</summary>
      public DeviceBaseParam LastDeviceBaseParam { get; }
   }
}
