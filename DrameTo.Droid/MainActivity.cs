/*
 * Android entry point for the Xamarin.Forms app. It registers a custom Entry renderer and defines
 * the launcher activity. On creation the activity logs otherwise uncaught exceptions, sets up the
 * platform libraries, initialises Forms and its plugins, loads App, and then asks for Bluetooth or
 * location permissions depending on the Android version. Later lifecycle events, new intents and
 * permission results are passed on to the DroidTklsNfc and DroidDevice dependencies, whose
 * teardown happens in OnDestroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Xamarin.Forms;
using DrameTo.Classes;
using DrameTo.Droid;
using Acr.UserDialogs;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using XamarinCustomRenderers.Droid;
using XamarinLibrary.Droid.Dependency;
using XamarinLibraryNfc.Droid.Dependency;
using XamarinLibraryTkls.Droid;
using XamarinLibraryTkls.Droid.Dependency;
using XamarinLibrary.Droid;
using System.Collections.Generic;
using FFImageLoading.Forms.Platform;

[assembly: ExportRenderer(typeof(Entry), typeof(DrameTo.Droid.ExtendedEntryRenderer))]

namespace DrameTo.Droid
{
    /// <summary>
    /// Entry renderer that resets focusability and applies centre alignment to the native text
    /// view; registered above as the renderer for Entry.
    /// </summary>
    public class ExtendedEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Only hands the Android context to EntryRenderer; all setup happens in OnElementChanged.
        /// </summary>
        public ExtendedEntryRenderer(Android.Content.Context context) : base(context)
        {

        }

        /// <summary>
        /// Runs when the renderer is attached to an Entry or the Entry is replaced. NewElement is
        /// null on detach, so the native Control is only touched while an Entry is attached.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Switching focusability off and then on leaves both flags true, set explicitly on
                // the native view after the base renderer has created it.
                Control.Focusable = false;
                Control.FocusableInTouchMode = false;
                Control.Focusable = true;
                Control.FocusableInTouchMode = true;

                // Only Center is mapped. Any other alignment keeps the gravity the base renderer
                // applied.
                if (e.NewElement.HorizontalTextAlignment == global::Xamarin.Forms.TextAlignment.Center)
                {
                    Control.Gravity = Android.Views.GravityFlags.Center;
                }
            }
        }
    }

    [Activity(
        Label = "USP Tool",
        Icon = "@mipmap/icon",
        Theme = "@style/MainTheme",
        MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        ResizeableActivity = false
    )]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Passed to XamarinUtilityDroid.Init and matched again in OnRequestPermissionsResult, so
        /// replies to this request code reach DroidDevice.
        /// </summary>
        const int CODE_PERMISSION_BLUETOOTH = 99;

        protected override void OnCreate(Bundle bundle)
        {
            // The handlers are subscribed before any of the setup below runs.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            // The setter stores false whatever status value it receives.
            var paramAlertDialogLocation = new ParamAlertDialogLocation
            {
                getCheckBatteryOptimization = SettingsClass.GetCheckBatteryOptimization,
                setCheckBatteryOptimization = (status) => SettingsClass.SetCheckBatteryOptimization(false)
            };

            // These library registrations all run before base.OnCreate and Forms.Init.
            ListViewExtendedRenderer.InitRenderer();
            ColoredTableViewRenderer.InitRenderer();
            DroidDevice.InitDependency(this, null, paramAlertDialogLocation);
            DroidCallingExternalApp.InitDependency(this);
            XamarinLibrary.Droid.Dependency.DroidManagerScreenBright.InitDependency("USP Tool Droid");
            DroidTklsNfc.InitDependency(this, (messageLogInfo) =>
            {
                if (!string.IsNullOrEmpty(messageLogInfo))
                {
                    App.LoggingService.Info(messageLogInfo);
                }
            });
            XamarinLibrary.Droid.Dependency.DroidManagerToast.InitDependency(this);
            XamarinLibrary.Droid.Dependency.DroidManagerFileSystem.InitDependency(this);
            XamarinLibrary.Droid.Dependency.DroidManagerVersion.InitDependency(this);
            XamarinLibrary.Droid.Dependency.DroidManagerUserDialogs.InitDependency(this, Resource.Style.CustomAndroidAlertDialogStyle);
            CachedImageRenderer.Init(true);
            XamarinUtilityDroid.Init(this, CODE_PERMISSION_BLUETOOTH);

            // FormsAppCompatActivity reads these layout resources while base.OnCreate runs, so
            // they must be assigned first.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this, bundle);
            CrossCurrentActivity.Current.Init(this, bundle);
            global::Rg.Plugins.Popup.Popup.Init(this);
            // Forms.Init must come before LoadApplication creates App.
            Forms.Init(this, bundle);
            UserDialogs.Init(this);
            LoadApplication(new App());

            List<string> listPermission = new List<string>();

            // Newer than R means API 31 and up, which use the BluetoothScan and BluetoothConnect
            // runtime permissions. Older versions are checked for fine location instead.
            if (Build.VERSION.SdkInt > BuildVersionCodes.R)
            {
                if (XamarinUtilityDroid.CheckSelfPermissionGranted(Android.Manifest.Permission.BluetoothScan))
                {
                    App.LoggingService.Info("BluetoothScan Permission.Granted");
                }
                else
                {
                    App.LoggingService.Warn("BluetoothScan no Permission.Granted");
                    // Whichever way the rationale check goes, the same two permissions are queued.
                    if (XamarinUtilityDroid.ShouldShowRequestPermissionRationale(Android.Manifest.Permission.BluetoothScan))
                    {
                        listPermission.Add(Android.Manifest.Permission.BluetoothScan);
                        listPermission.Add(Android.Manifest.Permission.BluetoothConnect);
                    }
                    else
                    {
                        listPermission.Add(Android.Manifest.Permission.BluetoothScan);
                        listPermission.Add(Android.Manifest.Permission.BluetoothConnect);
                    }
                }
            }
            else
            {
                // android 11 and older
                if (XamarinUtilityDroid.CheckSelfPermissionGranted(Android.Manifest.Permission.AccessFineLocation))
                {
                    App.LoggingService.Info("AccessFineLocation Permission.Granted");
                }
                else
                {
                    App.LoggingService.Warn("AccessFineLocation no Permission.Granted");
                    if (XamarinUtilityDroid.ShouldShowRequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation))
                    {
                        listPermission.Add(Android.Manifest.Permission.AccessFineLocation);
                    }
                    else
                    {
                        listPermission.Add(Android.Manifest.Permission.AccessFineLocation);
                    }
                }
            }
            // A single request covers every queued permission. For example, on API 31 without scan
            // permission the list holds Scan and Connect, so one request asks for both. Nothing is
            // requested when all needed permissions are granted.
            if (listPermission.Count > 0)
            {
                XamarinUtilityDroid.RequestPermissions(listPermission.ToArray());
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            // The wrapper message tells which hook caught the failure, and the original exception
            // is kept as the inner exception.
            Exception ex = new Exception("TaskScheduler_UnobservedTaskException", e.Exception);
            App.LoggingService.Fatal(ex, ex.Message);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case `as` gives null and the
            // wrapper has no inner exception.
            Exception ex = new Exception("CurrentDomain_UnhandledException", e.ExceptionObject as Exception);
            App.LoggingService.Fatal(ex, ex.Message);
        }

        /// <summary>
        /// Rg.Plugins.Popup handles the back press first and closes an open popup. It only calls
        /// base.OnBackPressed when no popup is shown.
        /// </summary>
        public override void OnBackPressed() => global::Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);

        /// <summary>
        /// Every result goes to Xamarin.Essentials and the base class. Only results for
        /// CODE_PERMISSION_BLUETOOTH are also passed to DroidDevice.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == CODE_PERMISSION_BLUETOOTH)
            {
                DroidDevice.OnRequestPermissionsResult(permissions, grantResults);
            }
        }

        protected override void OnDestroy()
        {
            // The base activity is torn down first, then the device and NFC dependencies set up in
            // OnCreate are released.
            base.OnDestroy();
            DroidDevice.Destroy();
            DroidTklsNfc.Destroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Intents delivered to the already running activity are passed to DroidTklsNfc.
            DroidTklsNfc.OnNewIntent(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Paired with OnPause, so DroidTklsNfc is told each time the activity enters or leaves
            // the foreground.
            DroidTklsNfc.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();

            DroidTklsNfc.OnPause();
        }
    }
}
