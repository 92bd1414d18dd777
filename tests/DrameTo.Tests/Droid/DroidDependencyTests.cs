/*
 * Exercises the Android dependency classes against simulated Android and Forms objects: the screen
 * wake lock, starting external apps, permission results with their battery-optimization question,
 * and the UI-thread timer. Each test initializes its dependency and fetches it through
 * DependencyService. Dialog answers are queued in UserDialogs.Answers before the call that shows
 * the dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using XamarinLibrary.Dependency;
using XamarinLibrary.Droid.Dependency;
using XamarinLibraryTkls.Dependency;
using XamarinLibraryTkls.Droid;
using XamarinLibraryTkls.Droid.Dependency;
using Xunit;
using AManifest = Android.Manifest.Permission;

namespace DrameTo.Tests.Droid
{
   /// <summary>DroidDevice shows its questions as dialogs, so these tests share the dialog queue's collection.</summary>
   [Collection("UserDialogs")]
   public class DroidDependencyTests
   {
      /// <summary>
      /// Forms is initialized once, before any test uses Device or DependencyService.
      /// </summary>
      static DroidDependencyTests() => Forms.Init(new Context(), null);

      /// <summary>
      /// Posts to the main thread and waits up to 5 seconds, so work the code under test posted
      /// earlier has run before the asserts.
      /// </summary>
      static void RunUiThread()
      {
         var done = new ManualResetEventSlim();
         Device.BeginInvokeOnMainThread(done.Set);
         Assert.True(done.Wait(5000));
      }

      [Fact]
      public void ScreenIsKeptOnByOneWakeLockUntilSleepIsAllowed()
      {
         DroidManagerScreenBright.InitDependency("USP Tool Droid");
         var screen = DependencyService.Get<IManagerScreenBright>();
         var power = (PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService);

         // Called twice to show the lock is taken once, not once per call.
         screen.SleepScreen(false);
         screen.SleepScreen(false);
         var held = Assert.Single(power.HeldWakeLocks, l => l.Tag == "USP Tool Droid");
         Assert.Equal(WakeLockFlags.ScreenBright, held.Flags);

         // Releasing twice does not fail and leaves no lock with the tag.
         screen.SleepScreen(true);
         screen.SleepScreen(true);
         Assert.DoesNotContain(power.HeldWakeLocks, l => l.Tag == "USP Tool Droid");
      }

      [Fact]
      public void ExternalAppsAreStartedWithViewIntentsInInvariantNumbers()
      {
         var activity = new Activity();
         DroidCallingExternalApp.InitDependency(activity);
         var apps = DependencyService.Get<ICallingExternalApp>();
         var culture = CultureInfo.CurrentCulture;
         // ru-RU writes decimals with a comma, so this checks the coordinates still come out with
         // dots; the finally restores the culture for other tests.
         CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
         try
         {
            apps.CallGoogleMaps(55.173367, 61.383627);
            apps.CallAppleMaps(55.173367, 61.383627);
            apps.CallSkype("vendor.helpdesk");
         }
         finally { CultureInfo.CurrentCulture = culture; }

         Assert.All(activity.StartedActivities, intent => Assert.Equal(Intent.ActionView, intent.Action));
         Assert.Equal(new[] { "geo:55.173367,61.383627?q=55.173367,61.383627", "http://maps.apple.com/?ll=55.173367,61.383627&q=55.173367,61.383627", "skype:vendor.helpdesk?chat" },
            activity.StartedActivities.Select(intent => intent.Data.ToString()));
      }

      [Fact]
      public void GrantedBluetoothLeadsToTheBatteryQuestionOnlyWhileItIsToBeAsked()
      {
         var activity = new Activity();
         var log = new List<string>();
         var answers = new List<bool>();
         bool ask = true;
         DroidDevice.InitDependency(activity, log.Add, new ParamAlertDialogLocation { getCheckBatteryOptimization = () => ask, setCheckBatteryOptimization = answers.Add });
         string[] permissions = { AManifest.BluetoothScan, AManifest.BluetoothConnect };

         // With one permission denied, each result is logged per permission and no question or
         // intent follows.
         DroidDevice.OnRequestPermissionsResult(permissions, new[] { Permission.Granted, Permission.Denied });
         RunUiThread();
         Assert.Empty(activity.StartedActivities);
         Assert.Equal(new[] { AManifest.BluetoothScan + ": Granted", AManifest.BluetoothConnect + ": Denied" }, log);

         // The answer to the battery question, which is shown once every permission is granted and
         // ask returns true.
         UserDialogs.Answers.Enqueue(DialogAnswer.Ok());
         DroidDevice.OnRequestPermissionsResult(permissions, new[] { Permission.Granted, Permission.Granted });
         RunUiThread();
         var intent = Assert.Single(activity.StartedActivities);
         Assert.Equal(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations, intent.Action);
         Assert.Equal("package:ru.melrera.DrameTo", intent.Data.ToString());
         // The Ok answer is stored as true through setCheckBatteryOptimization.
         Assert.Equal(new[] { true }, answers);

         // With the question no longer to be asked, granting again starts nothing new.
         ask = false;
         DroidDevice.OnRequestPermissionsResult(permissions, new[] { Permission.Granted, Permission.Granted });
         RunUiThread();
         Assert.Single(activity.StartedActivities);
      }

      [Fact]
      public async Task TimerRunsOnTheUiThreadUntilItsCallbackEndsItOrItIsStopped()
      {
         DroidDevice.InitDependency(new Activity(), null, new ParamAlertDialogLocation());
         var device = DependencyService.Get<IBaseDevice>();
         var ended = new TaskCompletionSource<int>();
         int runs = 0, stoppedRuns = 0;
         // The callback returns true to run again and false to end, so the third run ends it.
         device.GetTimerTkls(TimeSpan.FromMilliseconds(10), () =>
         {
            Assert.True(Platform.Forms.UiThread.IsCurrent);
            if (++runs < 3)
               return true;
            ended.SetResult(runs);
            return false;
         });
         // Stopped at once, so its callback never runs.
         device.GetTimerTkls(TimeSpan.FromMilliseconds(10), () => ++stoppedRuns > 0).Stop();

         Assert.Equal(3, await ended.Task.WaitAsync(TimeSpan.FromSeconds(5)));
         // Five more periods pass to show that no run follows the one that returned false.
         await Task.Delay(50);
         Assert.Equal(3, runs);
         Assert.Equal(0, stoppedRuns);
      }
   }
}
