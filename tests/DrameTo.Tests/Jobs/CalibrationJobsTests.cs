using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using DrameTo.Classes;
using DrameTo.MyElements;
using DrameTo.Tests.Ble;
using Plugin.BLE.Simulation;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;

namespace DrameTo.Tests.Jobs
{
   /// <summary>
   /// Jobs 5-7 of the app: manual calibration, automatic calibration and the tare table's actions, reached as a user
   /// does: the sensor list, the sensor's page, SETTINGS, the menu item.
   /// </summary>
   [Collection("Ble")]
   public class CalibrationJobsTests : IDisposable
   {
      const string PASSWORD = "tarejobs";
      /// <summary>The add-row sound (one beep) and the finish sound (three) of tag 0, as the audio stand-in records them.</summary>
      const string ONE_BEEP = "stream (3244 bytes)", THREE_BEEPS = "stream (12844 bytes)";

      readonly BleFixture _ble;
      readonly List<Action> _restore = new List<Action>();

      public CalibrationJobsTests(BleFixture ble)
      {
         _ble = ble;
         Keep(nameof(ManualTareParam));
         Keep(nameof(ManualTareBackup));
         Keep(nameof(AutoTareParam));
         Keep("GetEMailTareTable");
         Keep("GetSoundAddRowManualTare");
         Keep("GetSoundFinishAutoTare");
      }

      /// <summary>Puts back the sensors' state and the app's settings that a test changed.</summary>
      public void Dispose()
      {
         foreach (var restore in Enumerable.Reverse(_restore))
            restore();
      }

      void Keep(string key)
      {
         string value = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(key, null);
         _restore.Add(() =>
         {
            if (value == null)
               Plugin.Settings.CrossSettings.Current.Remove(key);
            else
               Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(key, value);
         });
      }

      /// <summary>The sensor with a password of its own, which the app knows from an earlier visit, so SETTINGS opens
      /// the menu without the change that the default password asks for; both are put back at the end.</summary>
      SimulatedSensor Sensor(string name)
      {
         var sensor = SimulatedSensors.All.First(s => s.Name == name);
         var settings = SettingsClass.GetIndividualSensorSettings(name);
         string sensorPassword = sensor.Password, appPassword = settings.password;
         sensor.Password = PASSWORD;
         settings.password = PASSWORD;
         SettingsClass.SaveIndividualSensorSettings(name, settings);
         _restore.Add(() =>
         {
            sensor.Password = sensorPassword;
            settings.password = appPassword;
            SettingsClass.SaveIndividualSensorSettings(name, settings);
         });
         return sensor;
      }

      /// <summary>Taps the sensor in the list, waits for its page to connect, taps SETTINGS and returns the menu.</summary>
      static T OpenMenu<T>(AppDriver app, string name) where T : Page
      {
         app.TapSensor(name);
         var page = app.WaitPage<ItemBleDevicesPage>();
         var isConnect = typeof(BaseCarouselPage).GetField("_isConnect", BindingFlags.Instance | BindingFlags.NonPublic);
         AppDriver.WaitUntil(() => (bool)isConnect.GetValue(page), name + " connected");
         AppDriver.Tap(page, "buttonConfig");
         return app.WaitPage<T>();
      }

      static T Find<T>(Element root) where T : Element => AppDriver.OnUi(() => Descendants(root).OfType<T>().First());

      static IEnumerable<Element> Descendants(Element element)
      {
         yield return element;
         foreach (Element child in ((IElementController)element).LogicalChildren)
            foreach (var descendant in Descendants(child))
               yield return descendant;
      }

      static void TapRow(ListView listView, int index) => AppDriver.OnUi(() =>
         listView.NotifyRowTapped(index, ((ITemplatedItemsView<Cell>)listView).TemplatedItems[index]));

      /// <summary>Taps the editor's Save.</summary>
      static void Save(Page editor) => AppDriver.OnUi(() => ((IMenuItemController)editor.ToolbarItems[0]).Activate());

      /// <summary>Taps row of the settings list, types text into the editor it opens (or picks the entry named text
      /// in a list) and saves; returns once the settings page is back on top.</summary>
      static void Edit<TSettings>(AppDriver app, TSettings settings, int row, string text) where TSettings : Page
      {
         TapRow(Find<ListView>(settings), row);
         AppDriver.WaitUntil(() => app.Current is BaseEditPage, "an editor");
         var editor = app.Current;
         if (editor is EditCheckListPage)
         {
            var list = Find<ListView>(editor);
            TapRow(list, AppDriver.OnUi(() => ((NameCheck[])list.ItemsSource).ToList().FindIndex(n => n.Name == text)));
         }
         else
            AppDriver.OnUi(() => Find<Entry>(editor).Text = text);
         Save(editor);
         app.WaitPage<TSettings>();
      }

      static List<string> Played() => CrossSimpleAudioPlayer.Played.ToList();

      [Fact]
      public void ManualCalibrationAddsRowsByHandAndByItselfWithItsSoundAndKeepsTheTableAfterLeaving()
      {
         Sensor("TKLS-100234");
         using var app = new AppDriver(_ble);
         SettingsClass.SaveSoundAddRowManualTare(0);
         var menu = OpenMenu<MenuSettingsPage>(app, "TKLS-100234");
         AppDriver.Tap(menu, "bManualCalibration");
         var page = app.WaitPage<ManualCalibrationPage>();
         var table = AppDriver.OnUi(() => page.FindByName<TareTableView>("tareTableView"));

         // settings: auto-fill on, a step of 10 l, no delay
         AppDriver.Tap(table, "abSettings");
         var settings = app.WaitPage<ManualCalibrationParamPage>();
         Edit(app, settings, 0, "Yes");
         Edit(app, settings, 1, "10");
         Edit(app, settings, 2, "0");
         app.Back();
         app.WaitPage<ManualCalibrationPage>();

         AppDriver.Answer(DialogAnswer.Ok());
         AppDriver.Tap(table, "abDeleteAllRow");
         int sounds = Played().Count;
         AppDriver.WaitUntil(() => table.listTareCellItem.Count == 0, "the table cleared");

         // the level steadies: a row is added by itself, with the add-row sound
         var watch = Stopwatch.StartNew();
         while (AppDriver.OnUi(() => table.listTareCellItem.Count) == 0)
         {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "no row added by itself");
            Thread.Sleep(100);
         }
         Assert.Equal(ONE_BEEP, Played().Skip(sounds).Single());

         AppDriver.Tap(table, "abAddRow");
         AppDriver.WaitUntil(() => table.listTareCellItem.Count == 2, "a row added by hand");
         var rows = AppDriver.OnUi(() => table.listTareCellItem.Select(p => (p.CurrentLevel, p.Value)).ToArray());
         Assert.Equal("10", rows[1].CurrentLevel);
         Assert.NotEqual("0", rows[0].Value);

         // leave the page and come back: the table is still there
         app.Back();
         app.WaitPage<MenuSettingsPage>();
         AppDriver.Tap(menu, "bManualCalibration");
         page = app.WaitPage<ManualCalibrationPage>();
         table = AppDriver.OnUi(() => page.FindByName<TareTableView>("tareTableView"));
         Assert.Equal(rows, AppDriver.OnUi(() => table.listTareCellItem.Select(p => (p.CurrentLevel, p.Value)).ToArray()));
      }
   }
}
