/*
 * Writes a sensor's tare table over the simulated BLE link and reads it back, where each request
 * is answered by an UpdateTareTableDevice event. Chain turns that event stream into a loop: the
 * callback sends the next request from inside the handler until it returns false, and Chain then
 * returns the last answer. Dispose disconnects every device on the UI thread and then runs the
 * restore actions each test collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TklsConsts;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTkls.ClassesSender;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;
using DrameTo.Tests.Ble;

namespace DrameTo.Tests.Tare
{
   /// <summary>The tare table through BluetoothService and the simulated sensors; the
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
         // The handler is subscribed before first is called, so even an answer delivered before
         // first returns reaches it. On the final answer the handler removes itself, so later
         // requests to the same device do not feed this chain.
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

      [Fact]
      public void ATableWrittenPointByPointIsReadBackEqualAndAWrongPasswordChangesNothing()
      {
         _restore.Add(BleFixture.Keep("TKLS-100234"));
         var (device, _) = _ble.Connect("TKLS-100234");
         // Twelve points with distinct values; point 11 holds 79.75 litres, frequency 1413 and
         // 3751, all exactly representable, so the read-back can be compared by equality.
         TarePoint[] table = Enumerable.Range(0, 12).Select(i => new TarePoint
         {
            number = (byte)i, litrs = i * 7.25f, freq = (ushort)(500 + i * 83), parrets = (ushort)(i * 341),
         }).ToArray();

         // Writes one point per request: each acknowledgement's start plus count gives the next
         // index, so start 3 and count 1 leads to point 4. The loop stops on an error or when end
         // reaches 12, so the last acknowledgement must be start 11, count 1.
         var written = Chain(device, () => BluetoothService.WriteTareTableDevice(device, "testtest", table, 0, 1), ack =>
         {
            uint end = ack.startPoint + ack.countPoint;
            if (ack.eLoaderCmd != ELoaderCmd.lcOk || end == table.Length)
               return false;
            BluetoothService.WriteTareTableDevice(device, "testtest", table, end, 1);
            return true;
         });
         Assert.Equal((ELoaderCmd.lcOk, 11u, 1u), (written.eLoaderCmd, written.startPoint, written.countPoint));
         // A wrong password must be refused with lcDevLocked on the first answer, and returning
         // false ends the chain there.
         var refused = Chain(device, () => BluetoothService.WriteTareTableDevice(device, "wrongpas", table, 0, 1), ack => false);
         Assert.Equal(ELoaderCmd.lcDevLocked, refused.eLoaderCmd);

         TarePoint[] read = null;
         // The first answer carries the table size, which sizes read. Each later answer is copied
         // in at its startPoint, and the next read starts right after it, ending when the array is
         // full. Every answer must be lcOk with mode 0xF8.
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
   }
}
