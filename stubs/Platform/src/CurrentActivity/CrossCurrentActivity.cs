// Stand-in for Plugin.CurrentActivity (not served here): remembers the activity that MainActivity hands over.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
   public class CrossCurrentActivity
   {
      public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

      public Activity Activity { get; private set; }

      public void Init(Activity activity, Bundle bundle)
      {
         Activity = activity;
      }
   }
}
