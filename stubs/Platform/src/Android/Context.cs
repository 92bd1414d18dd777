// Stand-in for Android's Android.Content.Context (Android can't run here): the members the project calls.
namespace Android.Content
{
   public class Context : Java.Lang.Object
   {
   }
}
