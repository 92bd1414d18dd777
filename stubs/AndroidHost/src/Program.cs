// Stand-in for Android starting the app and for the phone's screen (Android can't run here): the host's part
// only. As Android does, it creates the app's launcher activity and runs its lifecycle on the UI thread; then it
// writes what the screen shows as text (Screen) whenever that changes, until stopped: Ctrl+C, the end of standard
// input, or after the number of seconds given as the first argument (for scripted runs; standard input is then
// not read).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Platform.Forms;

namespace AndroidHost
{
   static class Program
   {
      const string APP_ASSEMBLY = "DrameTo.Droid";

      static int Main(string[] args)
      {
         double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 0;

         // The activity the app's manifest starts: [Activity(MainLauncher = true)].
         Type launcher = Assembly.Load(APP_ASSEMBLY).GetTypes()
            .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
         var activity = (Activity)Activator.CreateInstance(launcher);
         OnUi(() =>
         {
            activity.PerformCreate(null);
            activity.PerformResume();
         });

         var stop = new ManualResetEventSlim();
         Console.CancelKeyPress += (s, e) =>
         {
            e.Cancel = true;
            stop.Set();
         };
         DateTime end = seconds > 0 ? DateTime.Now.AddSeconds(seconds) : DateTime.MaxValue;
         if (seconds <= 0)
         {
            new Thread(() =>
            {
               while (Console.In.ReadLine() != null)
               {
               }
               stop.Set();
            }) { IsBackground = true }.Start();
         }

         string shown = null;
         do
         {
            string screen = OnUi(() => Screen.Text(Xamarin.Forms.Application.Current?.MainPage));
            if (screen != shown)
            {
               Console.WriteLine($"---- {DateTime.Now:HH:mm:ss}");
               Console.Write(screen);
               shown = screen;
            }
         }
         while (!stop.Wait(1000) && DateTime.Now < end);

         OnUi(() =>
         {
            activity.PerformPause();
            activity.PerformDestroy();
         });
         Console.WriteLine("---- stopped");
         return 0;
      }

      static void OnUi(Action action) => UiThread.Context.Send(_ => action(), null);

      static T OnUi<T>(Func<T> func)
      {
         T result = default;
         UiThread.Context.Send(_ => result = func(), null);
         return result;
      }
   }
}
