/*
 * Runs MainActivity on the Forms UI thread through create, resume, pause and destroy, and checks
 * what it sets up. That covers the dependency services the pages use, the dialog style, the first
 * page, the Bluetooth permission request, NFC reading tied to resume and pause, and sending logs
 * by email. Run wraps every test in one such lifecycle, and the Activity subclass records each
 * permission request it handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Content.PM;
using Android.Nfc.Simulation;
using Android.OS;
using DrameTo.Dependency;
using DrameTo.Droid;
using Platform.Forms;
using Xamarin.Forms;
using Xunit;
using XamarinLibrary.Dependency;
using XamarinLibrary.Logs;
using XamarinLibraryNfc.CoreSt.Reader;
using XamarinLibraryTkls.Dependency;
using AManifest = Android.Manifest.Permission;

namespace DrameTo.Tests.Host
{
   /// <summary>
   /// MainActivity sets the statics of Bluetooth, NFC, DroidDevice, permissions and dialogs that other tests use, so
   /// these run alone, after the others.
   /// </summary>
   [CollectionDefinition("Host", DisableParallelization = true)]
   public class HostCollection
   {
   }

   /// <summary>MainActivity run through its lifecycle as Android (the host) runs it.</summary>
   [Collection("Host")]
   public class MainActivityTests
   {
      /// <summary>
      /// Subclassed only to record permission requests; the base class still handles them.
      /// </summary>
      class Activity : MainActivity
      {
         /// <summary>
         /// Each request code with the permissions it asked for, in order.
         /// </summary>
         public readonly List<(int code, string[] permissions)> Asked = new List<(int, string[])>();

         public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
         {
            Asked.Add((requestCode, permissions));
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
         }
      }

      static MainActivityTests() => Forms.Init(new Android.App.Activity(), null);

      /// <summary>
      /// Send runs the action on the UI thread and blocks until it has finished.
      /// </summary>
      static void OnUi(Action action) => UiThread.Context.Send(_ => action(), null);

      static T OnUi<T>(Func<T> func)
      {
         // Assigned inside the UI-thread call and returned once Send comes back.
         T result = default;
         UiThread.Context.Send(_ => result = func(), null);
         return result;
      }

      /// <summary>Runs test on a created and resumed MainActivity, then pauses and destroys it.</summary>
      static void Run(Action<Activity> test)
      {
         var activity = new Activity();
         OnUi(() => { activity.PerformCreate(null); activity.PerformResume(); });
         // The finally pauses and destroys even when the test fails, so the next test starts from
         // a new activity.
         try { test(activity); }
         finally { OnUi(() => { activity.PerformPause(); activity.PerformDestroy(); }); }
      }

      /// <summary>
      /// The seven services the pages ask for, taken before and during a run so they can be
      /// compared.
      /// </summary>
      static object[] Services() => new object[]
      {
         DependencyService.Get<IManagerScreenBright>(), DependencyService.Get<IManagerVersion>(), DependencyService.Get<IManagerToast>(),
         DependencyService.Get<IManagerFileSystem>(), DependencyService.Get<ICallingExternalApp>(), DependencyService.Get<INfcHandler>(),
         DependencyService.Get<IBaseDevice>()
      };

      [Fact]
      public void OnCreateRegistersEveryDependencyThePagesAskForAndStartsTheApp()
      {
         object[] before = Services();
         Run(activity =>
         {
            object[] after = Services();
            // Each service exists after OnCreate and is a new instance, not the one registered
            // before it.
            Assert.All(after.Zip(before), pair => { Assert.NotNull(pair.First); Assert.NotSame(pair.Second, pair.First); });
            Assert.NotNull(DependencyService.Get<IBasePlatformTkls>());
            Assert.Equal(DrameTo.Droid.Resource.Style.CustomAndroidAlertDialogStyle, AlertConfig.DefaultAndroidStyleId);

            DependencyService.Get<ICallingExternalApp>().CallSkype("support");
            // The Skype intent is started on this activity, as the last one it started.
            Assert.Equal("skype:support?chat", activity.StartedActivities.Last().Data.ToString());
            Assert.IsType<MainPageTkls>(OnUi(() => Xamarin.Forms.Application.Current.MainPage));
         });
      }

      [Fact]
      public void OnCreateAsksForTheBluetoothPermissionsOfTheSdkLevelOnlyWhileNotGranted()
      {
         // Saved so the finally can restore the SDK level that other tests read.
         var sdk = Build.VERSION.SdkInt;
         try
         {
            // Each SDK level asks for its own set: Bluetooth scan and connect on Tiramisu, fine
            // location on R.
            foreach (var (level, permissions) in new[] { (BuildVersionCodes.Tiramisu, new[] { AManifest.BluetoothScan, AManifest.BluetoothConnect }), (BuildVersionCodes.R, new[] { AManifest.AccessFineLocation }) })
            {
               Build.VERSION.SdkInt = level;
               // Removes the permissions from the simulated granted set so that OnCreate has to
               // ask for them.
               Android.Content.Context.GrantedPermissions.ExceptWith(permissions);
               Run(activity =>
               {
                  var (code, asked) = Assert.Single(activity.Asked);
                  // 99 is the request code OnCreate uses.
                  Assert.Equal(99, code);
                  Assert.Equal(permissions, asked);
               });
               // The simulated host grants what was asked, so the second run finds them granted
               // and asks nothing.
               Assert.All(permissions, p => Assert.Contains(p, Android.Content.Context.GrantedPermissions));
               Run(activity => Assert.Empty(activity.Asked));
            }
         }
         finally { Build.VERSION.SdkInt = sdk; }
      }

      [Fact]
      public void NfcReadsTagsOnlyWhileTheActivityIsResumed()
      {
         Run(activity =>
         {
            var discovered = new TaskCompletionSource<INfcDevice>();
            var nfc = DependencyService.Get<INfcHandler>();
            nfc.OnTagDiscovered += device => discovered.TrySetResult(device);
            try
            {
               OnUi(() => nfc.Start("Hold the sensor to the phone"));
               // Paused before the tag enters the field, so no tag is reported within 500 ms.
               OnUi(activity.PerformPause);
               Assert.True(NfcField.Present("LSWL-300452"));
               Assert.False(discovered.Task.Wait(500));

               OnUi(activity.PerformResume);
               // Resuming starts reading again, and the tag still in the field is found.
               Assert.True(discovered.Task.Wait(10000));
            }
            finally
            {
               // Stops reading and removes the simulated tag so no other test sees it.
               OnUi(() => nfc.Stop());
               NfcField.Remove();
            }
         });
      }

      [Fact]
      public void SendEmailAndLogsAttachesTheCurrentLogAndTheArchivedOnes()
      {
         // Archived logs are looked for in this folder under the app data path.
         string archives = Platform.AppDataPath.Map(LoggingService.ArchiveFolder);
         Directory.CreateDirectory(archives);
         // Two archives made here and deleted in the finally.
         string[] archived = { Path.Combine(archives, "tklstlogs.901.csv"), Path.Combine(archives, "tklstlogs.902.csv") };
         Array.ForEach(archived, file => File.WriteAllText(file, "archived"));
         try
         {
            Run(activity =>
            {
               var email = DependencyService.Get<IBasePlatformTkls>().SendEmailAndLogs("support@example.org", "Logs", "The app stops");

               Assert.Equal(new[] { "support@example.org" }, email.Recipients);
               Assert.Equal(("Logs", "The app stops"), (email.Subject, email.Message));
               // The first attachment is the current log by full path, and that file exists.
               Assert.Equal(Path.GetFullPath(Platform.AppDataPath.Map(LoggingService.LogFile)), email.Attachments[0]);
               Assert.True(File.Exists(email.Attachments[0]));
               // The remaining attachments are exactly the files in the archive folder, in any
               // order, and the two made here are among them.
               Assert.Equal(Directory.GetFiles(archives).Select(Path.GetFullPath).OrderBy(f => f), email.Attachments.Skip(1).OrderBy(f => f));
               Assert.Subset(email.Attachments.ToHashSet(), archived.Select(Path.GetFullPath).ToHashSet());
            });
         }
         finally { Array.ForEach(archived, File.Delete); }
      }
   }
}
