using Android.OS;
using Xamarin.Forms;
using XamarinLibrary.Dependency;

namespace XamarinLibrary.Droid.Dependency
{
    /// <summary>
    /// Keeps the screen on with a screen-bright wake lock named by the tag.
    /// </summary>
    public static class DroidManagerScreenBright
    {
        public static void InitDependency(string tag)
        {
            var powerManager = (PowerManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.PowerService);
            DependencyService.RegisterSingleton<IManagerScreenBright>(new ManagerScreenBright(powerManager.NewWakeLock(WakeLockFlags.ScreenBright, tag)));
        }

        class ManagerScreenBright : IManagerScreenBright
        {
            readonly PowerManager.WakeLock wakeLock;

            public ManagerScreenBright(PowerManager.WakeLock wakeLock)
            {
                this.wakeLock = wakeLock;
            }

            public void SleepScreen(bool allowSleep)
            {
                // The lock is counted: it is taken once however often the screen is kept on, and
                // released once.
                if (allowSleep && wakeLock.IsHeld)
                {
                    wakeLock.Release();
                }
                else if (!allowSleep && !wakeLock.IsHeld)
                {
                    wakeLock.Acquire();
                }
            }
        }
    }
}
