using Android.App;
using Android.Content;
using System;
using Xamarin.Forms;
using XamarinLibraryNfc.CoreSt.Reader;

namespace XamarinLibraryNfc.Droid.Dependency
{
    /// <summary>
    /// The NFC reader of the activity: registered as INfcHandler, which NfcTkwlService takes, and told of the
    /// activity's lifecycle.
    /// </summary>
    public static class DroidTklsNfc
    {
        static NfcHandlerDroid _nfcHandler;

        public static void InitDependency(Activity activity, Action<string> logInfo)
        {
            _nfcHandler = new NfcHandlerDroid(activity, logInfo);
            DependencyService.RegisterSingleton<INfcHandler>(_nfcHandler);
        }

        public static void OnNewIntent(Intent intent)
        {
            _nfcHandler?.OnNewIntent(intent);
        }

        public static void OnResume()
        {
            _nfcHandler?.OnResume();
        }

        public static void OnPause()
        {
            _nfcHandler?.OnPause();
        }

        public static void Destroy()
        {
            _nfcHandler?.Destroy();
        }
    }
}
