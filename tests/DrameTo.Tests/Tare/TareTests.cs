using System;
using System.Collections.Generic;
using System.Linq;
using TklsConsts;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTkls.ClassesSender;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Events;
using DrameTo.Tests.Ble;

namespace DrameTo.Tests.Tare
{
   /// <summary>The tare table and the automatic calibration through BluetoothService and the simulated sensors; the
   /// sensors written to are put back after each test.</summary>
   [Collection("Ble")]
   public class TareTests : IDisposable
   {
      readonly BleFixture _ble;
      readonly List<Action> _restore = new List<Action>();

      public TareTests(BleFixture ble)
      {
         _ble = ble;
      }

      public void Dispose()
      {
         BleFixture.OnUi(() => BluetoothService.DisconnectAllDevices());
         _restore.ForEach(restore => restore());
      }

      /// <summary>Sends the first request, then next on each answer until it sends none; returns the last answer.</summary>
      static TareTableDeviceResult Chain(BaseDeviceBle device, Action first, Func<TareTableDeviceResult, bool> next)
      {
         ManagerConnectEvent events = BluetoothService.GetManagerConnectEvent(device);
         EventHandler<UpdateTareTableDeviceEventArgs> handler = null;
         return BleFixture.Wait<TareTableDeviceResult>(done =>
         {
            handler = (s, e) =>
            {
               if (!next(e.TareTableDevice))
               {
                  events.UpdateTareTableDevice -= handler;
                  done(e.TareTableDevice);
               }
            };
            events.UpdateTareTableDevice += handler;
            first();
         });
      }

      static DeviceLlsParam ReadingWhen(BaseDeviceBle device, Func<DeviceLlsParam, bool> condition)
      {
         ManagerConnectEvent events = BluetoothService.GetManagerConnectEvent(device);
         EventHandler<UpdateConnectEventArgs> handler = null;
         return BleFixture.Wait<DeviceLlsParam>(done =>
         {
            handler = (s, e) =>
            {
               if (e.DeviceBaseParam is DeviceLlsParam reading && condition(reading))
               {
                  events.UpdateFormConnect -= handler;
                  done(reading);
               }
            };
            events.UpdateFormConnect += handler;
         });
      }

      bool WriteState(BaseDeviceBle device, StateAutotareEnum state)
      {
         var param = new DeviceLlsParam();
         param.SetOnlyStateAutotare(state);
         return _ble.Write(device, param.GetToWrite(true, param.NeedUpdate, "testtest")).IsSuccess;
      }

      [Fact]
      public void ATableWrittenPointByPointIsReadBackEqualAndAWrongPasswordChangesNothing()
      {
         _restore.Add(BleFixture.Keep("TKLS-100234"));
         var (device, _) = _ble.Connect("TKLS-100234");
         TarePoint[] table = Enumerable.Range(0, 12).Select(i => new TarePoint
         {
            number = (byte)i, litrs = i * 7.25f, freq = (ushort)(500 + i * 83), parrets = (ushort)(i * 341),
         }).ToArray();

         var written = Chain(device, () => BluetoothService.WriteTareTableDevice(device, "testtest", table, 0, 1), ack =>
         {
            uint end = ack.startPoint + ack.countPoint;
            if (ack.eLoaderCmd != ELoaderCmd.lcOk || end == table.Length)
               return false;
            BluetoothService.WriteTareTableDevice(device, "testtest", table, end, 1);
            return true;
         });
         Assert.Equal((ELoaderCmd.lcOk, 11u, 1u), (written.eLoaderCmd, written.startPoint, written.countPoint));
         var refused = Chain(device, () => BluetoothService.WriteTareTableDevice(device, "wrongpas", table, 0, 1), ack => false);
         Assert.Equal(ELoaderCmd.lcDevLocked, refused.eLoaderCmd);

         TarePoint[] read = null;
         Chain(device, () => BluetoothService.ReadCountTareTableDevice(device), answer =>
         {
            Assert.Equal((ELoaderCmd.lcOk, (byte)0xF8), (answer.eLoaderCmd, answer.modeReadWrite));
            if (answer.readCountTareTable)
            {
               read = new TarePoint[answer.countPoint];
               BluetoothService.ReadTareTableDevice(device, 0);
               return true;
            }
            Array.Copy(answer.arrayPoint, 0, read, answer.startPoint, answer.arrayPoint.Length);
            uint next = answer.startPoint + (uint)answer.arrayPoint.Length;
            if (next == read.Length)
               return false;
            BluetoothService.ReadTareTableDevice(device, next);
            return true;
         });
         Assert.Equal(table.Select(p => (p.number, p.litrs, p.freq, p.parrets)), read.Select(p => (p.number, p.litrs, p.freq, p.parrets)));
      }

      [Fact]
      public void AnAutomaticCalibrationStartedPausedAndFinishedGivesItsPointsInOrder()
      {
         // the calibration pours into the tank and leaves its settings, its readings and a finished table behind
         _restore.Add(BleFixture.Keep("AGLS-200117", "_fill0", "_autoTare", "_autoReadings", "_finished"));
         var (device, config) = _ble.Connect("AGLS-200117");
         var mode = (DeviceLlsParam)config;
         mode.outFreqMode = 3;
         mode.NeedUpdateAdd(DeviceLlsParam.PARAM_OUT_FREQ_MODE);
         Assert.True(_ble.Write(device, mode.GetToWrite(true, mode.NeedUpdate, "testtest")).IsSuccess);
         var settings = new AutoTareParam { tank = 3, colPoints = 3, timeout = 1, paramVZO = 1250 };
         var write = new DeviceLlsParam();
         write.SetOnlyAutoTareParam(settings);
         Assert.True(_ble.Write(device, write.GetToWrite(true, write.NeedUpdate, "testtest")).IsSuccess);

         Assert.False(WriteState(device, StateAutotareEnum.Start));
         Assert.True(WriteState(device, StateAutotareEnum.Pause));
         BleFixture.OnUi(() => BluetoothService.SetAutoCalibration(device, true));
         var open = ReadingWhen(device, r => r.TaringProcessStarted);
         Assert.Equal((StateAutotareEnum.Pause, false, 0u), (open.stateAutotareEnum, open.IsPump, open.countImp));

         Assert.True(WriteState(device, StateAutotareEnum.Start));
         ReadingWhen(device, r => r.stateAutotareEnum == StateAutotareEnum.Start && r.IsPump && r.CountPointsPassed == 1);
         Assert.True(WriteState(device, StateAutotareEnum.Pause));
         var paused = ReadingWhen(device, r => r.stateAutotareEnum == StateAutotareEnum.Pause);
         Assert.False(paused.IsPump);
         Assert.Equal(paused.countImp, ReadingWhen(device, r => true).countImp);

         Assert.True(WriteState(device, StateAutotareEnum.Start));
         var finished = ReadingWhen(device, r => r.NeedReadFinishedCalibrationTable);
         Assert.Equal((false, StateAutotareEnum.Stop, (byte)3), (finished.TaringProcessStarted, finished.stateAutotareEnum, finished.CountPointsPassed));
         Assert.InRange(finished.countImp / (0.02f * settings.paramVZO), 3f, 3.5f);

         var points = Enumerable.Range(0, 3).Select(i => BleFixture.Wait<TarePoint>(done =>
         {
            EventHandler<UpdateTarePointEventArgs> handler = null;
            handler = (s, e) =>
            {
               BluetoothService.GetManagerConnectEvent(device).UpdateTarePoint -= handler;
               done(e.AutoTarePoint);
            };
            BluetoothService.GetManagerConnectEvent(device).UpdateTarePoint += handler;
            BluetoothService.GetTarePoint(device, (byte)i);
         })).ToList();
         Assert.Equal(new byte[] { 0, 1, 2 }, points.Select(p => p.number));
         for (int i = 0; i < 3; i++)
            Assert.InRange(points[i].litrs, i + 1, i + 1.5f);
         Assert.True(points[0].parrets < points[1].parrets && points[1].parrets < points[2].parrets);
         Assert.True(points[0].freq < points[1].freq && points[1].freq < points[2].freq);
      }
   }
}
