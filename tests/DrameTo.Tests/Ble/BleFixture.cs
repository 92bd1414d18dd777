using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Platform.Forms;
using Plugin.BLE.Simulation;
using TklsConsts;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;

namespace DrameTo.Tests.Ble
{
   /// <summary>
   /// The headless platform and BluetoothService scanning the default simulated sensors, shared by every test
   /// that talks to sensors (BluetoothService is static). Calls go to the UI thread, as the pages make them.
   /// </summary>
   public class BleFixture
   {
      static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(10);

      public ObservableCollection<BaseDeviceBle> Devices { get; } = new ObservableCollection<BaseDeviceBle>();

      public BleFixture()
      {
         Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
         OnUi(() => BluetoothService.Init(Devices, (state, isEmpty) => { }, new Dictionary<string, IndividualSensorSettings>(),
            error => Console.WriteLine("[ble] " + error)));
      }

      public static T OnUi<T>(Func<T> func)
      {
         T result = default;
         UiThread.Context.Send(_ => result = func(), null);
         return result;
      }

      public static void OnUi(Action action) => UiThread.Context.Send(_ => action(), null);

      /// <summary>Runs start on the UI thread and waits for the value it hands to its callback.</summary>
      public static T Wait<T>(Action<Action<T>> start)
      {
         var result = new TaskCompletionSource<T>();
         OnUi(() => start(value => result.TrySetResult(value)));
         Assert.True(result.Task.Wait(TIMEOUT), "timed out");
         return result.Task.Result;
      }

      /// <summary>Takes the simulated sensor's state now (its public fields, its log and the named private fields)
      /// and returns what puts it back.</summary>
      public static Action Keep(string name, params string[] hidden)
      {
         var sensor = SimulatedSensors.All.Single(s => s.Name == name);
         string kept = JsonConvert.SerializeObject(sensor);
         var log = sensor.Log.ToList();
         var fields = hidden.Select(f => typeof(SimulatedSensor).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance)).ToArray();
         var values = fields.Select(f => f.GetValue(sensor) is byte[] bytes ? bytes.Clone() : f.GetValue(sensor)).ToArray();
         return () =>
         {
            JsonConvert.PopulateObject(kept, sensor, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            sensor.Log = log;
            for (int i = 0; i < fields.Length; i++)
            {
               if (values[i] is byte[] bytes)
                  bytes.CopyTo((byte[])fields[i].GetValue(sensor), 0);
               else
                  fields[i].SetValue(sensor, values[i]);
            }
         };
      }

      public BaseDeviceBle WaitFor(string name)
      {
         var watch = Stopwatch.StartNew();
         while (watch.Elapsed < TIMEOUT)
         {
            var device = OnUi(() => Devices.FirstOrDefault(d => d.NameLLS == name));
            if (device != null)
               return device;
            Thread.Sleep(100);
         }
         throw new TimeoutException(name + " not found");
      }

      /// <summary>Connects the sensor and returns the configuration read on connecting.</summary>
      public (BaseDeviceBle, DeviceBaseParam) Connect(string name)
      {
         var device = WaitFor(name);
         var config = Wait<DeviceBaseParam>(done => BluetoothService.ConnectToDevice(device, (isConnect, param) =>
         {
            if (param != null && param.IsConfigRequest)
               done(param);
         }));
         return (device, config);
      }

      public DeviceBaseParam ReadConfig(BaseDeviceBle device) => Wait<DeviceBaseParam>(done =>
      {
         BluetoothService.GetManagerConnectEvent(device).UpdateFormConfig += (s, e) => done(e.DeviceBaseParam);
         BluetoothService.ReadConfig(device);
      });

      public DeviceBaseParam NextReading(BaseDeviceBle device) => Wait<DeviceBaseParam>(done =>
         BluetoothService.GetManagerConnectEvent(device).UpdateFormConnect += (s, e) => done(e.DeviceBaseParam));

      /// <summary>Writes param and returns the result of ErrorPasswordConfig or of ResultWriteConfig.</summary>
      public ResultWriteEventArgs Write(BaseDeviceBle device, DeviceBaseParam param, bool passwordResult = false) => Wait<ResultWriteEventArgs>(done =>
      {
         ManagerConnectEvent events = BluetoothService.GetManagerConnectEvent(device);
         if (passwordResult)
            events.ErrorPasswordConfig += (s, e) => done(e);
         else
            events.ResultWriteConfig += (s, e) => done(e);
         BluetoothService.WriteParam(device, param);
      });
   }

   /// <summary>Also runs the firmware server, for the tests that flash a sensor and for LoaderFw's (one server for all:
   /// its address is a process-wide setting).</summary>
   [CollectionDefinition("Ble")]
   public class BleCollection : ICollectionFixture<BleFixture>, ICollectionFixture<Firmware.FirmwareServerFixture>
   {
   }
}
