// Stand-in for the storage of the Android device (Android can't run here): the app's private folder
// /data/data/ru.melrera.DrameTo is a folder on this machine, set by the environment variable DRAMETO_DATA_DIR, else a
// folder DrameTo under the user's local application data; the device's shared storage /storage/emulated/0 is the
// folder "external" in it. Paths under these device folders are mapped onto it; other paths stay as they are.
using System;
using System.IO;

namespace Platform
{
   public static class AppDataPath
   {
      public const string AndroidRoot = "/data/data/ru.melrera.DrameTo";

      public const string ExternalRoot = "/storage/emulated/0";

      public static string Root
      {
         get
         {
            string root = Environment.GetEnvironmentVariable("DRAMETO_DATA_DIR");
            if (string.IsNullOrEmpty(root))
               root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DrameTo");
            return root;
         }
      }

      public static string Map(string path) => Map(Map(path, AndroidRoot, Root), ExternalRoot, Path.Combine(Root, "external"));

      static string Map(string path, string deviceFolder, string folder)
      {
         if (path == deviceFolder)
            return folder;
         if (path != null && path.StartsWith(deviceFolder + "/", StringComparison.Ordinal))
            return Path.Combine(folder, path.Substring(deviceFolder.Length + 1));
         return path;
      }
   }
}
