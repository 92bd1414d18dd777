using System;

namespace XamarinLibraryTkls.Dependency
{
    /// <summary>
    /// Services of the device the app runs on, registered by the platform project.
    /// </summary>
    public interface IBaseDevice
    {
        /// <summary>
        /// Starts a timer that calls callback on the UI thread after each interval for as long as it
        /// returns true; returning false ends it (one-shot), as does Stop.
        /// </summary>
        TimerTkls GetTimerTkls(TimeSpan interval, Func<bool> callback);
    }
}
