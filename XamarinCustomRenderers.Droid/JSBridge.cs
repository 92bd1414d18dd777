/*
 * Java-side object reached by page scripts through the jsBridge name. Its two exported methods
 * move to the main thread and pass map long-tap coordinates or the car focus state to the
 * renderer's current HybridWebView element. The renderer is held through a WeakReference, so once
 * it has been collected, calls are dropped silently.
 */
using Android.Webkit;
using Java.Interop;
using System;
using Xamarin.Forms;

namespace XamarinCustomRenderers.Droid
{
    public class JSBridge : Java.Lang.Object
    {
        #region Constants

        /// <summary>
        /// These export names must equal the method names used in the script strings defined by
        /// HybridWebViewRenderer.
        /// </summary>
        internal const string ExportHandlerAgLongTap = "invokeActionAgLongTap";
        internal const string ExportHandlerCarFocusChangeState = "invokeActionCarFocusChangeState";
        #endregion

        #region Fields

        /// <summary>
        /// Weak, so the bridge registered inside the WebView does not keep the renderer alive.
        /// </summary>
        readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        #endregion

        #region Constructor

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        #endregion

        #region Exported methods

        /// <summary>
        /// Invoke javascript action when longtap on the map.
        /// </summary>
        /// <param name="lat">Parameter latitude</param>
        /// <param name="lng">Parameter longitud</param>
        [JavascriptInterface]
        [Export(ExportHandlerAgLongTap)]
        public void InvokeActionAgLongTap(double lat, double lng)
        {
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out HybridWebViewRenderer hybridRenderer))
            {
                // Calls from JavaScript arrive on a WebView background thread, so the element is
                // called on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    hybridRenderer.Element.CallAgMapLongTap(lat, lng);
                });
            }
        }

        [JavascriptInterface]
        [Export(ExportHandlerCarFocusChangeState)]
        public void InvokeActionCarFocusChangeState(bool state)
        {
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out HybridWebViewRenderer hybridRenderer))
            {
                // Same main-thread hop as the long-tap handler, passing the boolean state through
                // unchanged.
                Device.BeginInvokeOnMainThread(() =>
                {
                    hybridRenderer.Element.CallCarFocusChangeState(state);
                });
            }
        }
        #endregion
    }
}
