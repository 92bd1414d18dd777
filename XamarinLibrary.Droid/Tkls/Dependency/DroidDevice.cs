/*
 * Keeps the activity, a logging callback and the battery-question settings in static fields, and
 * registers an IBaseDevice whose timers are new TimerTkls objects. The activity passes permission
 * answers to OnRequestPermissionsResult. That method logs each answer and stops unless every
 * permission was granted; otherwise it may show up to two confirm dialogs, one for location and
 * one for battery optimisation. Destroy clears the fields, so any later answer returns early
 * without logging.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Xamarin.Forms;
using XamarinLibrary;
using XamarinLibraryTkls.Dependency;

namespace XamarinLibraryTkls.Droid.Dependency
{
    /// <summary>
    /// The device side of the sensor connection: timers for the pages (IBaseDevice) and, once the
    /// Bluetooth permissions are granted, the device settings a scan needs: location switched on (up to
    /// Android 11 no sensor is found without it) and, if the user is still to be asked, the app let out of
    /// battery optimisation, so the connection lasts with the screen off.
    /// </summary>
    public static class DroidDevice
    {
        static Activity activity;
        static Action<string> logInfo;
        static ParamAlertDialogLocation paramAlertDialogLocation;

        public static void InitDependency(Activity activity, Action<string> logInfo, ParamAlertDialogLocation paramAlertDialogLocation)
        {
            DroidDevice.activity = activity;
            DroidDevice.logInfo = logInfo;
            DroidDevice.paramAlertDialogLocation = paramAlertDialogLocation;
            DependencyService.RegisterSingleton<IBaseDevice>(new BaseDevice());
        }

        /// <summary>
        /// The log loop reads grantResults by the index of permissions. The grant check that
        /// follows uses grantResults alone.
        /// </summary>
        public static void OnRequestPermissionsResult(string[] permissions, Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length; i++)
            {
                logInfo?.Invoke(permissions[i] + ": " + grantResults[i]);
            }
            // Stops on a missing activity, on an empty result array, or on any permission that was
            // not granted. The settings dialogs therefore follow only a full grant.
            if (activity == null || grantResults.Length == 0 || grantResults.Any(result => result != Permission.Granted))
            {
                return;
            }

            var locationManager = (LocationManager)activity.GetSystemService(Context.LocationService);
            // The location dialog is shown only on Android 11 (R) or lower, and only when both the
            // GPS and the network providers are off. Either one switched on is enough to skip it.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.R
                && !locationManager.IsProviderEnabled(LocationManager.GpsProvider)
                && !locationManager.IsProviderEnabled(LocationManager.NetworkProvider))
            {
                ManagerUserDialogs.GetConfirmConfig("Location",
                    "Bluetooth sensors are found only with location switched on. Open the location settings?", "Settings", "Cancel",
                    ok => Open(ok, new Intent(Settings.ActionLocationSourceSettings)));
            }

            // The battery dialog needs API 23 (M) or higher. It is shown only when
            // getCheckBatteryOptimization exists and returns true, so a null settings object or
            // delegate skips it, and only while the app is not yet exempt.
            var powerManager = (PowerManager)activity.GetSystemService(Context.PowerService);
            // Copied into a local so the dialog callback still reaches it after Destroy nulls the
            // field.
            var param = paramAlertDialogLocation;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M
                && param?.getCheckBatteryOptimization?.Invoke() == true
                && !powerManager.IsIgnoringBatteryOptimizations(activity.PackageName))
            {
                // The package: URI makes the settings screen ask about this app only.
                var intent = new Intent(Settings.ActionRequestIgnoreBatteryOptimizations, Android.Net.Uri.Parse("package:" + activity.PackageName));
                ManagerUserDialogs.GetConfirmConfig("Battery optimisation",
                    "Let the app run in the background, so the sensor stays connected with the screen off?", "Allow", "Don't ask again",
                    ok =>
                    {
                        Open(ok, intent);
                        // The answer is handed on whichever button was pressed: true after Allow,
                        // false after "Don't ask again".
                        param.setCheckBatteryOptimization?.Invoke(ok);
                    });
            }
        }

        /// <summary>
        /// Opens the settings screen only on OK. The null check skips it if Destroy ran while the
        /// dialog was open.
        /// </summary>
        static void Open(bool ok, Intent settings)
        {
            if (ok)
            {
                activity?.StartActivity(settings);
            }
        }

        /// <summary>
        /// After this, OnRequestPermissionsResult returns at the activity check, and logInfo?.
        /// keeps its log loop from throwing.
        /// </summary>
        public static void Destroy()
        {
            activity = null;
            logInfo = null;
            paramAlertDialogLocation = null;
        }

        class BaseDevice : IBaseDevice
        {
            /// <summary>
            /// Each call creates a new TimerTkls; no reference to it is kept here.
            /// </summary>
            public TimerTkls GetTimerTkls(TimeSpan interval, Func<bool> callback)
            {
                return new TimerTkls(interval, callback);
            }
        }
    }
}
