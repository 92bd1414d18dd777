using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using DrameTo.Classes;
using DrameTo.MyElements;
using DrameTo.Resource;
using DrameTo.Tests.Ble;
using FFImageLoading.Forms;
using Plugin.BLE.Simulation;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;
using static DrameTo.Tests.Jobs.AppDriver;

namespace DrameTo.Tests.Jobs
{
   /// <summary>
   /// Jobs 5-7: manual calibration, automatic calibration and the tare table's actions, reached as a user reaches
   /// them: the sensor list, the sensor's page, SETTINGS, the menu item.
   /// </summary>
   [Collection("Ble")]
   public class CalibrationJobsTests : IDisposable
   {
      /// <summary>The add-row sound (one beep) and the finish sound (three) of tag 0, as the audio stand-in records them.</summary>
      const string ONE_BEEP = "stream (3244 bytes)", THREE_BEEPS = "stream (12844 bytes)";

      readonly BleFixture _ble;
      readonly List<Action> _restore = new List<Action>();

      public CalibrationJobsTests(BleFixture ble)
      {
         _ble = ble;
         foreach (string key in new[] { nameof(ManualTareParam), nameof(ManualTareBackup), nameof(AutoTareParam), "GetSoundAddRowManualTare", "GetSoundFinishAutoTare" })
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
      }

      /// <summary>Puts back the calibration settings a test changed.</summary>
      public void Dispose() => _restore.ForEach(restore => restore());

      static TareTableView Table(Page page) => OnUi(() => page.FindByName<TareTableView>("tareTableView"));

      static List<(float, ushort, ushort)> Rows(TareTableView table) =>
         OnUi(() => table.listTareCellItem.Select(p => (p.litrs, p.freq, p.parrets)).ToList());

      static List<string> Played() => CrossSimpleAudioPlayer.Played.ToList();

      /// <summary>Taps the settings row named row, types text into the editor it opens (or picks the entry named text
      /// in a list) and saves; returns once the settings page is back on top.</summary>
      static void Edit<TSettings>(AppDriver app, TSettings settings, string row, string text) where TSettings : Page
      {
         TapRow(Find<ListView>(settings), item => ((ConfigurationCellItem)item).NameCell == row);
         WaitUntil(() => app.Current is BaseEditPage, "the editor of " + row);
         var editor = app.Current;
         if (editor is EditCheckListPage)
            TapRow(Find<ListView>(editor), item => ((NameCheck)item).Name == text);
         else
            OnUi(() => Find<Entry>(editor).Text = text);
         Save(editor);
         app.WaitPage<TSettings>();
      }

      /// <summary>Taps the manual calibration's calibration actions and returns their page.</summary>
      static ActionTareTablePage OpenActions(AppDriver app, ManualCalibrationPage page)
      {
         Tap(page, "bActionsWithCalibration");
         return app.WaitPage<ActionTareTablePage>();
      }

      /// <summary>Load from a file in the calibration actions: the file picked in the list they show; returns once the
      /// manual calibration is back on top.</summary>
      static void LoadFile(AppDriver app, ManualCalibrationPage page, string file)
      {
         Tap(OpenActions(app, page), "bReadWithFile");
         WaitUntil(() => app.Current is XamarinLibrary.SelectPopupList<ActionTareTablePage.DataFile>, "the list of files");
         TapRow(Find<ListView>(app.Current), item => ((ActionTareTablePage.DataFile)item).Path == file);
         app.WaitPage<ManualCalibrationPage>();
      }

      /// <summary>Where the calibration actions save a table of the sensor today (the app's files folder).</summary>
      static string TableFile(string name) =>
         Path.Combine(Platform.AppDataPath.Root, "files", "TKLSTool", "CalibrationTables", DateTime.Now.ToString("yyyy.MM.dd") + "_" + name);

      [Fact]
      public void ManualCalibrationAddsRowsByHandAndByItselfWithItsSoundAndKeepsTheTableAfterLeaving()
      {
         SettingsClass.SaveSoundAddRowManualTare(0);
         using var app = new AppDriver(_ble);
         using var tkls = new SensorSession(app, "TKLS-100234");
         var menu = tkls.OpenMenu<MenuSettingsPage>(app);
         Tap(menu, "bManualCalibration");
         var table = Table(app.WaitPage<ManualCalibrationPage>());

         // settings: auto-fill on, a step of 10 l, no delay
         Tap(table, "abSettings");
         var settings = app.WaitPage<ManualCalibrationParamPage>();
         Edit(app, settings, AGResources.StringAutoFillValues, "Yes");
         Edit(app, settings, AGResources.StringCalibrationStep, "10");
         Edit(app, settings, AGResources.StringDelayBeforeAutoFill, "0");
         app.Back();
         app.WaitPage<ManualCalibrationPage>();

         Answer(DialogAnswer.Ok());
         Tap(table, "abDeleteAllRow");
         WaitUntil(() => table.listTareCellItem.Count == 0, "the table cleared");
         int sounds = Played().Count;

         // the tank filled up: the level stays at the top of its range and steadies after eight readings; a row is
         // added by itself, with the add-row sound
         tkls.Sensor.FullTank = tkls.Sensor.EmptyTank - (tkls.Sensor.EmptyTank - tkls.Sensor.ProbeFull) / 2;
         WaitUntil(() => table.listTareCellItem.Count == 1 || Played().Count > sounds, "a row added by itself");
         WaitUntil(() => table.listTareCellItem.Count == 1 && Played().Count > sounds, "a row added by itself and its sound");
         Assert.Equal(new[] { ONE_BEEP }, Played().Skip(sounds));

         Tap(table, "abAddRow");
         WaitUntil(() => table.listTareCellItem.Count == 2, "a row added by hand");
         var rows = OnUi(() => table.listTareCellItem.Select(p => (p.CurrentLevel, p.Value)).ToArray());
         Assert.Equal(("0", "10"), (rows[0].CurrentLevel, rows[1].CurrentLevel));
         Assert.Equal(new[] { "4095", "4095" }, rows.Select(r => r.Value));
         // a row's entries are drawn by the app's entry renderer, centred
         var cell = OnUi(() => ((ITemplatedItemsView<Cell>)table.FindByName<ListView>("listViewTare")).TemplatedItems[1]);
         Assert.Equal(new[] { Android.Views.GravityFlags.Center, Android.Views.GravityFlags.Center },
            FindAll<ExtendedEntry>(cell).Select(entry => RendererOf<DrameTo.Droid.ExtendedEntryRenderer>(entry).Control.Gravity));

         // leave the page and come back: the table is still there
         app.Back();
         app.WaitPage<MenuSettingsPage>();
         Tap(menu, "bManualCalibration");
         table = Table(app.WaitPage<ManualCalibrationPage>());
         Assert.Equal(rows, OnUi(() => table.listTareCellItem.Select(p => (p.CurrentLevel, p.Value)).ToArray()));
      }

      [Fact]
      public void ManualCalibrationWithADelayAddsARowByItselfOnceTheLevelHasRestedAndTheDelayPassed()
      {
         SettingsClass.SaveManualTareParam(new ManualTareParam { IsAutoSubstitution = true, TimeFix = 3 });
         SettingsClass.SaveManualTareBackup(new ManualTareBackup());
         using var app = new AppDriver(_ble);
         using var lswl = new SensorSession(app, "LSWL-300452");
         Tap(lswl.OpenMenu<MenuSettingsLswlPage>(app), "bManualCalibration");
         var table = Table(app.WaitPage<ManualCalibrationPage>());

         // the level at rest steadies after nine readings; the row waits for the delay
         WaitUntil(() => ((FileImageSource)table.FindByName<CachedImage>("iStatusLevel").Source).File == "TareTableStable.png", "the level steady", TimeSpan.FromSeconds(40));
         Assert.Empty(Rows(table));
         WaitUntil(() => table.listTareCellItem.Count == 1, "a row added by itself", TimeSpan.FromSeconds(40));
         // the level held, as the page shows it
         Assert.Equal(OnUi(() => table.FindByName<Label>("ltextLevelAdcFr").Text), Rows(table)[0].Item3.ToString());
      }

      [Fact]
      public void AutomaticCalibrationWithItsSettingsStartsPausesRunsStopsFetchesThePointsAndPlaysTheFinishSound()
      {
         SettingsClass.SaveSoundFinishAutoTare(0);
         using var app = new AppDriver(_ble);
         var sensor = SimulatedSensors.All.Single(s => s.Name == "TKLS-100234");
         // the calibration pours into the tank and leaves its settings and a finished table: all put back with the rest
         _restore.Add(BleFixture.Keep(sensor.Name, "_fill0", "_autoTare", "_autoReadings", "_finished"));
         // the frequency output in its auto-calibration mode, which the menu asks for
         sensor.OutFreqMode = 3;
         using var tkls = new SensorSession(app, "TKLS-100234");
         var menu = tkls.OpenMenu<MenuSettingsPage>(app);
         Tap(menu, "bAutoCalibration");
         var page = app.WaitPage<AutoCalibrationPage>();
         string Text(string label) => OnUi(() => page.FindByName<Label>(label).Text);
         var table = Table(page);

         // settings: a tank of 3 l in 3 points, measured for 1 s, a flow meter of 12.5 pulses a litre
         Tap(page, "bAutoCalibrationOptions");
         var settings = app.WaitPage<AutoCalibrationParamPage>();
         Edit(app, settings, AGResources.StringVolumeCalibratedTank, "3");
         Edit(app, settings, AGResources.StringNumberCalibrationPoints, "3");
         Edit(app, settings, AGResources.StringPeriodFuelLevelMeasuring, "1");
         Edit(app, settings, AGResources.StringFlowmeterSettings, "12.5");
         app.Back();
         app.WaitPage<AutoCalibrationPage>();

         // the first Start opens the calibration in pause, the second runs the pump
         Tap(page, "bAutoCalibrationStart");
         WaitUntil(() => Text("labelStart") == AGResources.StringPause.ToUpper(), "the calibration paused");
         Tap(page, "bAutoCalibrationStart");
         WaitUntil(() => Text("labelNasos") == AGResources.StringPumpIsOn.ToUpper(), "the pump on");
         int sounds = Played().Count;
         WaitUntil(() => table.listTareCellItem.Count == 1, "the first point");

         Tap(page, "bAutoCalibrationStop");
         WaitUntil(() => Played().Count > sounds, "the finish sound");
         Assert.Equal(new[] { THREE_BEEPS }, Played().Skip(sounds));
         Assert.Equal(AGResources.StringPumpIsOff.ToUpper(), Text("labelNasos"));
         var points = Rows(table);
         Assert.Equal(tkls.Sensor.TareTable.Select(p => (p.Litres, p.Freq, p.Level)), points);
         Assert.InRange(points[0].Item1, 1, 1.5f);
         // the volume poured, from the flow meter's count
         Assert.InRange(float.Parse(Text("ltVolumeFilledFuel")), points.Last().Item1, 3.5f);

         // the user leaves the page, which turns the calibration's readings off
         app.Back();
         app.WaitPage<MenuSettingsPage>();
      }

      [Fact]
      public void TareTableIsReadFromAndWrittenToTheSensorSavedToAFileLoadedBackAndSentByEMail()
      {
         SettingsClass.SaveManualTareParam(new ManualTareParam());
         using var app = new AppDriver(_ble);
         using var lswl = new SensorSession(app, "LSWL-300452");
         var sensorTable = lswl.Sensor.TareTable;
         Tap(lswl.OpenMenu<MenuSettingsLswlPage>(app), "bManualCalibration");
         var page = app.WaitPage<ManualCalibrationPage>();
         var table = Table(page);

         // read from the sensor: the page closes and the manual table shows the sensor's
         Tap(OpenActions(app, page), "bReadWithTkls");
         WaitShown(AGResources.StringCalibrationTableReadSuccessfully);
         app.WaitPage<ManualCalibrationPage>();
         Assert.Equal(sensorTable.Select(p => (p.Litres, p.Freq, p.Level)), Rows(table));

         // the last row's litres typed in its cell, then the table written to the sensor
         OnUi(() => ((Cell)((ITemplatedItemsView<Cell>)table.FindByName<ListView>("listViewTare")).TemplatedItems[4]).FindByName<Entry>("labelCurrentLevel").Text = "85");
         var actions = OpenActions(app, page);
         Tap(actions, "bWriteToTkls");
         WaitShown(AGResources.StringCalibrationTableSavedSuccessfully);
         Assert.Equal(85, lswl.Sensor.TareTable[4].Litres);
         Assert.Equal(Rows(table), lswl.Sensor.TareTable.Select(p => (p.Litres, p.Freq, p.Level)));

         // saved to a file, and sent by e-mail with the file attached
         string file = TableFile("LSWL-300452_ADC.txt");
         Tap(actions, "bWriteToFile");
         WaitShown(AGResources.StringCalibrationTableSavedSuccessfully);
         string text = File.ReadAllText(file);
         Assert.Equal(string.Join(Environment.NewLine, Rows(table).Select(r => r.Item1 + "\t" + r.Item3)), text);
         string mailFolder = Path.Combine(Platform.AppDataPath.Root, "mail");
         Answer(DialogAnswer.Ok("fleet@example.com"));
         Tap(actions, "bWriteToMail");
         string mail = null;
         WaitUntil(() => (mail = Directory.Exists(mailFolder) ? Directory.GetFiles(mailFolder).Select(File.ReadAllText).SingleOrDefault(m => m.Contains("fleet@example.com")) : null) != null, "the e-mail");
         Assert.StartsWith(string.Join(Environment.NewLine, "To: fleet@example.com", "Subject: " + AGResources.StringCalibrationTable, "Attachment: " + file), mail);
         Assert.EndsWith(text + Environment.NewLine, mail);

         // the table cleared, then loaded back from the file
         app.Back();
         app.WaitPage<ManualCalibrationPage>();
         var written = Rows(table);
         Answer(DialogAnswer.Ok());
         Tap(table, "abDeleteAllRow");
         WaitUntil(() => table.listTareCellItem.Count == 0, "the table cleared");
         LoadFile(app, page, file);
         Assert.Equal(written.Select(r => (r.Item1, (ushort)0, r.Item3)), Rows(table));
      }

      [Fact]
      public void AFrequencyTableLoadedFromAFileUnderTheLevelSettingShowsItsFrequencies()
      {
         SettingsClass.SaveManualTareParam(new ManualTareParam { typeValueTableTare = TypeValueTableTare.ADC });
         string file = TableFile("tank7_FRQ.txt");
         Directory.CreateDirectory(Path.GetDirectoryName(file));
         File.WriteAllText(file, "[TANK]=tank 7" + Environment.NewLine + "0\t500" + Environment.NewLine + "50\t1500");
         using var app = new AppDriver(_ble);
         using var lswl = new SensorSession(app, "LSWL-300452");
         Tap(lswl.OpenMenu<MenuSettingsLswlPage>(app), "bManualCalibration");
         var page = app.WaitPage<ManualCalibrationPage>();

         LoadFile(app, page, file);
         Assert.Equal(new[] { ("0", "500"), ("50", "1500") }, OnUi(() => Table(page).listTareCellItem.Select(p => (p.CurrentLevel, p.Value)).ToArray()));
         File.Delete(file);
      }
   }
}
