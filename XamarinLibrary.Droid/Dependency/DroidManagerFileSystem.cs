/*
 * Keeps the activity in a static field and registers an IManagerFileSystem. Its LocalStoragePath
 * reads the activity's FilesDir on every access. InitDependency must come first: before it, the
 * field is null and GetLocalStoragePath throws.
 */
using Android.App;
using Xamarin.Forms;
using XamarinLibrary.Dependency;

namespace XamarinLibrary.Droid.Dependency
{
    /// <summary>
    /// The app's private file storage: the files folder of its data folder.
    /// </summary>
    public static class DroidManagerFileSystem
    {
        static Activity activity;

        public static void InitDependency(Activity activity)
        {
            DroidManagerFileSystem.activity = activity;
            DependencyService.RegisterSingleton<IManagerFileSystem>(new ManagerFileSystem());
        }

        public static string GetLocalStoragePath()
        {
            return activity.FilesDir.AbsolutePath;
        }

        class ManagerFileSystem : IManagerFileSystem
        {
            /// <summary>
            /// Evaluated on each read rather than cached, so it always reflects the activity stored
            /// last.
            /// </summary>
            public string LocalStoragePath => GetLocalStoragePath();
        }
    }
}
