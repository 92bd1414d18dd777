// Stand-in for Android's Android.OS.Bundle (Android can't run here): the members the project calls.
namespace Android.OS
{
   public class Bundle : Java.Lang.Object
   {
   }
}
