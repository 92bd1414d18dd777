using System;

namespace XamarinLibraryTkls.Events
{
   public partial class ManagerConnectEvent
   {
      /// <summary>The bootloader's answer to an announced firmware image or to one of its pieces.</summary>
      public event EventHandler<UpdateLoadFwEventArgs> UpdateLoadFw;

      internal void OnUpdateLoadFw(UpdateLoadFwEventArgs e) => UpdateLoadFw?.Invoke(this, e);
   }
}
