// Stand-in for Android.OS (Android can't run here): Bundle, Build.VERSION, Environment.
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
      JellyBean = 16,
      Lollipop = 21,
      LollipopMr1 = 22,
      M = 23,
      N = 24,
      O = 26,
      P = 28,
      Q = 29,
      R = 30,
      S = 31,
      Tiramisu = 33,
      UpsideDownCake = 34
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
      /// <summary>
      /// The shared storage, a folder "external" under the simulated device's data folder.
      /// </summary>
      public static Java.IO.File ExternalStorageDirectory =>
         new Java.IO.File(System.IO.Path.Combine(Android.Content.Context.DataRoot, "external"));
   }
}
