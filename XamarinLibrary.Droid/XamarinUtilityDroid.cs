using Android.App;
using Android.Content.PM;

namespace XamarinLibrary.Droid
{
    /// <summary>
    /// Runtime permissions through the app's activity. Requests carry the request code given to Init, so
    /// the activity's OnRequestPermissionsResult can tell their answers from others.
    /// </summary>
    public static class XamarinUtilityDroid
    {
        static Activity activity;
        static int requestCode;

        public static void Init(Activity activity, int requestCode)
        {
            XamarinUtilityDroid.activity = activity;
            XamarinUtilityDroid.requestCode = requestCode;
        }

        public static bool CheckSelfPermissionGranted(string permission)
        {
            return activity.CheckSelfPermission(permission) == Permission.Granted;
        }

        public static bool ShouldShowRequestPermissionRationale(string permission)
        {
            return activity.ShouldShowRequestPermissionRationale(permission);
        }

        public static void RequestPermissions(string[] permissions)
        {
            activity.RequestPermissions(permissions, requestCode);
        }
    }
}
