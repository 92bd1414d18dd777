/*
 * WebViewClient that runs a fixed set of script strings after every page finishes and reports the
 * navigation lifecycle to the attached HybridWebView. OnPageStarted resets the error flag and
 * reports navigating. The error callbacks set the flag and report an error type and text.
 * OnPageFinished then reports Success or Failure from that flag. The renderer assigns
 * hybridWebView, and every callback skips reporting while it is null.
 */
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Xamarin.Forms;
using WebView = Android.Webkit.WebView;

namespace XamarinCustomRenderers.Droid
{
    public class JavascriptWebViewClient : WebViewClient
    {
        /// <summary>
        /// Scripts are evaluated in order on each page finish; null or empty entries are skipped.
        /// </summary>
        string[] _javascript;
        /// <summary>
        /// Error state of the current navigation: reset in OnPageStarted and read in
        /// OnPageFinished.
        /// </summary>
        bool IsError;

        /// <summary>
        /// Assigned and cleared by the renderer as elements attach and detach.
        /// </summary>
        internal HybridWebView hybridWebView;

        //constructor function
        public JavascriptWebViewClient() : base()
		{
            _javascript = null;
		}

		public JavascriptWebViewClient(params string [] javascript)
		{
			_javascript = javascript;
		}

		public override void OnPageFinished(WebView view, string url)
		{
			base.OnPageFinished(view, url);

            if (_javascript != null && _javascript.Length > 0)
            {
                for (int idx = 0; idx < _javascript.Length; idx++)
                {
                    string text = _javascript[idx];
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Runs after every finished load, including loads that reported an error,
                        // because the flag is not checked here.
                        view.EvaluateJavascript(text, null);
                    }
                }
            }

            if (hybridWebView != null)
            {
                // Example: a main-frame 404 sets IsError during the load, so the finish that
                // follows reports Failure after the Http error has already been reported.
                WebNavigationResult result = IsError ? WebNavigationResult.Failure: WebNavigationResult.Success;
                hybridWebView.CallNavigated(url, result);
            }
        }

        /// <summary>
        /// Call when start load.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="url"></param>
        /// <param name="favicon"></param>
        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            IsError = false;
            if (hybridWebView != null)
            {
                hybridWebView.CallNavigating(url);
            }
        }

        public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description,
                string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
            // The older error callback is acted on only below API 23, where the request-based
            // overload is not delivered, so one error is not reported twice.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                IsError = true;
                if (hybridWebView != null)
                {
                    hybridWebView.CallErrorNavigated(TypeWebError.General, $"{errorCode.ToString()} {description}");
                }
            }
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            // A failed part of the page, such as an image, does not fail the page.
            if (!request.IsForMainFrame)
            {
                return;
            }
            IsError = true;
            if (hybridWebView != null)
            {
                // These defaults are sent when Android supplies no error object.
                ClientError errorCode = ClientError.Unknown;
                string description = string.Empty;
                if (error != null)
                {
                    errorCode = error.ErrorCode;
                    description = error.Description;
                }
                hybridWebView.CallErrorNavigated(TypeWebError.General, $"{errorCode.ToString()} {description}");
            }
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
            if (!request.IsForMainFrame)
            {
                return;
            }
            IsError = true;
            if (hybridWebView != null)
            {
                // 200 is what gets reported when no response object is supplied.
                int statusCode = 200;
                if (errorResponse != null)
                {
                    statusCode = errorResponse.StatusCode;
                }
                hybridWebView.CallErrorNavigated(TypeWebError.Http, $"{statusCode}");
            }
            
        }

        /// <summary>
        /// Unlike the other handlers, this is not limited to the main frame. Whether loading
        /// continues is left to the base call, which by default cancels the request.
        /// </summary>
        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            base.OnReceivedSslError(view, handler, error);
            IsError = true;
            if (hybridWebView != null)
            {
                // MaxError is reported when no SslError object is supplied.
                SslErrorType errorType = SslErrorType.MaxError;
                if (error != null)
                {
                    errorType = error.PrimaryError;
                }
                hybridWebView.CallErrorNavigated(TypeWebError.Ssl, $"{errorType.ToString()}");
            }
        }
    }
}
