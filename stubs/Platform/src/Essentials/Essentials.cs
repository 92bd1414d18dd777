// Stand-in for Xamarin.Essentials (the served package is a reference assembly that throws here): Platform.Init and
// the permission result hand-over do nothing without Android, DeviceInfo names this machine, and Launcher writes
// the address it would open to the console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
   public static class Platform
   {
      public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
      {
      }

      public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
      {
      }
   }

   public static class DeviceInfo
   {
      public static string Manufacturer => "Headless " + Environment.OSVersion.Platform;
   }

   public static class Launcher
   {
      public static Task<bool> TryOpenAsync(string uri)
      {
         if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
            return Task.FromResult(false);
         Console.WriteLine("[open] " + parsed);
         return Task.FromResult(true);
      }
   }
}
