using System;
using Xamarin.Forms;

namespace XamarinCustomRenderers
{
    /// <summary>
    /// Web view showing a map page: it hands the page's calls (long tap on the map, car focus) and
    /// its navigation results back to the app, which drives the page through Renderer.
    /// </summary>
    public class HybridWebView : View
    {
        public event Action<double, double> AgMapLongTap;
        public event Action<bool> CarFocusChangeState;
        public event Action<string> Navigating;
        public event Action<string, WebNavigationResult> Navigated;
        public event Action<TypeWebError, string> ErrorNavigated;

        /// <summary>
        /// Address loaded when the native view is attached.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Address Refresh starts from, passed through FuncUpdateBaseUrl.
        /// </summary>
        public string BaseStrUrl { get; set; }

        public Func<string, string> FuncUpdateBaseUrl { get; set; } = url => url;

        public bool EnabledCache { get; set; }

        /// <summary>
        /// The native view while one is attached, else null.
        /// </summary>
        public IHybridWebView Renderer { get; set; }

        /// <summary>
        /// Host part of an address, the domain the cookies are set for.
        /// </summary>
        public static string GetDomainFromUrl(Uri uri)
        {
            return uri.Host;
        }

        /// <summary>
        /// Drops the page's subscribers once the native view lets go of this element.
        /// </summary>
        public void Cleanup()
        {
            AgMapLongTap = null;
            CarFocusChangeState = null;
            Navigating = null;
            Navigated = null;
            ErrorNavigated = null;
        }

        public void CallAgMapLongTap(double lat, double lng)
        {
            AgMapLongTap?.Invoke(lat, lng);
        }

        public void CallCarFocusChangeState(bool state)
        {
            CarFocusChangeState?.Invoke(state);
        }

        public void CallNavigating(string url)
        {
            Navigating?.Invoke(url);
        }

        public void CallNavigated(string url, WebNavigationResult result)
        {
            Navigated?.Invoke(url, result);
        }

        public void CallErrorNavigated(TypeWebError type, string description)
        {
            ErrorNavigated?.Invoke(type, description);
        }
    }
}
