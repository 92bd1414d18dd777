/*
 * Exercises the event log, the firmware update and the password reset against simulated sensors,
 * driving the app through AppDriver as a user would. WithPassword gives a sensor a password and
 * the app a stored one, then restores both in finally; tests that change the sensor's log or
 * firmware also restore those in their own finally. OpenSensor waits until the information list
 * shows the simulated firmware version and treats that as the sign the page has read the sensor.
 * OpenMenuItem builds on it to go through SETTINGS into a family's menu. ResetWithView runs the
 * hash, refused code and accepted code sequence shared by the Bluetooth and NFC reset tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Android.Nfc.Simulation;
using DrameTo.Classes;
using DrameTo.PopupPages;
using DrameTo.Tests.Ble;
using Plugin.BLE.Simulation;
using Xamarin.Forms;
using Xunit;
using XamarinLibrary;
using XamarinLibraryTkls;
using XamarinLibraryTklsPages;

namespace DrameTo.Tests.Jobs
{
   /// <summary>
   /// Jobs 8-10 of the app against the simulated sensors: the event log, the firmware update and the password
   /// reset, reached from the sensor list as a user reaches them. Each test leaves its sensor as it found it.
   /// </summary>
   [Collection("Ble")]
   public class LogFirmwareResetTests
   {
      /// <summary>
      /// By default the sensor and the app hold this same password, so the SETTINGS tap in
      /// OpenMenuItem goes on to the menu page it waits for.
      /// </summary>
      const string Password = "secret12";

      readonly BleFixture _ble;

      public LogFirmwareResetTests(BleFixture ble) => _ble = ble;

      static SimulatedSensor Sensor(string name) => SimulatedSensors.All.Single(s => s.Name == name);

      /// <summary>Runs test with the sensor on a password of its own and the app storing stored for it (by default
      /// the same), then puts back the sensor's password and the stored one.</summary>
      static void WithPassword(string name, Action<SimulatedSensor> test, string stored = Password)
      {
         SimulatedSensor sensor = Sensor(name);
         // Both the sensor's and the stored password are remembered before anything changes.
         string password = sensor.Password;
         IndividualSensorSettings settings = SettingsClass.GetIndividualSensorSettings(name);
         string storedBefore = settings.password;
         sensor.Password = Password;
         settings.password = stored;
         SettingsClass.SaveIndividualSensorSettings(name, settings);
         try
         {
            test(sensor);
         }
         finally
         {
            sensor.Password = password;
            // Settings are read again, because the test may have saved others (a reset stores
            // "testtest"); only the password is put back and other stored changes stay.
            settings = SettingsClass.GetIndividualSensorSettings(name);
            settings.password = storedBefore;
            SettingsClass.SaveIndividualSensorSettings(name, settings);
         }
      }

      /// <summary>The sensor's page once it is connected and shows the firmware version read from the sensor.</summary>
      static ItemBleDevicesPage OpenSensor(AppDriver app, string name)
      {
         app.TapSensor(name);
         var page = app.WaitPage<ItemBleDevicesPage>();
         // Polled until a row's value equals the simulated sensor's firmware, read afresh on each
         // try.
         AppDriver.WaitUntil(() => ((IEnumerable<ConfigurationCellItem>)page.FindByName<ListView>("listView").ItemsSource)
            .Any(row => row.ValueCell == Sensor(name).Firmware), name + "'s firmware version");
         return page;
      }

      /// <summary>SETTINGS of the sensor's page, then the named button of the family's menu.</summary>
      static void OpenMenuItem<TMenu>(AppDriver app, string name, string button) where TMenu : Page
      {
         AppDriver.Tap(OpenSensor(app, name), "buttonConfig");
         AppDriver.Tap(app.WaitPage<TMenu>(), button);
      }

      [Fact]
      public void EventLogIsReadShownInDetailAndCleared()
      {
         SimulatedSensor tkls = Sensor("TKLS-100234");
         // A copy of the sensor's log, put back in finally because clearing the log replaces it.
         var log = tkls.Log.ToList();
         using var app = new AppDriver(_ble);
         WithPassword(tkls.Name, sensor =>
         {
            try
            {
               OpenMenuItem<MenuSettingsPage>(app, sensor.Name, "bEventLog");
               var page = app.WaitPage<EventLogPage>();
               AppDriver.Tap(page, "buttonReadLog");
               AppDriver.WaitShown("Logs read successfully");
               // The first four entries must have these commands in this order, and the page must
               // list as many entries as the sensor holds.
               Assert.Equal(new[] { "Removing logs", "Updating firmware", "Changing settings", "Changing calibration table" },
                  AppDriver.OnUi(() => page.logList.Take(4).Select(i => i.strCommand).ToArray()));
               Assert.Equal(log.Count, AppDriver.OnUi(() => page.logList.Count));

               // Row 2 opens the detail page, whose parameters must be the two setting changes.
               AppDriver.TapRow(page.FindByName<ListView>("listView"), 2);
               var detail = app.WaitPage<DetailLogInfoPage>();
               Assert.Equal(new[] { "Changing address to 1", "Changing baud rate to 19200" },
                  AppDriver.OnUi(() => detail.listLogsDeviceItemParams.Select(p => p.strDescription).ToArray()));
               var buttons = AppDriver.FindAll<AnimatedButton>(detail);
               // The first animated button moves the detail to another entry, recognized by its
               // firmware-update parameter; the second returns to the log page.
               AppDriver.Tap(buttons[0]);
               AppDriver.WaitUntil(() => detail.listLogsDeviceItemParams.Any(p => p.strDescription == "Updating firmware to release version TKLS-01.58"), "the entry before");
               AppDriver.Tap(buttons[1]);
               app.WaitPage<EventLogPage>();

               // Ok answers the confirmation raised by the clear button.
               AppDriver.Answer(DialogAnswer.Ok());
               AppDriver.Tap(page, "buttonClearLog");
               AppDriver.WaitShown("Logs removed successfully");
               Assert.Empty(AppDriver.OnUi(() => page.logList));
               // After clearing, the sensor's log holds exactly one entry, with command 242.
               Assert.Equal(242, Assert.Single(sensor.Log).Command);
            }
            finally
            {
               tkls.Log = log;
            }
         });
      }

      /// <summary>LSWL's beta, then its firmware and log put back.</summary>
      [Fact]
      public void BetaFirmwareIsDownloadedFlashedAndReportedBySensor()
      {
         SimulatedSensor lswl = Sensor("LSWL-300452");
         // Firmware and a copy of the log are taken so finally can put both back after the flash.
         var (firmware, log) = (lswl.Firmware, lswl.Log.ToList());
         using var app = new AppDriver(_ble);
         WithPassword(lswl.Name, sensor =>
         {
            try
            {
               OpenMenuItem<MenuSettingsLswlPage>(app, sensor.Name, "bUpdateFw");
               var page = app.WaitPage<UpdateFwPage>();
               // The firmware list must be visible before the beta version label is read.
               AppDriver.WaitUntil(() => page.FindByName<View>("gListFw").IsVisible, "the firmware offered");
               Assert.Equal("LSWL-03.09", AppDriver.OnUi(() => page.FindByName<Label>("lVersionBetaFw").Text));

               // Ok answers the confirmation raised by the beta button.
               AppDriver.Answer(DialogAnswer.Ok());
               AppDriver.Tap(page, "bUpdateBeta");
               AppDriver.WaitShown("Firmware installed successfully");
               Assert.Equal("LSWL-03.09", sensor.Firmware);
            }
            finally
            {
               (lswl.Firmware, lswl.Log) = (firmware, log);
            }
         });
      }

      /// <summary>The hash, a code the sensor refuses and the one support sends, typed into the reset view.</summary>
      static void ResetWithView(AppDriver app, MyElements.ResetPassworView view, SimulatedSensor sensor)
      {
         AppDriver.Tap(view, "bGetHash");
         // Waits for a 32-character hash; the null-conditional covers an entry not yet filled.
         AppDriver.WaitUntil(() => view.FindByName<Entry>("entryHash").Text?.Length == 32, "the hash");
         Assert.Matches("^[0-9A-F]{32}$", AppDriver.OnUi(() => view.FindByName<Entry>("entryHash").Text));

         // Thirty-two zeros are entered as a code the sensor refuses; the error is shown and the
         // sensor keeps its password.
         AppDriver.OnUi(() => view.FindByName<Entry>("entryResetText").Text = new string('0', 32));
         AppDriver.Tap(view, "bResetPassword");
         AppDriver.WaitShown("lcVerifyErr");
         Assert.Equal(Password, sensor.Password);

         // The sensor's own reset code succeeds, and both the sensor and the app's settings then
         // hold "testtest".
         AppDriver.OnUi(() => view.FindByName<Entry>("entryResetText").Text = sensor.ResetCode);
         AppDriver.Tap(view, "bResetPassword");
         AppDriver.WaitShown("Password successfully reset");
         Assert.Equal(("testtest", "testtest"), (sensor.Password, SettingsClass.GetIndividualSensorSettings(sensor.Name).password));
      }

      [Fact]
      public void PasswordIsResetOverBluetoothWithTheCodeOfSupport()
      {
         using var app = new AppDriver(_ble);
         WithPassword("TKLS-100234", sensor =>
         {
            // WithPassword puts the sensor's earlier password back after the reset.
            AppDriver.Tap(OpenSensor(app, sensor.Name), "buttonResetPassword");
            var view = app.WaitPage<ResetPassworSettingsPage>().FindByName<MyElements.ResetPassworView>("resetPassworView");
            ResetWithView(app, view, sensor);
            // After the reset the app returns to the sensor's page.
            app.WaitPage<ItemBleDevicesPage>();
         });
      }

      /// <summary>The hash mailed to support; on a phone with no mail client the alert said "No tare table"
      /// (INDEX §6, 13).</summary>
      [Fact]
      public void HashIsMailedToSupportOrNotSupportedWithoutAMailClient()
      {
         // One second earlier, so a mail file written within the start's second still passes the
         // >= comparison.
         DateTime start = DateTime.UtcNow.AddSeconds(-1);
         using var app = new AppDriver(_ble);
         AppDriver.Tap(OpenSensor(app, "TKLS-100234"), "buttonResetPassword");
         var view = app.WaitPage<ResetPassworSettingsPage>().FindByName<MyElements.ResetPassworView>("resetPassworView");
         AppDriver.Tap(view, "bGetHash");
         AppDriver.WaitUntil(() => view.FindByName<Entry>("entryHash").Text?.Length == 32, "the hash");
         string hash = AppDriver.OnUi(() => view.FindByName<Entry>("entryHash").Text);

         AppDriver.Tap(view, "bSendHashToEmail");
         string folder = Environment.GetEnvironmentVariable("DRAMETO_MAIL_DIR");
         // The mail folder comes from DRAMETO_MAIL_DIR when that is set and not empty, otherwise
         // "mail" under the app data root.
         folder = string.IsNullOrEmpty(folder) ? Path.Combine(Platform.AppDataPath.Root, "mail") : folder;
         string mail = null;
         // Waits for a file written since the start whose text contains the hash; mail is assigned
         // inside the lambda.
         AppDriver.WaitUntil(() => Directory.Exists(folder) && (mail = Directory.GetFiles(folder).Where(f => File.GetLastWriteTimeUtc(f) >= start)
            .Select(File.ReadAllText).FirstOrDefault(text => text.Contains(hash))) != null, "the hash mailed");
         // The mail must begin with the support recipient line and then the reset subject line.
         Assert.StartsWith("To: support@service.example" + Environment.NewLine + "Subject: Reset password", mail);

         // With DRAMETO_MAIL_CLIENT set to "none", the second send reports "Not supported";
         // setting the variable to null in finally deletes it again for later tests.
         Environment.SetEnvironmentVariable("DRAMETO_MAIL_CLIENT", "none");
         try
         {
            AppDriver.Tap(view, "bSendHashToEmail");
            AppDriver.WaitShown("Not supported");
         }
         finally
         {
            Environment.SetEnvironmentVariable("DRAMETO_MAIL_CLIENT", null);
         }
      }

      /// <summary>The tag presented to the listening side menu; the stored password is refused, "Lost your password?"
      /// opens the NFC reset page.</summary>
      [Fact]
      public void PasswordIsResetThroughTheNfcPage()
      {
         using var app = new AppDriver(_ble);
         // The stored password "testtest" differs from the sensor's, so the app's stored password
         // is refused.
         WithPassword("LSWL-300452", sensor =>
         {
            try
            {
               app.TapMenu("vctNFC");
               // The NFC menu cell is disabled while the app is listening for a tag.
               AppDriver.WaitUntil(() => !app.Main.Flyout.FindByName<Cell>("vctNFC").IsEnabled, "listening");
               // Answers are queued for the dialogs the tag raises: option 1 of the choice, then
               // the neutral button.
               AppDriver.Answer(DialogAnswer.Option(1), DialogAnswer.Neutral());
               Assert.True(NfcField.Present(sensor.Name));
               var popup = app.WaitPage<ResetPassworNfcPage>();
               ResetWithView(app, AppDriver.FindAll<MyElements.ResetPassworView>(popup).Single(), sensor);
               AppDriver.WaitUntil(() => !(app.Current is ResetPassworNfcPage), "the NFC page closed");
            }
            finally
            {
               // The tag is removed even if the test fails, so no later test meets it.
               NfcField.Remove();
            }
         }, stored: "testtest");
      }
   }
}
