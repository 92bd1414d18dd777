// Stand-in for the platform services that Xamarin.Forms.Platform.Android's Forms.Init installs into
// Device.PlatformServices (Android can't run here): main-thread dispatch onto UiThread, timers, named sizes,
// hashes, streams, the application's file store and rough native sizes, without any screen.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Platform.Forms
{
   internal class HeadlessPlatformServices : IPlatformServices
   {
      static readonly HttpClient _http = new HttpClient();

      public bool IsInvokeRequired => !UiThread.IsCurrent;

      public string RuntimePlatform => Device.Android;

      /// <summary>
      /// Always Light in this stub, whereas on Android Xamarin.Forms follows the night mode in the
      /// system's configuration.
      /// </summary>
      public OSAppTheme RequestedTheme => OSAppTheme.Light;

      public void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);

      public Ticker CreateTicker() => new HeadlessTicker();

      public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

      public string GetHash(string input) => GetMD5Hash(input);

      public string GetMD5Hash(string input)
      {
         var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
         return Convert.ToHexString(bytes).ToLowerInvariant();
      }

      public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
      {
         switch (size)
         {
            case NamedSize.Default:
               return typeof(Label).IsAssignableFrom(targetElementType)
                  || typeof(Button).IsAssignableFrom(targetElementType) ? 14 : 18;
            case NamedSize.Micro: return 10;
            case NamedSize.Small: return 14;
            case NamedSize.Medium: return 17;
            case NamedSize.Large: return 22;
            case NamedSize.Body: return 16;
            case NamedSize.Caption: return 12;
            case NamedSize.Header: return 96;
            case NamedSize.Title: return 24;
            case NamedSize.Subtitle: return 16;
            default: throw new ArgumentOutOfRangeException(nameof(size));
         }
      }

      public Color GetNamedColor(string name) => Color.Default;

      public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
      {
         var response = await _http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
         response.EnsureSuccessStatusCode();
         return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
      }

      public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorageFile();

      /// <summary>
      /// This stub only writes the address to the console; on Android the address is handed to an
      /// activity through a view intent.
      /// </summary>
      public void OpenUriAction(Uri uri) => Console.WriteLine("[open uri] " + uri);

      public void StartTimer(TimeSpan interval, Func<bool> callback)
      {
         Timer timer = null;
         timer = new Timer(_ => UiThread.Post(() =>
         {
            if (callback())
               timer.Change(interval, Timeout.InfiniteTimeSpan);
            else
               timer.Dispose();
         }), null, interval, Timeout.InfiniteTimeSpan);
      }

      public void QuitApplication() => Console.WriteLine("[quit application]");

      public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
      {
         // No native control measures here: text is taken as about half its font size wide per character.
         string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
         double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? (view as Entry)?.FontSize ?? 14;
         double width = Math.Max(1, text?.Length ?? 0) * fontSize * 0.55;
         double height = fontSize * 1.4;
         if (!double.IsInfinity(widthConstraint))
            width = Math.Min(width, widthConstraint);
         return new SizeRequest(new Size(width, height));
      }
   }
}
