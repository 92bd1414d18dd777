using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using TklsConsts;
using Xamarin.Forms;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;

namespace XamarinLibraryTkls
{
   /// <summary>
   /// The sensors over Bluetooth LE: the scan that keeps the list of sensors found, and a connection per
   /// sensor (ConnectionBle) that reads its readings and configuration and writes it. Everything runs on the
   /// UI thread: what the radio reports is handed there first, so the callbacks and the events of
   /// ManagerConnectEvent come on it too.
   /// </summary>
   public static partial class BluetoothService
   {
      const int SCAN_TIMEOUT_MS = 2000;
      /// <summary>A sensor not heard for this long leaves the list (unless connected).</summary>
      static readonly TimeSpan GONE_AFTER = TimeSpan.FromSeconds(8);
      const ushort NO_COMPANY = 0xFFFF;

      static IBluetoothLE _ble;
      static ObservableCollection<BaseDeviceBle> _deviceList = new ObservableCollection<BaseDeviceBle>();
      static Action<BluetoothState, bool> _initForm;
      static IDictionary<string, IndividualSensorSettings> _settings = new Dictionary<string, IndividualSensorSettings>();
      static Action<string> _onError;
      static readonly Dictionary<string, IDevice> _bleDevices = new Dictionary<string, IDevice>();
      static readonly Dictionary<string, string> _pins = new Dictionary<string, string>();
      static readonly Dictionary<string, ConnectionBle> _connections = new Dictionary<string, ConnectionBle>();

      /// <summary>
      /// Starts the scan: deviceList then holds the sensors in reach (added, updated, removed when gone), and
      /// initForm hears the state of Bluetooth and whether the list is empty after each scan and on a change of
      /// state. The settings give the vehicle number the list shows, the password and the PIN of a sensor.
      /// </summary>
      public static void Init(ObservableCollection<BaseDeviceBle> deviceList, Action<BluetoothState, bool> initForm,
         IDictionary<string, IndividualSensorSettings> allIndividualSensorSettings, Action<string> onError)
      {
         _deviceList = deviceList;
         _initForm = initForm;
         _settings = allIndividualSensorSettings ?? new Dictionary<string, IndividualSensorSettings>();
         _onError = onError;
         if (_ble == null)
         {
            _ble = CrossBluetoothLE.Current;
            _ble.StateChanged += (s, e) => Device.BeginInvokeOnMainThread(() => _initForm?.Invoke(e.NewState, _deviceList.Count == 0));
            _ble.Adapter.DeviceAdvertised += (s, e) =>
            {
               BaseDeviceBle found = FromAdvertisement(e.Device);
               if (found != null)
               {
                  Device.BeginInvokeOnMainThread(() => Advertised(e.Device, found));
               }
            };
            _ble.Adapter.DeviceConnectionLost += (s, e) => Device.BeginInvokeOnMainThread(() =>
            {
               if (e.Device.Name != null && _connections.TryGetValue(e.Device.Name, out var connection))
               {
                  connection.Lost();
               }
            });
            Device.BeginInvokeOnMainThread(Scan);
         }
      }

      static async void Scan()
      {
         _ble.Adapter.ScanTimeout = SCAN_TIMEOUT_MS;
         while (true)
         {
            try
            {
               if (_ble.State == BluetoothState.On)
               {
                  await _ble.Adapter.StartScanningForDevicesAsync();
               }
               else
               {
                  await Task.Delay(SCAN_TIMEOUT_MS);
               }
               DateTime now = DateTime.UtcNow;
               foreach (var gone in _deviceList.Where(d => now - d.LastSeen > GONE_AFTER && !_connections.ContainsKey(d.NameLLS)).ToList())
               {
                  _deviceList.Remove(gone);
               }
               _initForm?.Invoke(_ble.State, _deviceList.Count == 0);
            }
            catch (Exception ex)
            {
               Error($"Scan: {ex.Message}");
               await Task.Delay(SCAN_TIMEOUT_MS);
            }
         }
      }

      /// <summary>
      /// The sensor of an advertisement, or null for another device. Its manufacturer data: no company
      /// (0xFFFF), family (TypePrefixFw), flags (bit 0 connectable, 1 stabilization on, 2 level stable), error,
      /// serial (4 bytes), firmware number (2), then two readings of 2 bytes: level and frequency (TKLS, AGLS),
      /// level and battery mV (LSWL), angle and battery mV (AMWL).
      /// </summary>
      static BaseDeviceBle FromAdvertisement(IDevice ble)
      {
         byte[] data = ble.AdvertisementRecords?.FirstOrDefault(r => r.Type == AdvertisementRecordType.ManufacturerSpecificData)?.Data;
         if (data == null || data.Length < 15 || (data[0] | (data[1] << 8)) != NO_COMPANY || data[2] > (byte)TypePrefixFw.AMWL)
         {
            return null;
         }
         var family = (TypePrefixFw)data[2];
         int value1 = data[11] | (data[12] << 8);
         int value2 = data[13] | (data[14] << 8);
         BaseDeviceBle device;
         if (family == TypePrefixFw.AMWL)
         {
            device = new DeviceAngle { StrAngle = $"{(short)value1}°", StrBatteryLevel = $"{value2} mV" };
         }
         else
         {
            var lls = new DeviceLls();
            lls.LevelStabilization = (data[3] & 0x02) == 0 ? StatusStabilization.OfStabilization
               : (data[3] & 0x04) != 0 ? StatusStabilization.OnStabilization : StatusStabilization.NoStabilization;
            if (family == TypePrefixFw.LSWL)
            {
               lls.StrLevel = value1.ToString();
               lls.StrBatteryLevel = $"{value2} mV";
            }
            else
            {
               lls.Level = value1.ToString();
               lls.Frequency = $"{value2} Hz";
            }
            device = lls;
         }
         device.NameLLS = ble.Name;
         device.TypeDeviceBle = family;
         device.IsConnectable = (data[3] & 0x01) != 0;
         device.Error = (sbyte)data[4];
         device.SerialNumberLLS = data[5] | (data[6] << 8) | (data[7] << 16) | (data[8] << 24);
         device.NumberFw = data[9] | (data[10] << 8);
         device.LastSeen = DateTime.UtcNow;
         return device;
      }

      static void Advertised(IDevice ble, BaseDeviceBle found)
      {
         _bleDevices[found.NameLLS] = ble;
         found.StrVehicleNumber = _settings.TryGetValue(found.NameLLS, out var settings) ? settings.vehicleNumber : string.Empty;
         int index = -1;
         for (int i = 0; i < _deviceList.Count && index < 0; i++)
         {
            if (_deviceList[i].NameLLS == found.NameLLS)
            {
               index = i;
            }
         }
         if (index < 0)
         {
            _deviceList.Add(found);
         }
         else if (!_deviceList[index].SameIcons(found))
         {
            // The rows draw their icons when bound, so a new state needs a new item.
            _deviceList[index] = found;
         }
         else
         {
            _deviceList[index].UpdateFrom(found);
            _deviceList[index].StrVehicleNumber = found.StrVehicleNumber;
         }
      }

      internal static void MoveToTop(BaseDeviceBle device)
      {
         int index = _deviceList.IndexOf(device);
         if (index > 0)
         {
            _deviceList.Move(index, 0);
         }
      }

      /// <summary>
      /// Connects the sensor (and again after a loss, until DisconnectAllDevices). initForm hears the link
      /// (true or false with null), each reading and each configuration read (IsConfigRequest); the
      /// configuration is read on each connect.
      /// </summary>
      public static void ConnectToDevice(BaseDeviceBle device, Action<bool, DeviceBaseParam> initForm)
      {
         if (!_connections.TryGetValue(device.NameLLS, out var connection))
         {
            connection = new ConnectionBle(device, _ble.Adapter);
            _connections[device.NameLLS] = connection;
         }
         connection.InitForm = initForm;
         connection.Start();
      }

      /// <summary>The events of the sensor's connection; null while it has none.</summary>
      public static ManagerConnectEvent GetManagerConnectEvent(BaseDeviceBle device)
      {
         return GetConnection(device)?.Manager;
      }

      /// <summary>Closes every connection; false if there was none.</summary>
      public static bool DisconnectAllDevices()
      {
         bool any = _connections.Count > 0;
         foreach (var connection in _connections.Values)
         {
            connection.Stop();
         }
         _connections.Clear();
         return any;
      }

      /// <summary>Reads the configuration again; it comes as UpdateFormConfig (and to ConnectToDevice's callback).</summary>
      public static void ReadConfig(BaseDeviceBle device)
      {
         GetConnection(device)?.ReadConfig();
      }

      /// <summary>
      /// Sends a password check (DeviceBaseParam.OnlyCheckPass) or a write. A check answers through
      /// ErrorPasswordConfig. A write that checks the password (NeedCheckPass) reports a wrong one through
      /// ErrorPasswordConfig, other writes through ResultWriteConfig; a write with the right password reports
      /// through ResultWriteConfig whether the sensor echoed all that was written (and, if it checks the password,
      /// first ErrorPasswordConfig with success). No answer, or a null param, is a failed write. After a write
      /// that succeeded the configuration is read back, as by ReadConfig.
      /// </summary>
      public static void WriteParam(BaseDeviceBle device, DeviceBaseParam param)
      {
         ConnectionBle connection = GetConnection(device);
         if (connection == null)
         {
            return;
         }
         ManagerConnectEvent manager = connection.Manager;
         if (param == null)
         {
            connection.Send(null, answer => manager.OnResultWriteConfig(new ResultWriteEventArgs(false, new DeviceBaseParam())));
            return;
         }
         connection.Send(Frame(param.IsOnlyCheckPass ? param.CheckPass : param.WriteParam), answer =>
         {
            if (answer == null)
            {
               manager.OnResultWriteConfig(new ResultWriteEventArgs(false, param));
               return;
            }
            bool isValidPassword = connection.Parse(answer, false).IsValidPassword;
            if (param.IsOnlyCheckPass || param.NeedCheckPass)
            {
               manager.OnErrorPasswordConfig(new ResultWriteEventArgs(isValidPassword, param));
            }
            if (!param.IsOnlyCheckPass && (isValidPassword || !param.NeedCheckPass))
            {
               bool written = isValidPassword && param.CheckPacket(answer, 8, answer.Length - 9);
               manager.OnResultWriteConfig(new ResultWriteEventArgs(written, param));
               if (written)
               {
                  connection.ReadConfig();
               }
            }
         });
      }

      /// <summary>The PIN to pair the sensor with from now on.</summary>
      public static void SetPin(string nameLLS, string pin)
      {
         _pins[nameLLS] = pin;
      }

      static byte[] Frame(Func<byte[]> build)
      {
         try
         {
            return build();
         }
         catch (Exception ex)
         {
            // DeviceBaseParam throws for a password shorter than eight bytes.
            Error($"Frame: {ex.Message}");
            return null;
         }
      }

      internal static ConnectionBle GetConnection(BaseDeviceBle device)
      {
         return device != null && device.NameLLS != null && _connections.TryGetValue(device.NameLLS, out var connection) ? connection : null;
      }

      internal static IDevice FindBleDevice(string nameLLS)
      {
         return _bleDevices.TryGetValue(nameLLS, out var ble) ? ble : null;
      }

      internal static string GetPin(string nameLLS)
      {
         if (_pins.TryGetValue(nameLLS, out var pin))
         {
            return pin;
         }
         return _settings.TryGetValue(nameLLS, out var settings) ? settings.pin : null;
      }

      internal static string GetPassword(string nameLLS)
      {
         return _settings.TryGetValue(nameLLS, out var settings) ? settings.password : "testtest";
      }

      internal static void Error(string message)
      {
         _onError?.Invoke(message);
      }
   }
}
