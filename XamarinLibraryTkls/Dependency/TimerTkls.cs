using System;
using Xamarin.Forms;

namespace XamarinLibraryTkls.Dependency
{
    /// <summary>
    /// A running timer of IBaseDevice.GetTimerTkls. Its callback runs on the UI thread; after Stop it
    /// runs no more.
    /// </summary>
    public class TimerTkls
    {
        volatile bool stopped;

        public TimerTkls(TimeSpan interval, Func<bool> callback)
        {
            Device.StartTimer(interval, () => !stopped && callback() && !stopped);
        }

        public void Stop()
        {
            stopped = true;
        }
    }
}
