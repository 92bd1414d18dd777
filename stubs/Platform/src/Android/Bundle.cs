// Stand-in for Android.OS, Android.Locations and Android.Provider (Android can't run here): Bundle, Build.VERSION,
// Environment, the power service with its wake locks and battery optimisation, the location service, the system
// settings screens.
using System.Collections.Generic;

namespace Android.OS
{
   /// <summary>
   /// Saved state handed to OnCreate; the host passes an empty one or null.
   /// </summary>
   public class Bundle : Java.Lang.Object
   {
   }

   public enum BuildVersionCodes
   {
      LollipopMr1 = 22,
      M = 23,
      R = 30,
      Tiramisu = 33
   }

   public static class Build
   {
      public static class VERSION
      {
         /// <summary>
         /// API level of the simulated device; the environment variable DRAMETO_ANDROID_SDK sets it
         /// (default 33).
         /// </summary>
         public static BuildVersionCodes SdkInt { get; set; } =
            (BuildVersionCodes)(int.TryParse(System.Environment.GetEnvironmentVariable("DRAMETO_ANDROID_SDK"), out int sdk) ? sdk : 33);
      }
   }

   public static class Environment
   {
      public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Platform.AppDataPath.ExternalRoot);
   }

   [System.Flags]
   public enum WakeLockFlags
   {
      ScreenBright = 10
   }

   /// <summary>
   /// The device's power service. The screen stays on while a ScreenBright wake lock is held; the user has let
   /// no package run unrestricted in the background.
   /// </summary>
   public class PowerManager : Java.Lang.Object
   {
      internal static PowerManager Device { get; } = new PowerManager();

      public List<WakeLock> HeldWakeLocks { get; } = new List<WakeLock>();

      public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(this, levelAndFlags, tag);

      public bool IsIgnoringBatteryOptimizations(string packageName) => false;

      /// <summary>
      /// Reference counted, as on Android: held until released as often as acquired.
      /// </summary>
      public class WakeLock : Java.Lang.Object
      {
         readonly PowerManager _power;

         internal WakeLock(PowerManager power, WakeLockFlags flags, string tag)
         {
            _power = power;
            Flags = flags;
            Tag = tag;
         }

         public WakeLockFlags Flags { get; }

         public string Tag { get; }

         public bool IsHeld
         {
            get { lock (_power.HeldWakeLocks) return _power.HeldWakeLocks.Contains(this); }
         }

         public void Acquire()
         {
            lock (_power.HeldWakeLocks) _power.HeldWakeLocks.Add(this);
         }

         public void Release()
         {
            lock (_power.HeldWakeLocks)
            {
               if (!_power.HeldWakeLocks.Remove(this))
                  throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
            }
         }
      }
   }
}

namespace Android.Locations
{
   /// <summary>
   /// The device's location service; both location sources are switched on.
   /// </summary>
   public class LocationManager : Java.Lang.Object
   {
      internal static LocationManager Device { get; } = new LocationManager();

      public const string GpsProvider = "gps";

      public const string NetworkProvider = "network";

      public bool IsProviderEnabled(string provider) => provider == GpsProvider || provider == NetworkProvider;
   }
}

namespace Android.Provider
{
   /// <summary>
   /// Actions of the system settings screens.
   /// </summary>
   public static partial class Settings
   {
      public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

      public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
   }
}
