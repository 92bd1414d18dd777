/*
 * Drives the HybridWebView renderer against a local HttpListener and records each element event as
 * a string in a blocking queue, so tests can assert the exact order of navigation, error and
 * page-callback events. xUnit creates a new instance for each test, so each test gets its own
 * server and its own Forms.Init. The server sends the same HTML page for every request, with
 * status 200 for /map and 404 for any other path, and records the last Cookie header it received.
 * Dispose closes the listener, which ends the serving thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using XamarinCustomRenderers;
using XamarinCustomRenderers.Droid;
using Xunit;
using FormsPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace DrameTo.Tests.Renderers
{
   public class HybridWebViewTests : IDisposable
   {
      /// <summary>
      /// focusCar calls invokeCarFocusChangeState(true), so a test can trigger the car-focus event
      /// from page script through Eval.
      /// </summary>
      const string MapPage = "<html><body><img src=\"/car.png\"><script>function focusCar(){ invokeCarFocusChangeState(true); }</script></body></html>";

      readonly HttpListener _server = new HttpListener();
      readonly string _site;
      readonly BlockingCollection<string> _events = new BlockingCollection<string>();
      /// <summary>
      /// Written by the serving thread and read by the test only after the navigated event has been
      /// taken from the queue.
      /// </summary>
      string _cookie;

      public HybridWebViewTests()
      {
         Forms.Init(new Context(), null);
         HybridWebViewRenderer.InitRenderer("hw42");
         // Binding to port 0 makes the OS pick a free loopback port; the probe is stopped at once
         // so HttpListener can take that port for its prefix.
         var probe = new TcpListener(IPAddress.Loopback, 0);
         probe.Start();
         _site = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
         probe.Stop();
         _server.Prefixes.Add(_site);
         _server.Start();
         new Thread(Serve) { IsBackground = true }.Start();
      }

      void Serve()
      {
         while (_server.IsListening)
         {
            HttpListenerContext context;
            // Closing the listener makes GetContext throw HttpListenerException, and that ends
            // this thread.
            try { context = _server.GetContext(); } catch (HttpListenerException) { return; }
            _cookie = context.Request.Headers["Cookie"];
            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/map" ? 200 : 404;
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(MapPage));
            context.Response.Close();
         }
      }

      public void Dispose() => _server.Close();

      /// <summary>
      /// Waits up to five seconds and returns "timeout" instead of throwing, so a missing event
      /// shows up as a failed comparison against the expected text.
      /// </summary>
      string Next() => _events.TryTake(out string e, TimeSpan.FromSeconds(5)) ? e : "timeout";

      HybridWebView Show(string uri)
      {
         var element = new HybridWebView { Uri = uri };
         element.Navigating += url => _events.Add("navigating " + url);
         element.Navigated += (url, result) => _events.Add($"navigated {url} {result}");
         element.ErrorNavigated += (type, text) => _events.Add($"error {type} {text}");
         element.AgMapLongTap += (lat, lng) => _events.Add($"long tap {lat} {lng}");
         element.CarFocusChangeState += state => _events.Add("car focus " + state);
         FormsPlatform.CreateRendererWithContext(element, new Context());
         return element;
      }

      [Fact]
      public void LoadsItsUrlWithTheDeviceCookieAndTalksToThePageBothWays()
      {
         var element = Show(_site + "map");
         Assert.Equal("navigating " + _site + "map", Next());
         Assert.Equal($"navigated {_site}map Success", Next());
         Assert.Equal("__UID=hw42", _cookie);

         // Eval runs script in the loaded page; the test expects invokeAgLongTap to raise
         // AgMapLongTap with the same coordinates.
         element.Renderer.Eval("invokeAgLongTap(55.75, 37.62)");
         Assert.Equal("long tap 55.75 37.62", Next());
         element.Renderer.Eval("focusCar()");
         Assert.Equal("car focus True", Next());
      }

      [Fact]
      public void ReportsAPageErrorAndAFailedNavigation()
      {
         var element = Show(_site + "gone");
         // Discards the navigating event; a 404 must report the HTTP error before the failed
         // navigated event.
         Next();
         Assert.Equal("error Http 404", Next());
         Assert.Equal($"navigated {_site}gone Failure", Next());

         string missing = new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html")).AbsoluteUri;
         var sdk = Build.VERSION.SdkInt;
         // SdkInt is a static shared by the whole run, so it is set to M only around the file load
         // and restored in finally, even when an assertion fails.
         Build.VERSION.SdkInt = BuildVersionCodes.M;
         try
         {
            element.Renderer.CustomLoad(missing);
            Next();
            Assert.Equal("error General FileNotFound net::ERR_FILE_NOT_FOUND", Next());
            Assert.Equal($"navigated {missing} Failure", Next());
         }
         finally { Build.VERSION.SdkInt = sdk; }
      }
   }
}
