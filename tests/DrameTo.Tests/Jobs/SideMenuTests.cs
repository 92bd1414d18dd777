/*
 * Drives the app's side menu end to end through AppDriver, against the simulated BLE sensors, the
 * simulated NFC field and queued dialog answers. The constructor stores the configuration password
 * for LSWL and subscribes CountWrite to the NFC write-result event, so WaitWrites can block until
 * the menu has handled a given number of writes. Dispose unsubscribes, removes the tag from the
 * field, and puts back the sensor's mode and password and the stored password. Each NFC test
 * queues its dialog answers with AppDriver.Answer before tapping the menu row, and the dialogs
 * take them in queue order. SentMail finds an e-mail by comparing the mail folder before and after
 * an action.
 */
using System;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Nfc.Simulation;
using DrameTo.Classes;
using DrameTo.MainMenu;
using DrameTo.Resource;
using DrameTo.Tests.Ble;
using Plugin.BLE.Simulation;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xunit;
using XamarinLibrary;
using XamarinLibrary.Dependency;
using XamarinLibraryNfc.CoreTkwl;
using XamarinLibraryTklsPages;
using XamarinLibraryTkls.CoreTkls.Classes;
using State = TklsConsts.StatusWirelessSensor;

namespace DrameTo.Tests.Jobs
{
   /// <summary>
   /// Job 12, the side menu: NFC (listening, a tag read, its mode switched, the password flows), settings, about and
   /// support, each reached by tapping its row of the menu.
   /// </summary>
   [Collection("Ble")]
   public class SideMenuTests : IDisposable
   {
      /// <summary>
      /// Name of the simulated sensor whose tag and settings every NFC test here uses; it must
      /// match exactly one entry of SimulatedSensors.All.
      /// </summary>
      const string LSWL = "LSWL-300452";

      readonly BleFixture _ble;
      /// <summary>
      /// Single throws if the name is missing or appears more than once, so a changed sensors file
      /// fails every test at construction.
      /// </summary>
      readonly SimulatedSensor _lswl = SimulatedSensors.All.Single(s => s.Name == LSWL);
      readonly string _stored = StoredPassword;
      /// <summary>
      /// Number of write results heard so far; CountWrite raises it on the UI thread and WaitWrites
      /// polls it.
      /// </summary>
      int _writes;

      /// <summary>The app starts with the configuration password stored for LSWL, and the test hears each NFC write
      /// result just before the menu does.</summary>
      public SideMenuTests(BleFixture ble)
      {
         _ble = ble;
         // Each test starts from the configuration password, whatever an earlier test stored.
         Store(RequestWirelessSensor.PassConfig);
         NfcTkwlService.GetManagerEvent().ResultWriteConfig += CountWrite;
      }

      /// <summary>The sensor, its stored password and the NFC field as they were.</summary>
      public void Dispose()
      {
         // Without this, each finished test instance would stay subscribed to the shared event
         // manager and keep counting writes.
         NfcTkwlService.GetManagerEvent().ResultWriteConfig -= CountWrite;
         // Takes the tag out of the field so a later test does not start with LSWL already
         // present.
         NfcField.Remove();
         // The simulated sensor is shared by all tests, so its password and working mode are reset
         // here.
         _lswl.Password = RequestWirelessSensor.PassConfig;
         _lswl.Mode = (byte)State.DstWork;
         Store(_stored);
      }

      /// <summary>
      /// Counts every write result, successful or not, since the args are never inspected.
      /// </summary>
      void CountWrite(object sender, NfcTkwlArgs e) => _writes++;

      /// <summary>Waits until the menu has had the result of the count-th NFC write (raised in the same turn of the UI
      /// thread as CountWrite).</summary>
      void WaitWrites(int count) => AppDriver.WaitUntil(() => _writes >= count, "NFC write " + count);

      static T OnUi<T>(Func<T> func) => AppDriver.OnUi(func);

      /// <summary>
      /// Reads the settings afresh on the UI thread at each use, so asserts see what the app saved
      /// last.
      /// </summary>
      static string StoredPassword => OnUi(() => SettingsClass.GetIndividualSensorSettings(LSWL).password);

      /// <summary>
      /// Read-modify-write of the whole settings object, so only the password field changes.
      /// </summary>
      static void Store(string password) => AppDriver.OnUi(() =>
      {
         var settings = SettingsClass.GetIndividualSensorSettings(LSWL);
         settings.password = password;
         SettingsClass.SaveIndividualSensorSettings(LSWL, settings);
      });

      /// <summary>Taps the row of a list as its renderer does.</summary>
      static void TapRow(ListView listView, int index) => AppDriver.OnUi(() =>
         listView.NotifyRowTapped(index, ((ITemplatedItemsView<Cell>)listView).TemplatedItems[index]));

      /// <summary>Waits until the dialogs have taken the answers queued, and what they started has run.</summary>
      static void Answered()
      {
         // An empty queue means each answer was taken by a dialog, not that the dialog's follow-up
         // work finished.
         AppDriver.WaitUntil(() => UserDialogs.Answers.IsEmpty, "the dialogs answered");
         // Runs an empty action on the UI thread so that work queued there by the answered dialogs
         // gets its turn first.
         AppDriver.OnUi(() => { });
      }

      static string MailFolder
      {
         get
         {
            // The environment variable overrides the folder; when it is unset or empty, the folder
            // is "mail" under the app data root.
            string folder = Environment.GetEnvironmentVariable("DRAMETO_MAIL_DIR");
            return string.IsNullOrEmpty(folder) ? Path.Combine(Platform.AppDataPath.Root, "mail") : folder;
         }
      }

      /// <summary>Runs send and returns the e-mail to support with this subject that it wrote.</summary>
      static string SentMail(string subject, Action send)
      {
         Directory.CreateDirectory(MailFolder);
         // Snapshot of existing files, so an older mail with the same subject cannot satisfy the
         // wait.
         var before = Directory.GetFiles(MailFolder).ToHashSet();
         send();
         // A match must start with the recipient line and then the subject line, each ended by
         // Environment.NewLine; mail starts null so the wait below holds until a file matches.
         string head = "To: support@vendor.example" + Environment.NewLine + "Subject: " + subject + Environment.NewLine, mail = null;
         // Rereads every new file on each poll and assigns the first match to mail inside the
         // lambda, so the matched text is what gets returned.
         AppDriver.WaitUntil(() => (mail = Directory.GetFiles(MailFolder).Where(f => !before.Contains(f)).Select(File.ReadAllText)
            .FirstOrDefault(text => text.StartsWith(head))) != null, "an e-mail " + subject);
         return mail;
      }

      /// <summary>
      /// With NFC off, a tap only toasts the request to switch it on and opens no dialog. With it
      /// on, the row is disabled, the menu closes and the listening dialog shows; its negative
      /// button enables the row again.
      /// </summary>
      [Fact]
      public void NfcRowAsksToSwitchNfcOnOrListensUntilCancelled()
      {
         using var app = new AppDriver(_ble);
         var row = OnUi(() => app.Main.Flyout.FindByName<Cell>("vctNFC"));
         var nfc = Android.Nfc.NfcAdapter.GetDefaultAdapter(app.Activity);
         // Switched back in finally so that a failing tap still leaves the adapter on for later
         // tests.
         nfc.IsEnabled = false;
         try { app.TapMenu("vctNFC"); }
         finally { nfc.IsEnabled = true; }
         Assert.Equal(AGResources.StringActivateNFC, OnUi(() => Android.Widget.Toast.Shown.LastOrDefault()));
         Assert.Empty(OnUi(() => Dialog.Showing));

         app.TapMenu("vctNFC");
         // Both must be false: the row is disabled and the flyout is closed.
         Assert.False(OnUi(() => row.IsEnabled || app.Main.IsPresented));
         var dialog = Assert.IsType<AlertDialog>(Assert.Single(OnUi(() => Dialog.Showing)));

         AppDriver.OnUi(() => dialog.PerformClick(DialogButtonType.Negative));
         Assert.True(OnUi(() => row.IsEnabled));
      }

      /// <summary>A sensor on the configuration password switched to storage gets its own password first; the next
      /// read switches it back with the password the app stored.</summary>
      [Fact]
      public void NfcTagModeIsSwitchedAndTheNewPasswordStored()
      {
         using var app = new AppDriver(_ble);
         // The dialogs take these in order: option 1 of the mode choice, which the assert shows
         // leads to DstOff, then "newpass1" for the new password prompt.
         AppDriver.Answer(DialogAnswer.Option(1), DialogAnswer.Ok("newpass1"));
         app.TapMenu("vctNFC");
         Assert.True(NfcField.Present(LSWL));
         WaitWrites(1);
         // Mode, sensor password and stored password are compared as one tuple, so a failure shows
         // all three.
         Assert.Equal(((byte)State.DstOff, "newpass1", "newpass1"), (_lswl.Mode, _lswl.Password, StoredPassword));

         // Only an option is queued for the second read, as no password prompt is expected: the
         // stored password now matches the sensor.
         AppDriver.Answer(DialogAnswer.Option(0));
         Assert.True(NfcField.Present(LSWL));
         WaitWrites(2);
         Assert.Equal((byte)State.DstWork, _lswl.Mode);
      }

      /// <summary>A stored password the sensor refuses: the user is asked for it, and the right one switches the mode
      /// and is stored.</summary>
      [Fact]
      public void NfcAsksForThePasswordTheSensorHas()
      {
         using var app = new AppDriver(_ble);
         // The sensor's password now differs from the stored configuration password, so "secret12"
         // is queued for the prompt that follows the refused write.
         _lswl.Password = "secret12";
         AppDriver.Answer(DialogAnswer.Option(1), DialogAnswer.Ok("secret12"));
         app.TapMenu("vctNFC");
         Assert.True(NfcField.Present(LSWL));
         WaitWrites(1);
         // The mode switched, and the password the user typed replaced the stored one.
         Assert.Equal(((byte)State.DstOff, "secret12"), (_lswl.Mode, StoredPassword));
      }

      /// <summary>A sensor with factory settings gets a password (not the configuration one) and the configuration
      /// mode; then its page opens.</summary>
      [Fact]
      public void NfcConfiguresAFactorySensorAndOpensItsPage()
      {
         using var app = new AppDriver(_ble);
         var list = app.WaitPage<ListBleDevicesPage>();
         // Waits until the BLE scan lists LSWL, as the second read ends on this sensor's
         // ItemBleDevicesPage.
         AppDriver.WaitUntil(() => list.deviceList.Any(d => d.NameLLS == LSWL), LSWL + " listed");
         _lswl.Mode = (byte)State.DstDeactivate;
         AppDriver.Answer(DialogAnswer.Ok(RequestWirelessSensor.PassConfig));
         app.TapMenu("vctNFC");
         Assert.True(NfcField.Present(LSWL));
         Answered();
         Assert.Equal((byte)State.DstDeactivate, _lswl.Mode);

         // On the next read, a password other than the configuration one is accepted and leads to
         // DstConfigure and the device page.
         AppDriver.Answer(DialogAnswer.Ok("newpass2"));
         Assert.True(NfcField.Present(LSWL));
         app.WaitPage<ItemBleDevicesPage>();
         Assert.Equal(((byte)State.DstConfigure, "newpass2", "newpass2"), (_lswl.Mode, _lswl.Password, StoredPassword));
      }

      [Fact]
      public void SettingsPreviewAndSaveTheSoundAndApplyTheScreenLock()
      {
         // Captured so that finally can restore the user's sound choice.
         int sound = OnUi(() => SettingsClass.GetSoundAddRowManualTare());
         // Screen-bright control starts on, so that switching it off in the test can be observed.
         AppDriver.OnUi(() => SettingsClass.SaveScreenBrightControl(true));
         using var app = new AppDriver(_ble);
         var power = (Android.OS.PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService);
         // Baseline wake-lock count, compared after the screen-lock setting is applied.
         int held = OnUi(() => power.HeldWakeLocks.Count);
         try
         {
            app.TapMenu("vctSettings");
            var settings = app.WaitPage<SettingsPage>();
            var list = OnUi(() => settings.FindByName<ListView>("listView"));

            TapRow(list, 1);
            var sounds = app.WaitPage<EditCheckListPage>();
            int played = CrossSimpleAudioPlayer.Played.Count;
            // Tapping a choice previews it: exactly one sound is played before anything is saved.
            TapRow(OnUi(() => ((StackLayout)sounds.Content).Children.OfType<ListView>().Single()), 2);
            Assert.Equal(played + 1, CrossSimpleAudioPlayer.Played.Count);
            // The first toolbar item is the page's save action; saving returns to SettingsPage.
            AppDriver.OnUi(() => ((IMenuItemController)sounds.ToolbarItems[0]).Activate());
            app.WaitPage<SettingsPage>();
            // Row 2 of the sound list saves the value 1 and shows StringSound2 in settings row 1.
            Assert.Equal((1, AGResources.StringSound2), OnUi(() => (SettingsClass.GetSoundAddRowManualTare(), settings.listConfigurationCellItem[1].ValueCell)));

            TapRow(list, 4);
            var screenLock = app.WaitPage<EditCheckListPage>();
            TapRow(OnUi(() => ((StackLayout)screenLock.Content).Children.OfType<ListView>().Single()), 0);
            AppDriver.OnUi(() => ((IMenuItemController)screenLock.ToolbarItems[0]).Activate());
            app.WaitPage<SettingsPage>();
            Assert.False(OnUi(() => SettingsClass.GetScreenBrightControl()));
            // Switching screen-bright control off takes exactly one more wake lock.
            Assert.Equal(held + 1, OnUi(() => power.HeldWakeLocks.Count));
         }
         finally
         {
            // Restores the sound, the screen-bright setting and the screen state even when an
            // assert failed.
            AppDriver.OnUi(() =>
            {
               SettingsClass.SaveSoundAddRowManualTare(sound);
               SettingsClass.SaveScreenBrightControl(true);
               DependencyService.Get<IManagerScreenBright>().SleepScreen(true);
            });
         }
      }

      [Fact]
      public void AboutShowsTheVersionAndHandsMapSkypeAndEmailOn()
      {
         using var app = new AppDriver(_ble);
         app.TapMenu("vctAbout");
         var about = app.WaitPage<AboutPage>();
         // Sections are used by position: 0 holds the version, 2 and 5 start the map and chat
         // intents, and 4 starts the e-mail.
         var sections = OnUi(() => ((TableView)about.Content).Root.ToList());

         string version = OnUi(() => DependencyService.Get<IManagerVersion>().Version);
         Assert.False(string.IsNullOrEmpty(version));
         Assert.Equal(version, OnUi(() => ((Label)((ViewCell)sections[0][0]).View).Text));
         AppDriver.TapCell(sections[2][0]);
         AppDriver.TapCell(sections[5][0]);
         // The started activities are listed in tap order, so the map URI comes before the chat
         // URI.
         Assert.Equal(new[] { "geo:55.173367,61.383627?q=55.173367,61.383627", "skype:vendor.helpdesk?chat" },
            OnUi(() => app.Activity.StartedActivities.Select(i => i.Data.ToString()).ToArray()));

         // Only requires that a new mail with this subject appears; SentMail fails if none appears
         // before the wait times out.
         SentMail("USP Tool", () => AppDriver.TapCell(sections[4][0]));
      }

      [Fact]
      public void SupportSendsTheLogsByEmail()
      {
         using var app = new AppDriver(_ble);
         app.TapMenu("vctSupport");
         var support = app.WaitPage<SupportPage>();

         // The first AnimatedButton on the support page sends the logs.
         string mail = SentMail(AGResources.StringSendLogs, () => AppDriver.Tap(OnUi(() => ((StackLayout)support.Content).Children.OfType<AnimatedButton>().First())));
         // The log file is embedded in the mail under this section marker.
         Assert.Contains("--- tklstlogs.csv ---", mail);
      }
   }
}
