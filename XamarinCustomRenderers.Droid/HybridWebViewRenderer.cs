/*
 * Hosts a HybridWebView element in an Android WebView and exposes load, reload, pause, cache and
 * script operations through IHybridWebView. OnElementChanged creates the WebView once, with a
 * JavascriptWebViewClient that injects two JavaScript wrapper functions after each page finishes.
 * For each new element it links renderer, element and client, registers a JSBridge named jsBridge,
 * and loads the element's Uri. Before navigating, both loading paths clear cookies and write a
 * __UID cookie from the static id given to InitRenderer. Every public operation does nothing
 * before the WebView exists or after Dispose has run.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Java.Interop;
using Uri = System.Uri;

[assembly: Xamarin.Forms.ExportRenderer(typeof(XamarinCustomRenderers.HybridWebView), typeof(XamarinCustomRenderers.Droid.HybridWebViewRenderer))]
namespace XamarinCustomRenderers.Droid
{
    public class HybridWebViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<HybridWebView, WebView>, IHybridWebView
    {
        #region Constants

        /// <summary>
        /// Name under which JSBridge is registered; it must match the object named in the two
        /// script strings below.
        /// </summary>
        private const string HandlerJSBridge = "jsBridge";
        /// <summary>
        /// Defines a global page function that forwards to the bridge method exported as
        /// invokeActionAgLongTap, so page scripts can call invokeAgLongTap(lat,lng) directly.
        /// </summary>
        private const string JavascriptFunctionAgLongTap = "function invokeAgLongTap(lat,lng){jsBridge.invokeActionAgLongTap(lat,lng);}";
        /// <summary>
        /// Same pattern for the car focus state, forwarding to invokeActionCarFocusChangeState.
        /// </summary>
        private const string JavascriptFunctionCarFocusChangeState = "function invokeCarFocusChangeState(state){jsBridge.invokeActionCarFocusChangeState(state);}";
        #endregion

        //https://github.com/xamarin/Xamarin.Forms/blob/c94f0054f546ed1020ca0c871af057cac79d93ad/Xamarin.Forms.Platform.Android/CustomRenderer/WebViewRenderer.cs#L15
        class MyValueCallback : Java.Lang.Object, IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value)
            {
                // do nothing
            }
        }

        #region Fields

        private Context _context;
        /// <summary>
        /// Megabytes; it is multiplied by 1024 * 1024 when passed to SetAppCacheMaxSize, so 60
        /// becomes 62914560 bytes.
        /// </summary>
        private const long CACHE_SIZE_MB = 60;
        private WebView webView;
        private HybridWebView customWebView;
        private JavascriptWebViewClient _webViewClient;
        /// <summary>
        /// Set in Dispose and checked by every public operation.
        /// </summary>
        private bool IsDispose = false;
        /// <summary>
        /// Static, so the single id from InitRenderer is shared by all renderer instances; it is
        /// empty until InitRenderer runs.
        /// </summary>
        private static string _hwId = string.Empty;

        #endregion

        #region Private Methods

        /// <summary>
        /// Edit cookies.
        /// </summary>
        /// <param name="url">Url string.</param>
        private void EditCookies(string url)
        {
            try
            {
                // If the url is malformed, new Uri throws and the catch skips the whole cookie
                // edit, but callers still load the page, just without the __UID cookie.
                string linkMapServer = HybridWebView.GetDomainFromUrl(new Uri(url));
                var cookieManager = CookieManager.Instance;
                // Cookies for every domain are cleared before the __UID cookie is written.
                ClearCookies();
                cookieManager.SetCookie(linkMapServer, string.Format("{0}={1}", "__UID", _hwId));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clear cookies.
        /// </summary>
        private void ClearCookies()
        {
            // On API 22 and above, RemoveAllCookies and Flush persist the removal. Older versions
            // need CookieSyncManager around the calls to push the removal to storage.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.LollipopMr1)
            {
                var cookieManager = CookieManager.Instance;
                cookieManager.RemoveAllCookies(null);
                cookieManager.Flush();
            }
            else
            {
                var cookieSyncManager = CookieSyncManager.CreateInstance(_context);
                cookieSyncManager.StartSync();
                var cookieManager = CookieManager.Instance;
                cookieManager.RemoveAllCookie();
                cookieManager.RemoveSessionCookie();
                cookieSyncManager.StopSync();
                cookieSyncManager.Sync();
            }
        }

        /// <summary>
        /// Read cookies in web view.
        /// </summary>
        /// <param name="cookies"></param>
        /// <param name="cookieManager"></param>
        /// <param name="domain"></param>
        private void ReadStringCookies(string cookies, CookieManager cookieManager, string domain)
        {
            // Parses a "name=value; name=value" string and copies only the MTKAUTH1 pair into the
            // cookie manager. An entry that does not split into exactly two parts on '=' is
            // dropped. For example, "a=1; MTKAUTH1=xyz" sets only MTKAUTH1=xyz.
            cookies = cookies?.Trim();
            if (!string.IsNullOrEmpty(cookies))
            {
                var arrCookies = cookies.Split(';');
                foreach (var c in arrCookies)
                {
                    var arrValue = c.Trim().Split('=');
                    if (arrValue.Length == 2)
                    {
                        var name = arrValue[0].Trim();
                        var value = arrValue[1].Trim();
                        if (name == "MTKAUTH1")
                        {
                            cookieManager.SetCookie(domain, string.Format("{0}={1}", name, value));
                        }
                    }
                }
            }
            // Runs even when the input string is null or empty.
            cookieManager.SetCookie(domain, string.Format("{0}={1}", "__UID", _hwId));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stop webview.
        /// </summary>
        public void Stop()
        {
            if (webView != null && !IsDispose)
            {
                // Besides pausing, this turns JavaScript off; Resume only calls OnResume and
                // leaves that setting as it is.
                webView.OnPause();
                webView.Settings.JavaScriptEnabled = false;
                webView.StopLoading();
            }
        }

        /// <summary>
        /// Pause webview.
        /// </summary>
        public void Pause()
        {
            if (webView != null && !IsDispose)
            {
                webView.OnPause();
            }
        }

        /// <summary>
        /// Resume webview.
        /// </summary>
        public void Resume()
        {
            if (webView != null && !IsDispose)
            {
                webView.OnResume();
            }
        }

        /// <summary>
        /// Refresh webview.
        /// </summary>
        public void Refresh()
        {
            if (webView != null && customWebView != null && !IsDispose)
            {
                // The url is rebuilt from BaseStrUrl through the element's FuncUpdateBaseUrl
                // delegate. If it matches the current page it is reloaded, otherwise the new url
                // is loaded.
                string url = customWebView.FuncUpdateBaseUrl(customWebView.BaseStrUrl);
                EditCookies(url);
                if (webView.Url == url)
                {
                    webView.Reload();
                }
                else
                {
                    webView.LoadUrl(url);
                }
            }
        }

        /// <summary>
        /// Set webview cache map.
        /// </summary>
        /// <param name="enabled"></param>
        public void SetMapCache(bool enabled)
        {
            if (webView != null && !IsDispose)
            {
                webView.Settings.SetAppCacheEnabled(enabled);
                if (enabled)
                {
                    // CacheElseNetwork serves cached resources even when stale and uses the
                    // network only on a miss. NoCache always fetches.
                    webView.Settings.CacheMode = CacheModes.CacheElseNetwork;
                }
                else
                {
                    webView.Settings.CacheMode = CacheModes.NoCache;
                }
            }
        }

        /// <summary>
        /// Clean webview cache.
        /// </summary>
        /// <param name="completionHandler">Method callback action.</param>
        public void ClearMapCache(Action completionHandler)
        {
            if (webView != null && !IsDispose)
            {
                // Clears the cache including disk files, then all cookies. The handler runs right
                // after these calls, and it is not called at all when the renderer is disposed or
                // has no WebView.
                webView.ClearCache(true);
                CookieManager.Instance.RemoveAllCookie();
                completionHandler?.Invoke();
            }
        }

        /// <summary>
        /// Custom load.
        /// </summary>
        /// <param name="url">Url string</param>
        public void CustomLoad(string url)
        {
            if (webView != null && !string.IsNullOrEmpty(url) && !IsDispose)
            {
                EditCookies(url);
                webView.LoadUrl(url);
            }
        }

        public void Eval(string javascript)
        {
            if (webView != null && !IsDispose)
            {
                // The result callback is null, so any value the script returns is discarded.
                webView.EvaluateJavascript(javascript, null);
            }
        }

        #endregion

        #region Xamarin methods

        public HybridWebViewRenderer(Context context) : base(context)
        {
            _context = context;
        }

        public static void InitRenderer(string hwId)
        {
            // Must run before pages load for the __UID cookie to carry this id.
            _hwId = hwId;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            // The WebView and client are built only on the first attach; later element swaps reuse
            // them.
            if (Control == null && e.NewElement != null)
            {
                webView = new WebView(_context)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                };
                webView.Settings.JavaScriptEnabled = true;

                _webViewClient = new JavascriptWebViewClient(JavascriptFunctionAgLongTap, JavascriptFunctionCarFocusChangeState);

                webView.SetWebViewClient(_webViewClient);
                SetNativeControl(webView);
                // Enable cache.
                webView.Settings.SetAppCacheMaxSize(CACHE_SIZE_MB * 1024 * 1024);
                webView.Settings.SetAppCachePath(Context.CacheDir.AbsolutePath);
                webView.Settings.AllowFileAccess = true;
                if (e.NewElement != null)
                {
                    // Applies the new element's EnabledCache value at creation time.
                    SetMapCache(e.NewElement.EnabledCache);
                }
                    
            }
            // Detaches the old element before the new one is linked. It removes the bridge, cleans
            // up the element, and unlinks it from both renderer and client so their callbacks no
            // longer reach it.
            if (e.OldElement != null)
            {
                webView.RemoveJavascriptInterface(HandlerJSBridge);
                HybridWebView oldElement = e.OldElement;
                oldElement.Cleanup();
                oldElement.Renderer = null;
                customWebView = null;
                _webViewClient.hybridWebView = null;
            }
            if (e.NewElement != null)
            {
                customWebView = e.NewElement;
                customWebView.Renderer = this;
                _webViewClient.hybridWebView = customWebView;

                // Each new element gets a new JSBridge that holds this renderer weakly.
                webView.AddJavascriptInterface(new JSBridge(this), HandlerJSBridge);
                // CustomLoad skips a null or empty Uri, leaving the WebView blank.
                CustomLoad(Element.Uri);
            }
        }

        /// <summary>
        /// Call when page disapears.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The flag is set before base disposal, so public calls arriving during or after
            // teardown are ignored.
            IsDispose = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
