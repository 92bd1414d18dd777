/*
 * Starts the app through AppDriver against the shared BleFixture's simulated sensors. It checks
 * that the flyout is the main menu and that the detail navigation page shows the sensor list. It
 * then waits until the list holds a row for each simulated sensor, compares the names, and checks
 * each row's cell type (by sensor family) and binding context. Reads of the list and its cells run
 * on the UI thread through BleFixture.OnUi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrameTo.Cells;
using DrameTo.Tests.Ble;
using Plugin.BLE.Simulation;
using Xamarin.Forms;
using Xunit;

namespace DrameTo.Tests.App
{
   /// <summary>The app started the way Android starts it, against the default simulated sensors.</summary>
   [Collection("Ble")]
   public class AppStartTests
   {
      readonly BleFixture _ble;

      public AppStartTests(BleFixture ble) => _ble = ble;

      [Fact]
      public void StartShowsMenuAndTheSensorListWithOneRowPerSensorInItsFamilysCell()
      {
         using var app = new Jobs.AppDriver(_ble);
         var main = app.Main;
         Assert.IsType<MainMenuPage>(main.Flyout);
         var list = Assert.IsType<ListBleDevicesPage>(((NavigationPage)main.Detail).CurrentPage);

         // The cell type is keyed by sensor family, so a simulated sensor whose family is missing
         // here makes the lookup in the loop below throw KeyNotFoundException.
         var cellOfFamily = new Dictionary<string, Type> { ["TKLS"] = typeof(LlsItemCell), ["AGLS"] = typeof(LlsItemCell), ["LSWL"] = typeof(LlsItemLswlCell), ["AMWL"] = typeof(AngleItemCell) };
         var family = SimulatedSensors.All.ToDictionary(s => s.Name, s => s.Family);
         var names = family.Keys.OrderBy(n => n).ToArray();
         // The wait only needs at least as many rows as names; an extra or duplicated row then
         // fails the sorted comparison below.
         Jobs.AppDriver.WaitUntil(() => list.deviceList.Count >= names.Length, "the list");
         Assert.Equal(names, BleFixture.OnUi(() => list.deviceList.Select(d => d.NameLLS).OrderBy(n => n).ToArray()));

         var cells = BleFixture.OnUi(() =>
         {
            var listView = list.FindByName<ListView>("listView");
            // Cell i of TemplatedItems is paired with device i, so this check relies on the list's
            // rows following deviceList's order.
            return list.deviceList.Select((d, i) => (d, cell: (Cell)((ITemplatedItemsView<Cell>)listView).TemplatedItems[i])).ToList();
         });
         foreach (var (device, cell) in cells)
         {
            Assert.IsType(cellOfFamily[family[device.NameLLS]], cell);
            Assert.Same(device, cell.BindingContext);
         }
      }
   }
}
