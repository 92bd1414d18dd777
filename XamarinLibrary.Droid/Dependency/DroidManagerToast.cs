/*
 * Registers an IManagerToast bound to the given activity. Each Toast call builds and shows a new
 * short Android toast with the text.
 */
using Android.App;
using Android.Widget;
using Xamarin.Forms;
using XamarinLibrary.Dependency;

namespace XamarinLibrary.Droid.Dependency
{
    public static class DroidManagerToast
    {
        public static void InitDependency(Activity activity)
        {
            DependencyService.RegisterSingleton<IManagerToast>(new ManagerToast(activity));
        }

        class ManagerToast : IManagerToast
        {
            readonly Activity activity;

            public ManagerToast(Activity activity)
            {
                this.activity = activity;
            }

            public void Toast(string text)
            {
                // ToastLength.Short is fixed, so no caller can ask for a longer toast.
                Android.Widget.Toast.MakeText(activity, text, ToastLength.Short).Show();
            }
        }
    }
}
