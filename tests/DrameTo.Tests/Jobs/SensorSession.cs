using System;
using System.Linq;
using DrameTo.Classes;
using Newtonsoft.Json;
using Plugin.BLE.Simulation;
using Xamarin.Forms;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;

namespace DrameTo.Tests.Jobs
{
   /// <summary>
   /// A sensor opened as a user opens it, its row and then SETTINGS, with a password other than the default one on
   /// the sensor and in the app's stored settings, so that the check leads straight to the family's menu (the default
   /// password's forced change is another job's). At the end the sensor, its log and its stored settings are as before.
   /// </summary>
   sealed class SensorSession : IDisposable
   {
      public const string PASSWORD = "jobsB-42";

      readonly string _name, _settings;
      readonly Action _restore;

      public SensorSession(AppDriver app, string name)
      {
         _name = name;
         Sensor = SimulatedSensors.All.Single(s => s.Name == name);
         _restore = Ble.BleFixture.Keep(name);
         Settings = SettingsClass.GetIndividualSensorSettings(name);
         _settings = JsonConvert.SerializeObject(Settings);
         Sensor.Password = Settings.password = PASSWORD;
         SettingsClass.SaveIndividualSensorSettings(name, Settings);

         app.TapSensor(name);
         Page = app.WaitPage<ItemBleDevicesPage>();
         // connected: the information list shows the firmware version that the configuration read brought
         AppDriver.WaitUntil(() => Page.FindByName<ListView>("listView").ItemsSource.Cast<ConfigurationCellItem>().First().ValueCell
            == Settings.GetStringNumberFW() && Settings.numberFW > 0, name + " connected");
      }

      public SimulatedSensor Sensor { get; }

      public IndividualSensorSettings Settings { get; }

      public ItemBleDevicesPage Page { get; }

      /// <summary>SETTINGS: the password check opens the family's menu.</summary>
      public T OpenMenu<T>(AppDriver app) where T : Page
      {
         AppDriver.Tap(Page, "buttonConfig");
         return app.WaitPage<T>();
      }

      public void Dispose()
      {
         _restore();
         SettingsClass.SaveIndividualSensorSettings(_name, JsonConvert.DeserializeObject<IndividualSensorSettings>(_settings));
      }
   }
}
