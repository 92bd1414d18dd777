// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res, Android.Util and Android.Manifest
// (Android can't run here): the context of the simulated device, its folders, assets, screen metrics,
// permissions, intents, system services and the installed package.
using System.Collections.Generic;
using Android.Content.PM;

namespace Android.Content
{
   public class Context : Java.Lang.Object
   {
      public const string LocationService = "location";

      public const string PowerService = "power";

      /// <summary>
      /// Permissions the user granted to the app.
      /// </summary>
      public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

      /// <summary>
      /// Intents this context started, oldest first.
      /// </summary>
      public List<Intent> StartedActivities { get; } = new List<Intent>();

      public Res.AssetManager Assets { get; set; } = new Res.AssetManager(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Assets"));

      public Res.Resources Resources { get; } = new Res.Resources();

      public Java.IO.File CacheDir => Folder("cache");

      public Java.IO.File FilesDir => Folder("files");

      static Java.IO.File Folder(string name)
      {
         var folder = new Java.IO.File(Platform.AppDataPath.AndroidRoot + "/" + name);
         System.IO.Directory.CreateDirectory(folder.AbsolutePath);
         return folder;
      }

      public string PackageName => "ru.melrera.DrameTo";

      /// <summary>
      /// The installed package is the assembly of this context's class (the app's activity).
      /// </summary>
      public PackageManager PackageManager => new PackageManager(GetType().Assembly);

      /// <summary>
      /// The device's power and location services (one of each on the device).
      /// </summary>
      public Java.Lang.Object GetSystemService(string name) => name switch
      {
         PowerService => Android.OS.PowerManager.Device,
         LocationService => Android.Locations.LocationManager.Device,
         _ => null
      };

      public Permission CheckSelfPermission(string permission) =>
         GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

      public Permission CheckCallingOrSelfPermission(string permission) => CheckSelfPermission(permission);

      public virtual void StartActivity(Intent intent)
      {
         StartedActivities.Add(intent);
         System.Console.WriteLine($"[android] start activity {intent.Action} {intent.Data}");
      }
   }

   public partial class Intent : Java.Lang.Object
   {
      public Intent()
      {
      }

      public Intent(string action)
      {
         Action = action;
      }

      public Intent(string action, Android.Net.Uri uri)
      {
         Action = action;
         Data = uri;
      }

      public const string ActionView = "android.intent.action.VIEW";

      public string Action { get; set; }

      public Android.Net.Uri Data { get; set; }
   }
}

namespace Android.Net
{
   public class Uri : Java.Lang.Object
   {
      readonly string _text;

      Uri(string text)
      {
         _text = text;
      }

      public static Uri Parse(string text) => new Uri(text);

      public override string ToString() => _text;
   }
}

namespace Android.Content.PM
{
   public class PackageManager : Java.Lang.Object
   {
      readonly System.Reflection.Assembly _package;

      internal PackageManager(System.Reflection.Assembly package)
      {
         _package = package;
      }

      /// <summary>
      /// The version name is the package assembly's version (major.minor.build).
      /// </summary>
      public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
         new PackageInfo { PackageName = packageName, VersionName = _package.GetName().Version.ToString(3) };
   }

   public class PackageInfo : Java.Lang.Object
   {
      public string PackageName { get; set; }

      public string VersionName { get; set; }
   }

   [System.Flags]
   public enum PackageInfoFlags
   {
   }

   public enum Permission
   {
      Denied = -1,
      Granted = 0
   }

   [System.Flags]
   public enum ConfigChanges
   {
      Orientation = 0x80,
      ScreenSize = 0x400
   }

   public enum ScreenOrientation
   {
      Portrait = 1
   }
}

namespace Android.Content.Res
{
   /// <summary>
   /// The app's assets: files under a folder (Assets beside the program).
   /// </summary>
   public class AssetManager : Java.Lang.Object
   {
      public AssetManager(string root)
      {
         Root = root;
      }

      public string Root { get; }

      public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(Root, fileName));
   }

   public class Resources : Java.Lang.Object
   {
      public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
   }
}

namespace Android.Util
{
   /// <summary>
   /// Screen of the simulated device: 3 pixels per dp.
   /// </summary>
   public class DisplayMetrics : Java.Lang.Object
   {
      public float Density { get; set; } = 3f;

      /// <summary>
      /// Pixels per sp: Density times the user's font scale, 1 unless set.
      /// </summary>
      public float ScaledDensity { get; set; } = 3f;
   }
}

namespace Android
{
   public static class Manifest
   {
      public static class Permission
      {
         public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
         public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
         public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
         public const string Nfc = "android.permission.NFC";
         public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
      }
   }

   /// <summary>
   /// Android's framework resource ids (android.R).
   /// </summary>
   public static class Resource
   {
      public static class Color
      {
         public const int Transparent = 17170445;
      }
   }
}
