using System;

namespace XamarinLibraryTkls.Events
{
   /// <summary>
   /// The events of one sensor's connection (BluetoothService.GetManagerConnectEvent); raised on the UI thread.
   /// </summary>
   public partial class ManagerConnectEvent
   {
      /// <summary>Each reading, and the loss of the link (IsConnect false).</summary>
      public event EventHandler<UpdateConnectEventArgs> UpdateFormConnect;

      /// <summary>Each configuration read, and the loss of the link (IsConnect false).</summary>
      public event EventHandler<UpdateConnectEventArgs> UpdateFormConfig;

      /// <summary>The result of a password check, also of a write that checks the password.</summary>
      public event EventHandler<ResultWriteEventArgs> ErrorPasswordConfig;

      /// <summary>The result of a write: whether the sensor stored all it was sent.</summary>
      public event EventHandler<ResultWriteEventArgs> ResultWriteConfig;

      public event EventHandler<UpdateRssiBleEventArgs> UpdateRssiBle;

      internal void OnUpdateFormConnect(UpdateConnectEventArgs e) => UpdateFormConnect?.Invoke(this, e);

      internal void OnUpdateFormConfig(UpdateConnectEventArgs e) => UpdateFormConfig?.Invoke(this, e);

      internal void OnErrorPasswordConfig(ResultWriteEventArgs e) => ErrorPasswordConfig?.Invoke(this, e);

      internal void OnResultWriteConfig(ResultWriteEventArgs e) => ResultWriteConfig?.Invoke(this, e);

      internal void OnUpdateRssiBle(UpdateRssiBleEventArgs e) => UpdateRssiBle?.Invoke(this, e);
   }
}
