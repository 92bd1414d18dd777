/*
 * Drives the app against simulated Bluetooth sensors through AppDriver and checks what the sensor
 * list, a sensor's page and the SETTINGS password check show. The constructor swaps the global
 * UserDialogs.Instance for a recording Screen wrapper, and Dispose puts the earlier instance back.
 * While a test runs, every alert, confirm, prompt or action sheet lands in a queue that NextShown
 * drains in order. Texts walks an element's logical tree for visible label and span text, and
 * After reads the value following a caption; this is how shown readings are compared with the
 * simulated sensor's values. WithPassword gives a sensor its own password, then restores the
 * sensor and stores "testtest" again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using DrameTo.Classes;
using DrameTo.Resource;
using DrameTo.Tests.Ble;
using Plugin.BLE.Simulation;
using Xamarin.Forms;
using Xunit;

namespace DrameTo.Tests.Jobs
{
   /// <summary>Jobs 1-3 of issue 12: the sensor list, a sensor's page and the password check of SETTINGS.</summary>
   [Collection("Ble")]
   public class DevicePagesTests : IDisposable
   {
      /// <summary>Keeps the title and text of every dialog shown, and shows it as before.</summary>
      class Screen : IUserDialogs
      {
         /// <summary>
         /// The dialogs in place before the swap; each call is forwarded here after it is recorded,
         /// so the app's dialog still goes through the usual path.
         /// </summary>
         readonly IUserDialogs _dialogs;
         /// <summary>
         /// One "title | text" entry per dialog, in the order raised; a concurrent queue because
         /// the app fills it while the test thread polls and dequeues it.
         /// </summary>
         public readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();

         public Screen(IUserDialogs dialogs) => _dialogs = dialogs;

         /// <summary>
         /// The entry is queued before forwarding, so it is already there when the dialog is
         /// answered and the app moves on.
         /// </summary>
         public void Alert(AlertConfig config) { Shown.Enqueue(config.Title + " | " + config.Message); _dialogs.Alert(config); }
         public void Confirm(ConfirmConfig config) { Shown.Enqueue(config.Title + " | " + config.Message); _dialogs.Confirm(config); }
         /// <summary>
         /// A prompt records its prefilled Text rather than a message, so the tests match prompts
         /// only by their title with StartsWith.
         /// </summary>
         public void Prompt(PromptConfig config) { Shown.Enqueue(config.Title + " | " + config.Text); _dialogs.Prompt(config); }
         public void ActionSheet(ActionSheetConfig config) { Shown.Enqueue(config.Title + " | " + config.Message); _dialogs.ActionSheet(config); }
      }

      readonly BleFixture _ble;
      readonly IUserDialogs _dialogs = UserDialogs.Instance;
      readonly Screen _screen;

      public DevicePagesTests(BleFixture ble)
      {
         _ble = ble;
         // The chained assignment makes the global instance and _screen the same wrapper; xUnit
         // runs tests of the "Ble" collection one at a time, so no other test of this collection
         // sees the swapped global.
         UserDialogs.Instance = _screen = new Screen(_dialogs);
      }

      public void Dispose() => UserDialogs.Instance = _dialogs;

      /// <summary>
      /// Single throws when no simulated sensor, or more than one, has the name.
      /// </summary>
      static SimulatedSensor Sensor(string name) => SimulatedSensors.All.Single(s => s.Name == name);

      /// <summary>Waits for the next dialog and returns its title and text.</summary>
      string NextShown()
      {
         string shown = null;
         // WaitUntil retries TryDequeue until it yields an entry; the entry is consumed, so
         // consecutive calls return consecutive dialogs.
         AppDriver.WaitUntil(() => _screen.Shown.TryDequeue(out shown), "a dialog");
         return shown;
      }

      /// <summary>The texts of the visible labels and spans under an element, in order.</summary>
      static List<string> Texts(Element element)
      {
         var texts = new List<string>();
         // A hidden element hides its whole subtree: nothing under it is collected.
         if (element is VisualElement visual && !visual.IsVisible)
            return texts;
         if (element is Label label)
            texts.AddRange(label.FormattedText?.Spans.Select(s => s.Text) ?? new[] { label.Text });
         foreach (var child in ((IElementController)element).LogicalChildren)
            texts.AddRange(Texts(child));
         return texts;
      }

      /// <summary>
      /// Looks up the named element and collects its texts on the UI thread.
      /// </summary>
      static List<string> Texts(Page page, string name) => AppDriver.OnUi(() => Texts(page.FindByName<Element>(name)));

      /// <summary>The text shown after the label.</summary>
      static string After(List<string> texts, string label) => texts[texts.IndexOf(label) + 1];

      /// <summary>
      /// The connection overlay counts as shown only while both loading views are visible.
      /// </summary>
      static bool Overlay(Page page) => AppDriver.OnUi(() => page.FindByName<View>("vwLoading1").IsVisible && page.FindByName<View>("vwLoading2").IsVisible);

      /// <summary>The sensor's page, connected and showing its first readings.</summary>
      static ItemBleDevicesPage Open(AppDriver app, string name)
      {
         app.WaitPage<ListBleDevicesPage>();
         app.TapSensor(name);
         var page = app.WaitPage<ItemBleDevicesPage>();
         // The page is ready once the overlay is gone and the text after the temperature caption
         // has become something other than "0".
         AppDriver.WaitUntil(() => !Overlay(page) && After(Texts(page.FindByName<Element>("gItemBle")), AGResources.StringFuelTemperature) != "0", name + " readings");
         return page;
      }

      [Fact]
      public void ListShowsEachFamilyWithItsReadingsOpensAConnectableSensorAndAlertsForTheOthers()
      {
         using var app = new AppDriver(_ble);
         var list = app.WaitPage<ListBleDevicesPage>();
         // Unit suffix per family: TKLS and AGLS readings end in " Hz", LSWL and AMWL in " mV".
         var unit = new Dictionary<string, string> { ["TKLS"] = " Hz", ["AGLS"] = " Hz", ["LSWL"] = " mV", ["AMWL"] = " mV" };
         foreach (var sensor in SimulatedSensors.All)
            AppDriver.WaitUntil(() => list.deviceList.Any(d => d.NameLLS == sensor.Name), sensor.Name);
         var rows = AppDriver.OnUi(() =>
         {
            var templated = ((ITemplatedItemsView<Cell>)list.FindByName<ListView>("listView")).TemplatedItems;
            // Pairs each device with the templated cell at the same index, read on the UI thread.
            return list.deviceList.Select((d, i) => (d.NameLLS, texts: Texts(templated[i]))).ToList();
         });
         foreach (var (name, texts) in rows)
         {
            Assert.Equal(name, texts[0]);
            // Some text must be an integer followed by the family's unit, for example "1234 Hz",
            // which becomes "1234" once the unit is removed and parses.
            Assert.Contains(texts, t => t.EndsWith(unit[Sensor(name).Family]) && int.TryParse(t.Replace(unit[Sensor(name).Family], ""), out _));
         }

         // A connectable sensor opens its page titled with its name; Back returns to the list for
         // the next part.
         app.TapSensor("TKLS-100234");
         Assert.Equal("TKLS-100234", AppDriver.OnUi(() => app.WaitPage<ItemBleDevicesPage>().Title));
         app.Back();

         // This sensor is put back to not connectable in finally, so the first tap gets the alert
         // that the connection is disabled; once connectable, the tap gets the firmware-update
         // alert and the list stays the current page.
         var old = Sensor("TKLS-100017");
         try
         {
            app.TapSensor(old.Name);
            Assert.EndsWith(AGResources.StringConnectionToSensorDisable, NextShown());
            old.Connectable = true;
            // Waits for the list to see the change, so the second tap meets the sensor as
            // connectable.
            AppDriver.WaitUntil(() => list.deviceList.Single(d => d.NameLLS == old.Name).IsConnectable, "connectable");
            app.TapSensor(old.Name);
            Assert.EndsWith(AGResources.StringUpdateSensorFirmware, NextShown());
            Assert.IsType<ListBleDevicesPage>(app.Current);
         }
         finally
         {
            old.Connectable = false;
         }
      }

      [Fact]
      public void SensorPageShowsLiveReadingsInformationAndRssiAndTheConnectionOverlayWhileDisconnected()
      {
         using var app = new AppDriver(_ble);
         // ToList fixes the set of sensors before the loop changes Connectable; a lazy Where would
         // be re-evaluated while it is being enumerated.
         foreach (var sensor in SimulatedSensors.All.Where(s => s.Connectable).ToList())
         {
            app.WaitPage<ListBleDevicesPage>();
            ItemBleDevicesPage page;
            try
            {
               // LSWL out of reach at first: its page says it is connecting, and goes on once the sensor answers
               sensor.Connectable = sensor.Family != "LSWL";
               app.TapSensor(sensor.Name);
               page = app.WaitPage<ItemBleDevicesPage>();
               // For sensors left connectable the condition holds at once; for LSWL it waits until
               // the overlay shows the connecting text.
               AppDriver.WaitUntil(() => sensor.Connectable || Overlay(page) && Texts(page, "vwLoading2").Contains(AGResources.StringConnectToTKLS), "the connection overlay");
            }
            finally
            {
               // Always made connectable again, so the page can connect even if the overlay wait
               // failed.
               sensor.Connectable = true;
            }
            AppDriver.WaitUntil(() => !Overlay(page) && After(Texts(page, "gItemBle"), AGResources.StringFuelTemperature) != "0", sensor.Name + " readings");
            // TKLS and AGLS skip this wait; the other families wait for a non-zero RSSI.
            AppDriver.WaitUntil(() => sensor.Family is "TKLS" or "AGLS" || After(Texts(page, "gItemBle"), AGResources.StringRssi) != "0", sensor.Name + " RSSI");

            var shown = Texts(page, "gItemBle");
            // The shown temperature must be within one of the rounded simulated one: 21.6 rounds
            // to 22, so 21 to 23 pass.
            Assert.InRange(int.Parse(After(shown, AGResources.StringFuelTemperature)), Math.Round(sensor.Temperature) - 1, Math.Round(sensor.Temperature) + 1);
            if (sensor.Family != "AMWL")
            {
               // the tank drawn as the level's share of the sensor's output range
               int level = int.Parse(After(shown, AGResources.StringFuelLevel));
               // Integer division: a level of 2048 with RangeOutFull 4096 gives 2048 * 100 / 4096
               // = 50, so "50%" must be shown.
               Assert.Contains($"{level * 100 / sensor.RangeOutFull}%", shown);
            }
            if (sensor.Family is "LSWL" or "AMWL")
               Assert.InRange(int.Parse(After(shown, AGResources.StringRssi)), sensor.Rssi - 10, sensor.Rssi + 10);
            // Collects captions and values from every cell of the information list.
            var information = AppDriver.OnUi(() => ((ITemplatedItemsView<Cell>)page.FindByName<ListView>("listView")).TemplatedItems.SelectMany(Texts).ToList());
            Assert.Equal(sensor.Firmware, After(information, AGResources.StringFirmwareVersion));
            // Opening the page leaves the sensor's pin in the app's settings for that sensor.
            Assert.Equal(sensor.Pin, SettingsClass.GetIndividualSensorSettings(sensor.Name).pin);

            app.Back();
         }
      }

      /// <summary>The app keeps the default password, the sensor has its own; after the test the sensor (its password and
      /// the log of a password written) is as before and the app keeps "testtest" again.</summary>
      void WithPassword(string name, string sensors, Action test)
      {
         // Keep returns a delegate that puts the sensor's state back.
         var restore = BleFixture.Keep(name);
         try
         {
            // The app stores "testtest" before the sensor gets its own password, so the two differ
            // when the test starts.
            StorePassword(name);
            Sensor(name).Password = sensors;
            test();
         }
         finally
         {
            restore();
            StorePassword(name);
         }
      }

      static void StorePassword(string name)
      {
         var settings = SettingsClass.GetIndividualSensorSettings(name);
         settings.password = "testtest";
         SettingsClass.SaveIndividualSensorSettings(name, settings);
      }

      [Fact]
      public void SettingsChecksTheStoredPasswordPromptsForAWrongOneAndOpensTheFamilysMenu()
      {
         using var app = new AppDriver(_ble);
         var menus = new Dictionary<string, Type> { ["AGLS-200117"] = typeof(MenuSettingsPage), ["LSWL-300452"] = typeof(MenuSettingsLswlPage), ["AMWL-400089"] = typeof(MenuSettingsAmwlPage) };
         foreach (var (name, menu) in menus)
            WithPassword(name, "right123", () =>
            {
               var page = Open(app, name);
               // The answer is registered before the tap that raises the password prompt.
               AppDriver.Answer(DialogAnswer.Ok("right123"));
               AppDriver.Tap(page, "buttonConfig");
               Assert.StartsWith(AGResources.StringEnterSensorPassword, NextShown());
               AppDriver.WaitUntil(() => menu.IsInstanceOfType(app.Current), menu.Name);
               // After a right answer the app stores the typed password for the sensor.
               Assert.Equal("right123", SettingsClass.GetIndividualSensorSettings(name).password);
               app.Back();

               app.WaitPage<ItemBleDevicesPage>();
               // Second visit: the stored password now matches, so the menu opens without any
               // dialog, which the empty queue confirms.
               AppDriver.Tap(page, "buttonConfig");
               AppDriver.WaitUntil(() => menu.IsInstanceOfType(app.Current), menu.Name + " with the stored password");
               Assert.True(_screen.Shown.IsEmpty);
               app.Back();
               app.WaitPage<ItemBleDevicesPage>();
               app.Back();
            });
      }

      [Fact]
      public void SettingsForcesAChangeOfTheDefaultPasswordAndRefusesAShortOrDefaultOne()
      {
         using var app = new AppDriver(_ble);
         WithPassword("TKLS-100234", "testtest", () =>
         {
            var page = Open(app, "TKLS-100234");
            // Two refused answers, one too short and "testtest" itself; each brings the change
            // prompt and then an error alert, and the sensor's password stays "testtest".
            foreach (var (answer, refusal) in new[] { ("short", AGResources.StringShortPassword), ("testtest", AGResources.StringTesttestPasswordCannotBeUsed) })
            {
               AppDriver.Answer(DialogAnswer.Ok(answer));
               AppDriver.Tap(page, "buttonConfig");
               Assert.StartsWith(AGResources.StringChangePassword, NextShown());
               Assert.Equal(AGResources.StringError + " | " + refusal, NextShown());
               Assert.Equal("testtest", Sensor("TKLS-100234").Password);
            }

            AppDriver.Answer(DialogAnswer.Ok("secret12"));
            AppDriver.Tap(page, "buttonConfig");
            Assert.StartsWith(AGResources.StringChangePassword, NextShown());
            app.WaitPage<MenuSettingsPage>();
            // The accepted password is written both to the sensor and to the app's stored
            // settings.
            Assert.Equal(("secret12", "secret12"), (Sensor("TKLS-100234").Password, SettingsClass.GetIndividualSensorSettings("TKLS-100234").password));
         });
      }
   }
}
