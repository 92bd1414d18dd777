/*
 * Checks a wireless sensor's operation-mode write, a sensor's object card, and an AMWL's vibration
 * peak reset and angle zero. Each test opens the sensor through a SensorSession, which sets a
 * password other than the default on both the sensor and the app; its using scope restores the
 * sensor and the stored settings at the end. The static import of AppDriver lets Tap, Find, Press,
 * WaitUntil and OnUi be called unqualified.
 */
using System.Linq;
using Acr.UserDialogs;
using DrameTo.Classes;
using DrameTo.MyElements;
using DrameTo.Resource;
using DrameTo.Tests.Ble;
using TklsConsts;
using Xamarin.Forms;
using Xunit;
using XamarinLibraryTklsPages;
using static DrameTo.Tests.Jobs.AppDriver;

namespace DrameTo.Tests.Jobs
{
   /// <summary>Job 11: a wireless sensor's operation mode, the object card of a sensor, an AMWL's vibration peak and angle zero.</summary>
   [Collection("Ble")]
   public class ModeCardAngleJobTests
   {
      readonly BleFixture _ble;

      public ModeCardAngleJobTests(BleFixture ble) => _ble = ble;

      /// <summary>
      /// Runs once per family, with TMenu as the menu page that family's SETTINGS check opens.
      /// </summary>
      void PutIntoStorageMode<TMenu>(string name) where TMenu : Page
      {
         using var app = new AppDriver(_ble);
         using var sensor = new SensorSession(app, name);
         // The sensor starts in work mode, so checking the first radio button not yet checked
         // selects a different mode.
         sensor.Sensor.Mode = (byte)StatusWirelessSensor.DstWork;
         Tap(sensor.OpenMenu<TMenu>(app), "bSetWorkMode");
         var page = app.WaitPage<OperationModeSetPage>();
         OnUi(() => Find<RadioButton>(page, radio => !radio.IsChecked).IsChecked = true);
         Answer(DialogAnswer.Ok());
         Press(page, "abWriteSettings");
         WaitShown(AGResources.StringPutSensorStorageMode);
         app.WaitPage<ListBleDevicesPage>();
         // After the write, the app shows the storage-mode message and returns to the list, and
         // the sensor's mode is DstOff.
         Assert.Equal((byte)StatusWirelessSensor.DstOff, sensor.Sensor.Mode);
      }

      [Fact]
      public void OperationModeOfLswlAndAmwlIsWrittenToTheSensor()
      {
         PutIntoStorageMode<MenuSettingsLswlPage>("LSWL-300452");
         PutIntoStorageMode<MenuSettingsAmwlPage>("AMWL-400089");
      }

      [Fact]
      public void ObjectCardIsSavedForItsSensorAndItsVehicleNumberListed()
      {
         using var app = new AppDriver(_ble);
         using var lswl = new SensorSession(app, "LSWL-300452");
         Tap(lswl.OpenMenu<MenuSettingsLswlPage>(app), "bObjectCard");
         var card = app.WaitPage<ObjectCardPage>();
         // Opens the row whose cell type is the vehicle number.
         TapRow(Find<ListView>(card), row => ((ConfigurationCellItem)row).configurationCellType == ConfigurationCellType.vehicleNumber);
         var editor = app.WaitPage<EditEntryPage>();
         OnUi(() => Find<Entry>(editor).Text = "A 123 BC");
         Save(editor);
         app.WaitPage<ObjectCardPage>();
         Assert.Contains(OnUi(() => Find<ListView>(card).ItemsSource.Cast<ConfigurationCellItem>().Select(row => row.ValueCell).ToList()), value => value == "A 123 BC");
         Assert.Equal("A 123 BC", SettingsClass.GetIndividualSensorSettings("LSWL-300452").vehicleNumber);
         // Another sensor's stored vehicle number is not this one, so the card is saved per
         // sensor.
         Assert.NotEqual("A 123 BC", SettingsClass.GetIndividualSensorSettings("TKLS-100234").vehicleNumber);

         // the sensor list shows it on that sensor's row
         app.Back();
         app.Back();
         app.Back();
         // The three Backs leave the card, the menu and the sensor's page.
         var list = app.WaitPage<ListBleDevicesPage>();
         WaitUntil(() => list.deviceList.Single(d => d.NameLLS == "LSWL-300452").StrVehicleNumber == "A 123 BC", "the vehicle number in the list");
      }

      [Fact]
      public void AmwlVibrationPeakIsResetAndAngleSetToZero()
      {
         using var app = new AppDriver(_ble);
         using var amwl = new SensorSession(app, "AMWL-400089");
         var view = Find<ItemBleDevicesAmwlView>(amwl.Page);
         // Parses a named span's text as an integer on the UI thread.
         int Shown(string name) => OnUi(() => int.Parse(view.FindByName<Span>(name).Text));

         amwl.Sensor.Vibration = 200;
         // Waits for a peak of at least 195 after the vibration is set to 200.
         WaitUntil(() => Shown("lTextVibrationPeakValue") >= 195, "the vibration peak");
         amwl.Sensor.Vibration = 12;
         Press(view, "bResetPeakValue");
         // After the reset, with vibration now 12, the peak must be below 100.
         Assert.True(Shown("lTextVibrationPeakValue") < 100);

         // the angle as the sensor measures it from the factory's zero, then from the new one
         var restoreZero = BleFixture.Keep(amwl.Sensor.Name, "_zeroRoll", "_zeroTangage");
         WaitUntil(() => Shown("lVertAngle") >= 2, "the angle");
         Press(view, "bSetAngleZero");
         WaitShown(AGResources.StringSettingsHaveBeenSaved);
         // After the new zero is set, the shown angle must fall to 1 or less.
         WaitUntil(() => Shown("lVertAngle") <= 1, "the angle from the new zero");
         restoreZero();
      }
   }
}
