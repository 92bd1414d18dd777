using System;

namespace XamarinLibraryNfc.Droid
{
    /// <summary>
    /// Calls onElapsed once on the UI thread after timeout, unless disposed before.
    /// </summary>
    class TimerNfcDroid : IDisposable
    {
        bool _disposed;

        internal TimerNfcDroid(TimeSpan timeout, Action onElapsed)
        {
            Xamarin.Forms.Device.StartTimer(timeout, () =>
            {
                if (!_disposed)
                {
                    _disposed = true;
                    onElapsed();
                }
                return false;
            });
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
