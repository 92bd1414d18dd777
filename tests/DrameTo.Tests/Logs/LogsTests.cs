/*
 * Reads and clears sensor event logs over simulated BLE. Logs sends a command and waits for the
 * next UpdateLogsDevice event on the device's ManagerConnectEvent. It subscribes before sending,
 * so a quick reply is not missed. Paging works by asking for entries from the count already read
 * until the total from the count reply is reached. Dispose disconnects every device and then runs
 * the restore actions queued by tests that change a sensor, such as clearing its log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTkls.ClassesSender;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;
using DrameTo.Tests.Ble;

namespace DrameTo.Tests.Logs
{
   /// <summary>The event log against the default sensors file; a log cleared is put back after the test.</summary>
   [Collection("Ble")]
   public class LogsTests : IDisposable
   {
      readonly BleFixture _ble;
      /// <summary>
      /// Actions from BleFixture.Keep that put changed sensors back; Dispose runs them in order.
      /// </summary>
      readonly List<Action> _restore = new List<Action>();

      public LogsTests(BleFixture ble)
      {
         _ble = ble;
      }

      public void Dispose()
      {
         BleFixture.OnUi(() => BluetoothService.DisconnectAllDevices());
         _restore.ForEach(restore => restore());
      }

      /// <summary>
      /// subscribe is curried: given the device's event manager, it returns an action that attaches
      /// done to one of its events.
      /// </summary>
      static T Answer<T>(BaseDeviceBle device, Func<ManagerConnectEvent, Action<Action<T>>> subscribe, Action send) => BleFixture.Wait<T>(done =>
      {
         subscribe(BluetoothService.GetManagerConnectEvent(device))(done);
         send();
      });

      static LogsDeviceResult Logs(BaseDeviceBle device, Action send) =>
         Answer<LogsDeviceResult>(device, m => done => m.UpdateLogsDevice += (s, e) => done(e.LogsDevice), send);

      [Fact]
      public void ALogLongerThanAPageIsReadInFullAndInOrderWithItsDetails()
      {
         var (device, _) = _ble.Connect("TKLS-100234");
         // The first request reads only the count; modeReadWrite 250 with readCountLogs set marks
         // the count reply.
         var count = Logs(device, () => BluetoothService.ReadCountLogsDevice(device));
         Assert.True(count.eLoaderCmd == eLoaderCmds.OK && count.modeReadWrite == 250 && count.readCountLogs);

         var items = new List<LogsDeviceItem>();
         int pages = 0;
         // Each page is asked for from items.Count, and its startPoint must equal that offset, so
         // gaps or overlaps fail.
         while (items.Count < count.countPoint)
         {
            var page = Logs(device, () => BluetoothService.ReadLogsDevice(device, (uint)items.Count));
            Assert.True(page.eLoaderCmd == eLoaderCmds.OK && !page.readCountLogs && page.startPoint == items.Count && page.arrayLogsDeviceItem.Length > 0);
            items.AddRange(page.arrayLogsDeviceItem);
            pages++;
         }
         // More than one page proves the paging path ran rather than a single reply.
         Assert.True(pages > 1);
         Assert.Equal((int)count.countPoint, items.Count);
         Assert.Equal(new[] { 242, 2, 244, 243, 244, 3, 2, 244 }, items.Take(8).Select(i => i.command));
         // The timestamps are already in non-decreasing order.
         Assert.Equal(items.Select(i => i.dtFix).OrderBy(t => t), items.Select(i => i.dtFix));
         Assert.Equal(new DateTime(2023, 11, 20, 7, 20, 5, DateTimeKind.Utc), items[1].dtFix.ToUniversalTime());
         Assert.Equal(("TKLS-01.58", "TKLS-01.59"), (items[1].ParseFW().verFW, items[5].ParseFW().verFW));
         // ParseParam yields (type, newValue) pairs for parameter-change entries.
         Assert.Equal(new[] { (0, "1"), (2, "19200") }, items[2].ParseParam().Select(p => (p.type, p.newValue)));
         Assert.Equal(new[] { (16, "1500"), (17, "500"), (46, "0 - 4095") }, items[7].ParseParam().Select(p => (p.type, p.newValue)));
      }

      [Fact]
      public void ClearingTheLogIsRefusedWithAWrongPasswordAndLeavesTheRemovalWithTheRightOne()
      {
         // Registered before the clear so that the sensor's log is put back even if an assert
         // fails.
         _restore.Add(BleFixture.Keep("AGLS-200117"));
         var (device, _) = _ble.Connect("AGLS-200117");
         uint serial = (uint)device.SerialNumberLLS;
         var refused = Logs(device, () => BluetoothService.ClearLogsDevice(device, "wrongpas", serial));
         Assert.Equal(eLoaderCmds.ERR_PASSWORD, refused.eLoaderCmd);
         // The refused clear left the log in place, with at least two entries.
         Assert.True(Logs(device, () => BluetoothService.ReadCountLogsDevice(device)).countPoint >= 2);

         var cleared = Logs(device, () => BluetoothService.ClearLogsDevice(device, "testtest", serial));
         // A successful clear replies OK with 242.
         Assert.Equal((eLoaderCmds.OK, 242), (cleared.eLoaderCmd, (int)cleared.modeReadWrite));
         // The cleared log holds one entry, the 242 record of the clear; reading at offset 1 is
         // past the end and gives ERR_ADDR.
         Assert.Equal(1u, Logs(device, () => BluetoothService.ReadCountLogsDevice(device)).countPoint);
         Assert.Equal(242, Logs(device, () => BluetoothService.ReadLogsDevice(device, 0)).arrayLogsDeviceItem.Single().command);
         Assert.Equal(eLoaderCmds.ERR_ADDR, Logs(device, () => BluetoothService.ReadLogsDevice(device, 1)).eLoaderCmd);
      }
   }
}
