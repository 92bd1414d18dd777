using XamarinLibraryTkls.ClassesSender;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;

namespace XamarinLibraryTkls
{
   /// <summary>The sensor's tare table and its automatic calibration.</summary>
   public static partial class BluetoothService
   {
      /// <summary>Asks for the number of points in the sensor's table; the answer comes as UpdateTareTableDevice
      /// (readCountTareTable, countPoint).</summary>
      public static void ReadCountTareTableDevice(BaseDeviceBle device)
      {
         SendTare(device, RequestTareTable.ReadCount());
      }

      /// <summary>Asks for the points from startPoint on, as many as the sensor sends at once; they come as
      /// UpdateTareTableDevice (arrayPoint).</summary>
      public static void ReadTareTableDevice(BaseDeviceBle device, uint startPoint)
      {
         SendTare(device, RequestTareTable.Read(startPoint, byte.MaxValue));
      }

      /// <summary>
      /// Writes count points of table from startPoint on (the sensor drops its points after them); the
      /// acknowledgement comes as UpdateTareTableDevice (startPoint, countPoint written). A table is written
      /// point by point, the next one on each acknowledgement.
      /// </summary>
      public static void WriteTareTableDevice(BaseDeviceBle device, string password, TarePoint[] table, uint startPoint, uint count)
      {
         SendTare(device, RequestTareTable.Write(password, table, startPoint, count));
      }

      static void SendTare(BaseDeviceBle device, RequestTareTable request)
      {
         ConnectionBle connection = GetConnection(device);
         connection?.Send(request.WriteParam(), answer =>
            connection.Manager.OnUpdateTareTableDevice(new UpdateTareTableDeviceEventArgs(request.Parse(answer))));
      }

      /// <summary>Asks for point index of the automatic calibration; it comes as UpdateTarePoint.</summary>
      public static void GetTarePoint(BaseDeviceBle device, byte index)
      {
         ConnectionBle connection = GetConnection(device);
         var request = RequestTareTable.Read(index, 1);
         connection?.Send(request.WriteParam(), answer =>
         {
            TareTableDeviceResult result = request.Parse(answer);
            if (result.arrayPoint != null && result.arrayPoint.Length == 1)
            {
               connection.Manager.OnUpdateTarePoint(new UpdateTarePointEventArgs(result.arrayPoint[0]));
            }
            else
            {
               Error($"{device.NameLLS}: tare point {index}: {result.eLoaderCmd}");
            }
         });
      }

      /// <summary>
      /// Turns the readings of the automatic calibration on or off: while on, the sensor's readings carry the
      /// calibration's state, the flow meter's count and the points recorded (DeviceLlsParam.stateAutotareEnum,
      /// countImp, CountPointsPassed).
      /// </summary>
      public static void SetAutoCalibration(BaseDeviceBle device, bool on)
      {
         GetConnection(device)?.Send(RequestTareTable.AutoCalibration(on).WriteParam(), answer =>
         {
            if (answer == null)
            {
               Error($"{device.NameLLS}: no answer to the auto-calibration readings {(on ? "on" : "off")}");
            }
         });
      }
   }
}
