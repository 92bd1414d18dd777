/*
 * Carries the bootloader's answer to an announced firmware image or one of its pieces to
 * UpdateLoadFw handlers.
 */
using System;
using XamarinLibraryTkls.ClassesSender;

namespace XamarinLibraryTkls.Events
{
   public class UpdateLoadFwEventArgs : EventArgs
   {
      public UpdateLoadFwEventArgs(LoadFwToDeviceResult loadFwResult)
      {
         LoadFwResult = loadFwResult;
      }

      public LoadFwToDeviceResult LoadFwResult { get; }
   }
}
