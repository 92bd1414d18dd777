// Stand-in for the Android ticker of Xamarin.Forms.Platform.Android (the choreographer can't run here): sends
// the animation signals about 60 times a second on the UI thread while Forms has the timer enabled.
using System.Diagnostics;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Platform.Forms
{
   internal class HeadlessTicker : Ticker
   {
      readonly Stopwatch _clock = Stopwatch.StartNew();
      Timer _timer;

      protected override void EnableTimer()
      {
         _timer = new Timer(_ => UiThread.Post(() => SendSignals(_clock.ElapsedMilliseconds)), null, 0, 16);
      }

      protected override void DisableTimer()
      {
         _timer?.Dispose();
         _timer = null;
      }
   }
}
