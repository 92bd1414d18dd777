// Stand-in for the app's private Android storage /data/data/ru.melrera.DrameTo (Android can't run here): that
// root is a folder on this machine, set by the environment variable DRAMETO_DATA_DIR, else a folder DrameTo under
// the user's local application data. Paths under the Android root are mapped onto it; other paths stay as they are.
using System;
using System.IO;

namespace Platform
{
   public static class AppDataPath
   {
      public const string AndroidRoot = "/data/data/ru.melrera.DrameTo";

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

      public static string Map(string path)
      {
         if (path == AndroidRoot)
            return Root;
         if (path != null && path.StartsWith(AndroidRoot + "/", StringComparison.Ordinal))
            return Path.Combine(Root, path.Substring(AndroidRoot.Length + 1));
         return path;
      }
   }
}
