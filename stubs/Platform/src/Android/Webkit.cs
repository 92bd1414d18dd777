// Stand-in for Android.Webkit and Android.Net.Http (Android can't run here): a WebView that loads file: and
// http(s): pages with their images, tells its WebViewClient what happened, runs the page's scripts with a real
// JavaScript interpreter (Jint) and lets them call the Java objects added as JavaScript interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Jint;
using Jint.Native;

namespace Android.Net.Http
{
   public enum SslErrorType
   {
      MaxError = 6
   }

   /// <summary>
   /// Pages load without TLS checks here, so no SSL error is ever raised.
   /// </summary>
   public class SslError : Java.Lang.Object
   {
      public SslErrorType PrimaryError { get; }
   }
}

namespace Android.Webkit
{
   public enum ClientError
   {
      Unknown = -1,
      HostLookup = -2,
      BadUrl = -12,
      File = -13,
      FileNotFound = -14
   }

   public enum CacheModes
   {
      Default = -1,
      CacheElseNetwork = 1,
      NoCache = 2
   }

   public interface IValueCallback
   {
      void OnReceiveValue(Java.Lang.Object value);
   }

   public interface IWebResourceRequest
   {
      Android.Net.Uri Url { get; }

      bool IsForMainFrame { get; }
   }

   class WebResourceRequest : IWebResourceRequest
   {
      public Android.Net.Uri Url { get; set; }

      public bool IsForMainFrame { get; set; }
   }

   public class WebResourceError : Java.Lang.Object
   {
      public WebResourceError(ClientError errorCode, string description)
      {
         ErrorCode = errorCode;
         Description = description;
      }

      public ClientError ErrorCode { get; }

      public string Description { get; }
   }

   public class WebResourceResponse : Java.Lang.Object
   {
      public WebResourceResponse(int statusCode)
      {
         StatusCode = statusCode;
      }

      public int StatusCode { get; }
   }

   public class SslErrorHandler : Java.Lang.Object
   {
      public void Cancel()
      {
      }
   }

   [AttributeUsage(AttributeTargets.Method)]
   public class JavascriptInterfaceAttribute : Attribute
   {
   }

   public class WebSettings : Java.Lang.Object
   {
      public bool JavaScriptEnabled { get; set; }
      public bool AllowFileAccess { get; set; } = true;
      public CacheModes CacheMode { get; set; } = CacheModes.Default;
      public string AppCachePath { get; private set; }

      /// <summary>
      /// Pages are not cached here, so the cache switch and its size change nothing.
      /// </summary>
      public void SetAppCacheEnabled(bool flag)
      {
      }

      public void SetAppCacheMaxSize(long appCacheMaxSize)
      {
      }

      public void SetAppCachePath(string appCachePath) => AppCachePath = appCachePath;
   }

   /// <summary>
   /// Callbacks of a page load; the defaults do what Android's do.
   /// </summary>
   public class WebViewClient : Java.Lang.Object
   {
      public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
      {
      }

      public virtual void OnPageFinished(WebView view, string url)
      {
      }

      public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
      {
      }

      /// <summary>
      /// From API 23; a main-frame error goes on to the older overload.
      /// </summary>
      public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
      {
         if (request.IsForMainFrame)
         {
            OnReceivedError(view, error.ErrorCode, error.Description, request.Url.ToString());
         }
      }

      public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
      {
      }

      public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
      {
         handler.Cancel();
      }
   }

   public class WebView : ViewGroup
   {
      static readonly HttpClient Http = new HttpClient();

      readonly Dictionary<string, Java.Lang.Object> _javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
      Engine _page;

      public WebView(Context context) : base(context)
      {
      }

      public WebSettings Settings { get; } = new WebSettings();

      public WebViewClient WebViewClient { get; private set; } = new WebViewClient();

      public string Url { get; private set; }

      public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

      /// <summary>
      /// Pages run no timers here, so there is nothing to pause or resume.
      /// </summary>
      public void OnPause()
      {
      }

      public void OnResume()
      {
      }

      /// <summary>
      /// Loads run to the end at once here, so there is nothing left to stop.
      /// </summary>
      public void StopLoading()
      {
      }

      public void Reload() => LoadUrl(Url);

      /// <summary>
      /// Empties the cache folder set in the settings when includeDiskFiles is true.
      /// </summary>
      public void ClearCache(bool includeDiskFiles)
      {
         if (includeDiskFiles && Settings.AppCachePath != null && System.IO.Directory.Exists(Settings.AppCachePath))
         {
            foreach (var entry in new System.IO.DirectoryInfo(Settings.AppCachePath).EnumerateFileSystemInfos())
            {
               if (entry is System.IO.DirectoryInfo dir) dir.Delete(true); else entry.Delete();
            }
         }
      }

      /// <summary>
      /// The object's methods marked [JavascriptInterface] become callable by the pages loaded after
      /// this, under window.&lt;name&gt;, each by its [Export] name.
      /// </summary>
      public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => _javascriptInterfaces[interfaceName] = obj;

      public void RemoveJavascriptInterface(string name) => _javascriptInterfaces.Remove(name);

      public void LoadUrl(string url)
      {
         Url = url;
         _page = null;
         WebViewClient.OnPageStarted(this, url, null);
         string content = Load(url, true);
         // the page's images load with it; before API 23 only the page's own errors are told
         foreach (Match image in Regex.Matches(content ?? "", @"<img[^>]*\ssrc=""([^""]*)""", RegexOptions.IgnoreCase))
         {
            Load(new System.Uri(new System.Uri(url), image.Groups[1].Value).AbsoluteUri, false);
         }
         _page = new Engine();
         foreach (var item in _javascriptInterfaces)
         {
            _page.SetValue(item.Key, ToJavascript(_page, item.Value));
         }
         if (content != null && Settings.JavaScriptEnabled)
         {
            foreach (Match script in Regex.Matches(content, @"<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
               Run(script.Groups[1].Value);
            }
         }
         WebViewClient.OnPageFinished(this, url);
      }

      string Load(string url, bool isForMainFrame)
      {
         var request = new WebResourceRequest { Url = Android.Net.Uri.Parse(url), IsForMainFrame = isForMainFrame };
         var (content, status, error) = Fetch(url);
         if (error != null)
         {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
               WebViewClient.OnReceivedError(this, request, error);
            }
            else if (isForMainFrame)
            {
               WebViewClient.OnReceivedError(this, error.ErrorCode, error.Description, url);
            }
         }
         else if (status >= 400)
         {
            WebViewClient.OnReceivedHttpError(this, request, new WebResourceResponse(status));
         }
         return content;
      }

      /// <summary>
      /// Runs the script in the page shown; its result goes to the callback as JSON text.
      /// </summary>
      public void EvaluateJavascript(string script, IValueCallback resultCallback)
      {
         string result = Settings.JavaScriptEnabled && _page != null ? Run(script) : "null";
         resultCallback?.OnReceiveValue(new Java.Lang.String(result));
      }

      string Run(string script)
      {
         try
         {
            var value = _page.Evaluate(script);
            return value.IsUndefined() ? "null" : _page.Evaluate("JSON.stringify").AsFunctionInstance().Call(value).ToString();
         }
         catch (Exception ex)
         {
            // A page's script error goes to the console, as in a browser.
            Console.WriteLine($"[webview] {Url}: {ex.Message}");
            return "null";
         }
      }

      (string content, int status, WebResourceError error) Fetch(string url)
      {
         try
         {
            var uri = new System.Uri(url);
            if (uri.IsFile)
            {
               if (!Settings.AllowFileAccess)
               {
                  return (null, 0, new WebResourceError(ClientError.File, "net::ERR_ACCESS_DENIED"));
               }
               if (!System.IO.File.Exists(uri.LocalPath))
               {
                  return (null, 0, new WebResourceError(ClientError.FileNotFound, "net::ERR_FILE_NOT_FOUND"));
               }
               return (System.IO.File.ReadAllText(uri.LocalPath), 200, null);
            }
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            string cookie = CookieManager.Instance.GetCookie(url);
            if (cookie != null)
            {
               request.Headers.Add("Cookie", cookie);
            }
            using var response = Http.Send(request);
            return (new System.IO.StreamReader(response.Content.ReadAsStream()).ReadToEnd(), (int)response.StatusCode, null);
         }
         catch (UriFormatException)
         {
            return (null, 0, new WebResourceError(ClientError.BadUrl, "net::ERR_INVALID_URL"));
         }
         catch (HttpRequestException ex)
         {
            return (null, 0, new WebResourceError(ClientError.HostLookup, ex.Message));
         }
      }

      static JsValue ToJavascript(Engine engine, Java.Lang.Object obj)
      {
         var jsObject = engine.Evaluate("({})").AsObject();
         foreach (var method in obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
         {
            if (method.GetCustomAttribute<JavascriptInterfaceAttribute>() == null)
            {
               continue;
            }
            string name = method.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? method.Name;
            var types = method.GetParameters().Select(p => p.ParameterType).Append(method.ReturnType).ToArray();
            jsObject.Set(name, JsValue.FromObject(engine, method.CreateDelegate(Expression.GetDelegateType(types), obj)));
         }
         return jsObject;
      }
   }

   /// <summary>
   /// The app's cookies, per host, kept in memory.
   /// </summary>
   public class CookieManager : Java.Lang.Object
   {
      readonly Dictionary<string, Dictionary<string, string>> _cookies = new Dictionary<string, Dictionary<string, string>>();

      public static CookieManager Instance { get; } = new CookieManager();

      static string Host(string url) => new System.Uri(url.Contains("://") ? url : "http://" + url).Host;

      public void SetCookie(string url, string value)
      {
         string pair = value.Split(';')[0];
         int idx = pair.IndexOf('=');
         string host = Host(url);
         if (!_cookies.TryGetValue(host, out var cookies))
         {
            _cookies[host] = cookies = new Dictionary<string, string>();
         }
         cookies[pair.Substring(0, idx).Trim()] = pair.Substring(idx + 1).Trim();
      }

      /// <summary>
      /// "name=value; name2=value2" for the address, null when it has none.
      /// </summary>
      public string GetCookie(string url) =>
         _cookies.TryGetValue(Host(url), out var cookies) && cookies.Count > 0 ? string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value)) : null;

      public void RemoveAllCookies(IValueCallback callback)
      {
         _cookies.Clear();
         callback?.OnReceiveValue(new Java.Lang.String("true"));
      }

      public void RemoveAllCookie() => _cookies.Clear();

      /// <summary>
      /// No cookie here has an expiry date, so every cookie is a session cookie.
      /// </summary>
      public void RemoveSessionCookie() => _cookies.Clear();

      /// <summary>
      /// Cookies live in memory only, so there is nothing to write out.
      /// </summary>
      public void Flush()
      {
      }
   }

   /// <summary>
   /// Before API 22 cookies were synced through this; here they live in memory, so syncing does nothing.
   /// </summary>
   public class CookieSyncManager : Java.Lang.Object
   {
      public static CookieSyncManager CreateInstance(Context context) => new CookieSyncManager();

      public void StartSync()
      {
      }

      public void StopSync()
      {
      }

      public void Sync()
      {
      }
   }
}
