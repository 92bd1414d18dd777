using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.OS;
using DrameTo.Cells;
using DrameTo.Tests.Ble;
using Plugin.BLE.Simulation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using XamarinLibrary.Droid.Dependency;
using XamarinLibraryTkls;

namespace DrameTo.Tests.App
{
   /// <summary>The app started the way Android starts it, against the default simulated sensors.</summary>
   [Collection("Ble")]
   public class AppStartTests : IDisposable
   {
      class AppActivity : FormsAppCompatActivity
      {
         protected override void OnCreate(Bundle savedInstanceState)
         {
            base.OnCreate(savedInstanceState);
            DroidManagerScreenBright.InitDependency("DrameTo test");
            DroidManagerVersion.InitDependency(this);
            LoadApplication(new DrameTo.App());
         }
      }

      readonly BleFixture _ble;

      public AppStartTests(BleFixture ble) => _ble = ble;

      /// <summary>The app's list took over BluetoothService: the other tests get the fixture's list back.</summary>
      public void Dispose() => BleFixture.OnUi(() => BluetoothService.Init(_ble.Devices, (state, isEmpty) => { }, new Dictionary<string, IndividualSensorSettings>(), error => { }));

      [Fact]
      public void StartShowsMenuAndTheSensorListWithOneRowPerSensorInItsFamilysCell()
      {
         var activity = new AppActivity();
         BleFixture.OnUi(() => { activity.PerformCreate(null); activity.PerformResume(); });

         var main = Assert.IsType<MainPageTkls>(BleFixture.OnUi(() => Application.Current.MainPage));
         Assert.IsType<MainMenuPage>(main.Flyout);
         var list = Assert.IsType<ListBleDevicesPage>(((NavigationPage)main.Detail).CurrentPage);

         var cellOfFamily = new Dictionary<string, Type> { ["TKLS"] = typeof(LlsItemCell), ["AGLS"] = typeof(LlsItemCell), ["LSWL"] = typeof(LlsItemLswlCell), ["AMWL"] = typeof(AngleItemCell) };
         var family = SimulatedSensors.All.ToDictionary(s => s.Name, s => s.Family);
         var names = family.Keys.OrderBy(n => n).ToArray();
         var watch = Stopwatch.StartNew();
         while (BleFixture.OnUi(() => list.deviceList.Count) < names.Length && watch.Elapsed < TimeSpan.FromSeconds(10))
            Thread.Sleep(100);
         Assert.Equal(names, BleFixture.OnUi(() => list.deviceList.Select(d => d.NameLLS).OrderBy(n => n).ToArray()));

         var cells = BleFixture.OnUi(() =>
         {
            var listView = list.FindByName<ListView>("listView");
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
