using System;

namespace XamarinCustomRenderers
{
    /// <summary>
    /// The native view behind a HybridWebView, as the page drives it.
    /// </summary>
    public interface IHybridWebView
    {
        void Stop();

        void Pause();

        void Resume();

        void Refresh();

        void SetMapCache(bool enabled);

        void ClearMapCache(Action completionHandler);

        void CustomLoad(string url);

        void Eval(string javascript);
    }
}
