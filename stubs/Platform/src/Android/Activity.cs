// Stand-in for Android's Android.App.Activity (Android can't run here): the members the project calls.
namespace Android.App
{
   public class Activity : Android.Content.Context
   {
   }
}
