using System;
using TklsConsts;

namespace XamarinLibraryTkls.Events
{
   public class UpdateLoaderCmdEventArgs : EventArgs
   {
      public UpdateLoaderCmdEventArgs(ELoaderCmd eLoaderCmd)
      {
         ELoaderCmd = eLoaderCmd;
      }

      /// <summary>The sensor's answer (lcOk for success); 0 when none came.</summary>
      public ELoaderCmd ELoaderCmd { get; }
   }
}
