using System;

namespace XamarinLibraryTkls.Events
{
   public class UpdateTarePointEventArgs : EventArgs
   {
      public UpdateTarePointEventArgs(TarePoint autoTarePoint)
      {
         AutoTarePoint = autoTarePoint;
      }

      /// <summary>The point of the automatic calibration asked for (its number is its index).</summary>
      public TarePoint AutoTarePoint { get; }
   }
}
