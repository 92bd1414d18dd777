// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init (Android can't run here): installs the headless
// platform services into Xamarin.Forms: Device.PlatformServices on the UI thread of UiThread, Device.Info,
// the phone idiom and the system resources that Application asks DependencyService for. Later calls do nothing.
using Android.Content;
using Android.OS;
using Platform.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
   public static class Forms
   {
      static readonly object _lock = new object();
      static bool _initialized;

      public static void Init(Context activity, Bundle bundle)
      {
         lock (_lock)
         {
            if (_initialized)
               return;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            _initialized = true;
         }
      }
   }
}
