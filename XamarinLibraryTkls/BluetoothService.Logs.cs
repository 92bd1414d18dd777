using System;
using TklsConsts;
using TklsConsts.ClassesSender;
using XamarinLibraryTkls.ClassesSender;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;

namespace XamarinLibraryTkls
{
   /// <summary>The sensor's event log, its hash and the reset of a lost password.</summary>
   public static partial class BluetoothService
   {
      /// <summary>Asks for the number of log entries; the answer comes as UpdateLogsDevice (readCountLogs).</summary>
      public static void ReadCountLogsDevice(BaseDeviceBle device)
      {
         SendLogs(device, RequestLogsDevice.ReadCount());
      }

      /// <summary>Asks for the log entries from startPoint on, as many as the sensor sends at once; they come
      /// as UpdateLogsDevice.</summary>
      public static void ReadLogsDevice(BaseDeviceBle device, uint startPoint)
      {
         SendLogs(device, RequestLogsDevice.Read(startPoint));
      }

      /// <summary>Clears the log; the sensor does it only for its password and serial number. The answer comes
      /// as UpdateLogsDevice.</summary>
      public static void ClearLogsDevice(BaseDeviceBle device, string password, uint serial)
      {
         SendLogs(device, RequestLogsDevice.Clear(password, serial));
      }

      static void SendLogs(BaseDeviceBle device, RequestLogsDevice request)
      {
         ConnectionBle connection = GetConnection(device);
         connection?.Send(request.WriteParam(), answer => connection.Manager.OnUpdateLogsDevice(new UpdateLogsDeviceEventArgs(request.Parse(answer))));
      }

      /// <summary>Reads the sensor's hash (the one support needs for a reset code); it comes as UpdateGetHash,
      /// null when none came.</summary>
      public static void GetHash(BaseDeviceBle device)
      {
         ConnectionBle connection = GetConnection(device);
         var request = new RequestGetHash();
         connection?.Send(request.WriteParam(), answer => connection.Manager.OnUpdateGetHash(new UpdateGetHashEventArgs(
            answer == null ? null : request.ParsHash(new ArraySegment<byte>(answer, 0, answer.Length - 1), 8))));
      }

      /// <summary>
      /// Sends the 16-byte code support gave for the sensor's hash; with the right one the sensor's password
      /// is "testtest" again. The sensor's answer comes as ResultResetPassword (lcOk for success; 0 when no
      /// answer came or the code is not 16 bytes).
      /// </summary>
      public static void ResetPassword(BaseDeviceBle device, byte[] code16)
      {
         ConnectionBle connection = GetConnection(device);
         var request = new RequestResetPassword(code16);
         connection?.Send(request.needWriteParam ? request.WriteParam() : null, answer => connection.Manager.OnResultResetPassword(
            new UpdateLoaderCmdEventArgs(answer != null && answer.Length > 9 ? request.ParsResetPassword(answer, 8) : 0)));
      }
   }
}
