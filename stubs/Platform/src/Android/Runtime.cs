// Stand-in for Android.Runtime of Xamarin.Android (Android can't run here): the members the project calls.
namespace Android.Runtime
{
   [System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue)]
   public class GeneratedEnumAttribute : System.Attribute
   {
   }

   public static class ResourceIdManager
   {
      /// <summary>
      /// Android copies the app's resource ids into the libraries' Resource classes here; the ids
      /// in the designer files are final on this machine, so nothing is copied.
      /// </summary>
      public static void UpdateIdValues()
      {
      }
   }
}
