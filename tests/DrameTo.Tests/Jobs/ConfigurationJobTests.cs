/*
 * Drives the app through AppDriver to check how a sensor's configuration is read, edited and
 * written, comparing the results with the simulated sensor's properties. Each test opens the
 * sensor's menu and its configuration page, then waits for the value read from the sensor before
 * editing anything. Each edit taps a row chosen by its ConfigurationCellType, works the editor
 * page it opens, saves, and waits for the configuration page or sub page to be back on top. A
 * write is started with Press, and its outcome is read from the dialog that follows.
 */
using System;
using System.Linq;
using DrameTo.MyElements;
using DrameTo.Resource;
using DrameTo.Tests.Ble;
using Xamarin.Forms;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;
using static DrameTo.Tests.Jobs.AppDriver;

namespace DrameTo.Tests.Jobs
{
   /// <summary>Job 4: a sensor's configuration read, edited with each kind of editor, written and held by the sensor.</summary>
   [Collection("Ble")]
   public class ConfigurationJobTests
   {
      readonly BleFixture _ble;

      public ConfigurationJobTests(BleFixture ble) => _ble = ble;

      /// <summary>
      /// Looks in the first ListView under the page; First throws when no row has the type, so a
      /// missing row fails the test.
      /// </summary>
      static ConfigurationCellItem Row(Page page, ConfigurationCellType type) =>
         OnUi(() => Find<ListView>(page).ItemsSource.Cast<ConfigurationCellItem>().First(row => row.configurationCellType == type));

      /// <summary>Taps the row of the type and returns the page it opens.</summary>
      static T Open<T>(AppDriver app, Page page, ConfigurationCellType type) where T : Page
      {
         // Rows are matched by type rather than by position, so a change in row order does not
         // change which row is tapped.
         TapRow(Find<ListView>(page), row => ((ConfigurationCellItem)row).configurationCellType == type);
         // Fails after AppDriver.TIMEOUT if the row opens a page of another type.
         return app.WaitPage<T>();
      }

      /// <summary>Types the text into the editor and saves it.</summary>
      static void Enter(Page editor, string text)
      {
         OnUi(() => Find<Entry>(editor).Text = text);
         // Save does not wait. Callers either wait for the parent page or, for a refused value,
         // check that the editor is still on top.
         Save(editor);
      }

      /// <summary>The sensor's menu, then its configuration as read from the sensor.</summary>
      static ConfigurationPage OpenConfiguration<TMenu>(AppDriver app, SensorSession sensor, ConfigurationCellType row, string read) where TMenu : Page
      {
         Tap(sensor.OpenMenu<TMenu>(app), "bConfiguration");
         var config = app.WaitPage<ConfigurationPage>();
         // The value shown must match the sensor's before any edit, so edits start from the read
         // configuration.
         WaitUntil(() => Row(config, row).ValueCell == read, "the configuration read");
         return config;
      }

      [Fact]
      public void TklsSettingsAreEditedWithEachEditorRefusedWhenInvalidWrittenAndHeldBySensor()
      {
         using var app = new AppDriver(_ble);
         using var tkls = new SensorSession(app, "TKLS-100234");
         // Kept so the refused write later can be shown to have left the sensor's address
         // unchanged, even though 7 was entered meanwhile.
         byte addr = tkls.Sensor.Addr;
         var config = OpenConfiguration<MenuSettingsPage>(app, tkls, ConfigurationCellType.SpinnerNetAddr, addr.ToString());

         // nothing changed: nothing is written and nothing reported saved
         Press(config, "abWriteSettings");
         // The loading view stays hidden because an unchanged configuration starts no write.
         Assert.False(OnUi(() => config.FindByName<View>("vwLoading").IsVisible));
         Assert.Empty(Shown());

         Enter(Open<EditStepperPage>(app, config, ConfigurationCellType.SpinnerNetAddr), "7");
         app.WaitPage<ConfigurationPage>();
         var checkList = Open<EditCheckListPage>(app, config, ConfigurationCellType.SpinnerBaudRate);
         // The baud rate is picked by the item's Tag, not by its shown name.
         TapRow(Find<ListView>(checkList), item => ((NameCheck)item).Tag == 9600);
         Save(checkList);
         app.WaitPage<ConfigurationPage>();
         Assert.Equal(("7", "9600"), (Row(config, ConfigurationCellType.SpinnerNetAddr).ValueCell, Row(config, ConfigurationCellType.SpinnerBaudRate).ValueCell));

         // the full tank: the live raw frequency, also in the stability gauge, taken over into the entry
         var fullTank = Open<EditEntryPage>(app, config, ConfigurationCellType.SpinnerCalibrC0);
         var gauge = Find<EmptyFullTankView>(fullTank);
         var use = Find<Button>(fullTank);
         // The live reading is the first child of the StackLayout that holds the button.
         var live = OnUi(() => (Label)((StackLayout)use.Parent).Children[0]);
         // Matching texts mean the stability gauge has taken in at least one reading.
         WaitUntil(() => gauge.FindByName<Label>("lTextLevelFirst").Text == live.Text, "a reading");
         Assert.Equal(AGResources.StringNotStable.ToUpper(), OnUi(() => gauge.FindByName<Label>("lCaptionLevelFirst4").Text));
         // at rest the level steadies: twenty more readings within 3 Hz of the first (a reading a second)
         WaitUntil(() => gauge.FindByName<Label>("lCaptionLevelFirst4").Text == AGResources.StringStable.ToUpper(), "the level stable", TimeSpan.FromMinutes(1));
         // The button copies the live reading into the entry; that text is kept to compare with
         // the sensor's FullTank after the write.
         OnUi(() => use.SendClicked());
         string reading = OnUi(() => Find<Entry>(fullTank).Text);
         Save(fullTank);
         app.WaitPage<ConfigurationPage>();

         // an invalid value: the editor stays open and marks it, and the write refuses it
         var frequency = Open<EditEntryPage>(app, config, ConfigurationCellType.SpinnerFullTankFreq);
         // A full tank frequency of 5000 is refused: the editor does not close and its entry turns
         // red.
         Enter(frequency, "5000");
         Assert.Same(frequency, app.Current);
         Assert.Equal(Color.Red, OnUi(() => Find<Entry>(frequency).TextColor));
         app.Back();
         app.WaitPage<ConfigurationPage>();
         // The write still sees the invalid value, so it reports the full tank frequency error and
         // writes nothing, as the unchanged address shows.
         Press(config, "abWriteSettings");
         WaitShown(AGResources.StringInvalidFullTankFrequency);
         Assert.Equal(addr, tkls.Sensor.Addr);

         Enter(Open<EditEntryPage>(app, config, ConfigurationCellType.SpinnerFullTankFreq), "2500");
         app.WaitPage<ConfigurationPage>();
         var output = Open<EditCheckListPage>(app, config, ConfigurationCellType.SpinnerOutFreqMode);
         TapRow(Find<ListView>(output), item => ((NameCheck)item).Tag == 3);
         Save(output);
         app.WaitPage<ConfigurationPage>();
         Press(config, "abWriteSettings");
         WaitShown(AGResources.StringSettingsHaveBeenSaved);
         // Expected values: address 7, 9600 baud, full tank equal to the reading taken, full tank
         // frequency 2500 and output mode 3.
         Assert.Equal((7, 9600u, uint.Parse(reading), (ushort)2500, (byte)3),
            (tkls.Sensor.Addr, tkls.Sensor.BaudRate, tkls.Sensor.FullTank, tkls.Sensor.FreqFullTank, tkls.Sensor.OutFreqMode));

         // the written configuration is read back: the sensor's page shows it and its menu opens auto calibration
         WaitUntil(() => OnUi(() => tkls.Page.FindByName<ListView>("listView").ItemsSource.Cast<ConfigurationCellItem>()
            .Any(row => row.configurationCellType == ConfigurationCellType.EntryTypeOutputSignal && row.ValueCell == "Auto-calibration")), "the configuration read back");
         // Output mode 3 is read back as "Auto-calibration", and the menu then lets auto
         // calibration open.
         app.Back();
         Tap(app.WaitPage<MenuSettingsPage>(), "bAutoCalibration");
         app.WaitPage<AutoCalibrationPage>();
      }

      [Fact]
      public void AmwlOutputSettingsAreEditedInTheirSubPageAndHeldBySensor()
      {
         using var app = new AppDriver(_ble);
         using var amwl = new SensorSession(app, "AMWL-400089");
         // Output 2 is read from the sensor as watching vibration.
         var config = OpenConfiguration<MenuSettingsAmwlPage>(app, amwl, ConfigurationCellType.EditCheckListItemOutput2Mode, "Vibration");

         // output 2 watches the vibration: its on-delay with its hint, and its active state shown by name
         var output2 = Open<ConfigurationSubPage>(app, config, ConfigurationCellType.SettingsOutput2Mode);
         // An active state of High is shown by name; picking Tag 0 below makes it Low.
         Assert.Equal("High", Row(output2, ConfigurationCellType.EditCheckListItemActiveStateOutput).ValueCell);
         var delay = Open<EditEntryPage>(app, output2, ConfigurationCellType.EditEntryItemDelayBegin);
         Assert.Equal(AGResourcesTkam.StringDelayBeginDesc, OnUi(() => Find<Label>(delay, label => label.IsVisible && !string.IsNullOrEmpty(label.Text)).Text));
         Enter(delay, "7");
         app.WaitPage<ConfigurationSubPage>();
         var state = Open<EditCheckListPage>(app, output2, ConfigurationCellType.EditCheckListItemActiveStateOutput);
         TapRow(Find<ListView>(state), item => ((NameCheck)item).Tag == 0);
         Save(state);
         app.WaitPage<ConfigurationSubPage>();
         Assert.Equal(("7", "Low"), (Row(output2, ConfigurationCellType.EditEntryItemDelayBegin).ValueCell,
            Row(output2, ConfigurationCellType.EditCheckListItemActiveStateOutput).ValueCell));

         app.Back();
         app.WaitPage<ConfigurationPage>();
         Press(config, "abWriteSettings");
         WaitShown(AGResources.StringSettingsHaveBeenSaved);
         // Index 1 is output 2; Low is held by the sensor as false.
         Assert.Equal(((ushort)7, false), (amwl.Sensor.DelayBegin[1], amwl.Sensor.ActiveState[1]));
      }

      [Fact]
      public void LswlRowOfTheWeightedAveragingIsNamedWeightFactor()
      {
         using var app = new AppDriver(_ble);
         using var lswl = new SensorSession(app, "LSWL-300452");
         // Weighted averaging is set before the configuration is read, so the row is named from
         // this value.
         lswl.Sensor.TypeAveraging = 1;
         var config = OpenConfiguration<MenuSettingsLswlPage>(app, lswl, ConfigurationCellType.CellWLlsIntervalAveraging, lswl.Sensor.AveragingTime.ToString());
         Assert.Equal(AGResources.StringWeightFactorPr, Row(config, ConfigurationCellType.CellWLlsIntervalAveraging).NameCell);
      }
   }
}
