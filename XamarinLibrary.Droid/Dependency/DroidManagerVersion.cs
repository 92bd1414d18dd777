/*
 * Registers an IManagerVersion bound to the activity. Version asks the PackageManager for this
 * app's own package on every access and returns its versionName.
 */
using Android.App;
using Xamarin.Forms;
using XamarinLibrary.Dependency;

namespace XamarinLibrary.Droid.Dependency
{
    /// <summary>
    /// The app's version is the version name of its installed package.
    /// </summary>
    public static class DroidManagerVersion
    {
        public static void InitDependency(Activity activity)
        {
            DependencyService.RegisterSingleton<IManagerVersion>(new ManagerVersion(activity));
        }

        class ManagerVersion : IManagerVersion
        {
            readonly Activity activity;

            public ManagerVersion(Activity activity)
            {
                this.activity = activity;
            }

            /// <summary>
            /// Flags 0 request no extra package details; only the basic info carrying VersionName
            /// is needed.
            /// </summary>
            public string Version => activity.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionName;
        }
    }
}
