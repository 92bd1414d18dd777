using System;

namespace XamarinLibraryTkls.Events
{
   /// <summary>The events of the event log and of the password reset.</summary>
   public partial class ManagerConnectEvent
   {
      /// <summary>Each answer about the event log (BluetoothService.ReadCountLogsDevice, ReadLogsDevice, ClearLogsDevice).</summary>
      public event EventHandler<UpdateLogsDeviceEventArgs> UpdateLogsDevice;

      /// <summary>The answer to BluetoothService.GetHash.</summary>
      public event EventHandler<UpdateGetHashEventArgs> UpdateGetHash;

      /// <summary>The answer to BluetoothService.ResetPassword.</summary>
      public event EventHandler<UpdateLoaderCmdEventArgs> ResultResetPassword;

      internal void OnUpdateLogsDevice(UpdateLogsDeviceEventArgs e) => UpdateLogsDevice?.Invoke(this, e);

      internal void OnUpdateGetHash(UpdateGetHashEventArgs e) => UpdateGetHash?.Invoke(this, e);

      internal void OnResultResetPassword(UpdateLoaderCmdEventArgs e) => ResultResetPassword?.Invoke(this, e);
   }
}
