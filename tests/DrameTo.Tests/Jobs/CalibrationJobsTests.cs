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
using DrameTo.Resource;
using DrameTo.Tests.Ble;
using Newtonsoft.Json;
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
         string sensorPassword = sensor.Password, kept = JsonConvert.SerializeObject(settings);
         sensor.Password = settings.password = PASSWORD;
         SettingsClass.SaveIndividualSensorSettings(name, settings);
         _restore.Add(() =>
         {
            sensor.Password = sensorPassword;
            SettingsClass.SaveIndividualSensorSettings(name, JsonConvert.DeserializeObject<IndividualSensorSettings>(kept));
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

      /// <summary>What the dialogs showed from now on, one line each ("[kind] title | message | [buttons]").</summary>
      Shown Dialogs()
      {
         var shown = new Shown();
         UserDialogs.Output = shown;
         _restore.Add(() => UserDialogs.Output = null);
         return shown;
      }

      sealed class Shown : StringWriter
      {
         readonly List<string> _lines = new List<string>();

         public override void WriteLine(string value)
         {
            Console.WriteLine(value);
            lock (_lines)
               _lines.Add(value);
         }

         public void Wait(string text) => AppDriver.WaitUntil(() => { lock (_lines) return _lines.Any(l => l.Contains(text)); }, "a dialog with " + text);
      }

      /// <summary>Taps the manual calibration's calibration actions and returns their page.</summary>
      static ActionTareTablePage OpenActions(AppDriver app, ManualCalibrationPage page)
      {
         AppDriver.Tap(page, "bActionsWithCalibration");
         return app.WaitPage<ActionTareTablePage>();
      }

      /// <summary>Taps load from a file in the calibration actions, picks the file in the list they show and returns
      /// once the manual calibration is back on top.</summary>
      static void LoadFile(AppDriver app, ManualCalibrationPage page, string file)
      {
         AppDriver.Tap(OpenActions(app, page), "bReadWithFile");
         AppDriver.WaitUntil(() => app.Current is XamarinLibrary.SelectPopupList<ActionTareTablePage.DataFile>, "the list of files");
         var files = Find<ListView>(app.Current);
         TapRow(files, AppDriver.OnUi(() => ((IList<ActionTareTablePage.DataFile>)files.ItemsSource).ToList().FindIndex(f => f.Path == file)));
         app.WaitPage<ManualCalibrationPage>();
      }

      static List<(float, ushort, ushort)> Rows(TareTableView table) =>
         AppDriver.OnUi(() => table.listTareCellItem.Select(p => (p.litrs, p.freq, p.parrets)).ToList());

      /// <summary>The folder of the calibration files (the app's files folder); a file of the test is put back as it was.</summary>
      string TableFile(string name)
      {
         string path = Path.Combine(Platform.AppDataPath.Root, "files", "TKLSTool", "CalibrationTables", DateTime.Now.ToString("yyyy.MM.dd") + "_" + name);
         string before = File.Exists(path) ? File.ReadAllText(path) : null;
         _restore.Add(() => { if (before == null) File.Delete(path); else File.WriteAllText(path, before); });
         return path;
      }

      [Fact]
      public void ManualCalibrationAddsRowsByHandAndByItselfWithItsSoundAndKeepsTheTableAfterLeaving()
      {
         // a full tank: the level stays at the top of its range, so it steadies after the eight readings it takes
         var sensor = Sensor("TKLS-100234");
         uint fullTank = sensor.FullTank;
         _restore.Add(() => sensor.FullTank = fullTank);
         sensor.FullTank = sensor.EmptyTank - (sensor.EmptyTank - sensor.ProbeFull) / 2;
         SettingsClass.SaveSoundAddRowManualTare(0);
         using var app = new AppDriver(_ble);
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
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "no row added by itself");
            Thread.Sleep(100);
         }
         Assert.Equal(new[] { ONE_BEEP }, Played().Skip(sounds));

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

      [Fact]
      public void AutomaticCalibrationWithItsSettingsStartsPausesRunsStopsFetchesThePointsAndPlaysTheFinishSound()
      {
         var sensor = Sensor("TKLS-100234");
         var kept = (sensor.OutFreqMode, sensor.Fill, sensor.TareTable);
         var fill0 = typeof(SimulatedSensor).GetField("_fill0", BindingFlags.Instance | BindingFlags.NonPublic);
         object keptFill0 = fill0.GetValue(sensor);
         _restore.Add(() => { (sensor.OutFreqMode, sensor.Fill, sensor.TareTable) = kept; fill0.SetValue(sensor, keptFill0); });
         sensor.OutFreqMode = 3;
         sensor.TareTable = new List<SimulatedTarePoint>();
         SettingsClass.SaveSoundFinishAutoTare(0);
         using var app = new AppDriver(_ble);
         var menu = OpenMenu<MenuSettingsPage>(app, "TKLS-100234");
         AppDriver.Tap(menu, "bAutoCalibration");
         var page = app.WaitPage<AutoCalibrationPage>();
         Label label(string name) => AppDriver.OnUi(() => page.FindByName<Label>(name));
         var table = AppDriver.OnUi(() => page.FindByName<TareTableView>("tareTableView"));

         // settings: a tank of 3 l in 3 points, measured for 1 s, a flow meter of 12.5 pulses a litre
         AppDriver.Tap(page, "bAutoCalibrationOptions");
         var settings = app.WaitPage<AutoCalibrationParamPage>();
         Edit(app, settings, 0, "3");
         Edit(app, settings, 1, "3");
         Edit(app, settings, 3, "1");
         Edit(app, settings, 5, "12.5");
         app.Back();
         app.WaitPage<AutoCalibrationPage>();

         // the first Start opens the calibration in pause, the second runs the pump
         AppDriver.Tap(page, "bAutoCalibrationStart");
         AppDriver.WaitUntil(() => label("labelStart").Text == AGResources.StringPause.ToUpper(), "the calibration paused");
         AppDriver.Tap(page, "bAutoCalibrationStart");
         AppDriver.WaitUntil(() => label("labelNasos").Text == AGResources.StringPumpIsOn.ToUpper(), "the pump on");
         int sounds = Played().Count;
         AppDriver.WaitUntil(() => table.listTareCellItem.Count == 1, "the first point");

         AppDriver.Tap(page, "bAutoCalibrationStop");
         AppDriver.WaitUntil(() => Played().Count > sounds, "the finish sound");
         Assert.Equal(new[] { THREE_BEEPS }, Played().Skip(sounds));
         Assert.Equal(AGResources.StringPumpIsOff.ToUpper(), label("labelNasos").Text);
         var points = AppDriver.OnUi(() => table.listTareCellItem.ToList());
         Assert.Equal(sensor.TareTable.Select(p => (p.Litres, p.Freq, p.Level)), points.Select(p => (p.litrs, p.freq, p.parrets)));
         Assert.InRange(points[0].litrs, 1, 1.5f);
         // the volume poured, from the flow meter's count
         Assert.InRange(float.Parse(label("ltVolumeFilledFuel").Text), points.Last().litrs, 3.5f);

         // the user leaves the page, which turns the calibration's readings off
         app.Back();
         app.WaitPage<MenuSettingsPage>();
      }

      [Fact]
      public void TareTableIsReadFromAndWrittenToTheSensorSavedToAFileLoadedBackAndSentByEMail()
      {
         var sensor = Sensor("LSWL-300452");
         var kept = sensor.TareTable;
         _restore.Add(() => sensor.TareTable = kept);
         sensor.TareTable = kept.Select(p => new SimulatedTarePoint { Litres = p.Litres, Freq = p.Freq, Level = p.Level }).ToList();
         SettingsClass.SaveManualTareParam(new ManualTareParam());
         string file = TableFile("LSWL-300452_ADC.txt");
         string mailFolder = Environment.GetEnvironmentVariable("DRAMETO_MAIL_DIR");
         mailFolder = string.IsNullOrEmpty(mailFolder) ? Path.Combine(Platform.AppDataPath.Root, "mail") : mailFolder;
         var mailsBefore = Directory.Exists(mailFolder) ? Directory.GetFiles(mailFolder) : new string[0];
         using var app = new AppDriver(_ble);
         var dialogs = Dialogs();
         var menu = OpenMenu<MenuSettingsLswlPage>(app, "LSWL-300452");
         AppDriver.Tap(menu, "bManualCalibration");
         var page = app.WaitPage<ManualCalibrationPage>();
         var table = AppDriver.OnUi(() => page.FindByName<TareTableView>("tareTableView"));

         // read from the sensor: the page closes and the manual table shows the sensor's
         AppDriver.Tap(OpenActions(app, page), "bReadWithTkls");
         app.WaitPage<ManualCalibrationPage>();
         Assert.Equal(sensor.TareTable.Select(p => (p.Litres, p.Freq, p.Level)), Rows(table));

         // the last row's litres typed in its cell, then the table written to the sensor
         AppDriver.OnUi(() => ((Cell)((ITemplatedItemsView<Cell>)table.FindByName<ListView>("listViewTare")).TemplatedItems[4]).FindByName<Entry>("labelCurrentLevel").Text = "85");
         var actions = OpenActions(app, page);
         AppDriver.Tap(actions, "bWriteToTkls");
         dialogs.Wait(AGResources.StringCalibrationTableSavedSuccessfully);
         Assert.Equal(Rows(table), sensor.TareTable.Select(p => (p.Litres, p.Freq, p.Level)));
         Assert.Equal(85, sensor.TareTable[4].Litres);

         // saved to a file, and sent by e-mail with the file attached
         AppDriver.Tap(actions, "bWriteToFile");
         AppDriver.WaitUntil(() => File.Exists(file), "the calibration file");
         string text = File.ReadAllText(file);
         Assert.Equal(string.Join(Environment.NewLine, Rows(table).Select(r => r.Item1 + "\t" + r.Item3)), text);
         AppDriver.Answer(DialogAnswer.Ok("fleet@example.com"));
         AppDriver.Tap(actions, "bWriteToMail");
         string mail = null;
         AppDriver.WaitUntil(() => (mail = Directory.Exists(mailFolder) ? Directory.GetFiles(mailFolder).Except(mailsBefore).SingleOrDefault() : null) != null, "the e-mail");
         _restore.Add(() => File.Delete(mail));
         Assert.Equal(new[] { "To: fleet@example.com", "Subject: " + AGResources.StringCalibrationTable, "Attachment: " + file }, File.ReadAllLines(mail).Take(3));
         Assert.EndsWith(text + Environment.NewLine, File.ReadAllText(mail));

         // the table cleared, then loaded back from the file
         app.Back();
         app.WaitPage<ManualCalibrationPage>();
         var written = Rows(table);
         AppDriver.Answer(DialogAnswer.Ok());
         AppDriver.Tap(table, "abDeleteAllRow");
         AppDriver.WaitUntil(() => table.listTareCellItem.Count == 0, "the table cleared");
         LoadFile(app, page, file);
         Assert.Equal(written.Select(r => (r.Item1, (ushort)0, r.Item3)), Rows(table));
      }

      [Fact]
      public void AFrequencyTableLoadedFromAFileUnderTheLevelSettingShowsItsFrequencies()
      {
         Sensor("LSWL-300452");
         SettingsClass.SaveManualTareParam(new ManualTareParam { typeValueTableTare = TypeValueTableTare.ADC });
         string file = TableFile("tank7_FRQ.txt");
         Directory.CreateDirectory(Path.GetDirectoryName(file));
         File.WriteAllText(file, "[TANK]=tank 7" + Environment.NewLine + "0\t500" + Environment.NewLine + "50\t1500");
         using var app = new AppDriver(_ble);
         var menu = OpenMenu<MenuSettingsLswlPage>(app, "LSWL-300452");
         AppDriver.Tap(menu, "bManualCalibration");
         var page = app.WaitPage<ManualCalibrationPage>();
         var table = AppDriver.OnUi(() => page.FindByName<TareTableView>("tareTableView"));

         LoadFile(app, page, file);
         Assert.Equal(new[] { ("0", "500"), ("50", "1500") }, AppDriver.OnUi(() => table.listTareCellItem.Select(p => (p.CurrentLevel, p.Value)).ToArray()));
      }
   }
}
