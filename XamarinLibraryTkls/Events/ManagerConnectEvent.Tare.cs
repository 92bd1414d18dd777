using System;

namespace XamarinLibraryTkls.Events
{
   /// <summary>The events of the tare table and of the automatic calibration.</summary>
   public partial class ManagerConnectEvent
   {
      /// <summary>The point BluetoothService.GetTarePoint asked for.</summary>
      public event EventHandler<UpdateTarePointEventArgs> UpdateTarePoint;

      /// <summary>Each answer about the tare table (BluetoothService.ReadCountTareTableDevice,
      /// ReadTareTableDevice, WriteTareTableDevice).</summary>
      public event EventHandler<UpdateTareTableDeviceEventArgs> UpdateTareTableDevice;

      internal void OnUpdateTarePoint(UpdateTarePointEventArgs e) => UpdateTarePoint?.Invoke(this, e);

      internal void OnUpdateTareTableDevice(UpdateTareTableDeviceEventArgs e) => UpdateTareTableDevice?.Invoke(this, e);
   }
}
