// Stand-in for Android's main (UI) thread and its looper, which Xamarin.Forms.Platform.Android posts onto
// (Android can't run here): one dedicated thread that runs posted work in order, with a SynchronizationContext
// of its own so that awaits started on it come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Platform.Forms
{
   public static class UiThread
   {
      static readonly BlockingCollection<(SendOrPostCallback callback, object state)> _queue =
         new BlockingCollection<(SendOrPostCallback, object)>();
      static readonly Thread _thread;

      /// <summary>The context of the UI thread; Send runs the work there and waits for it.</summary>
      public static SynchronizationContext Context { get; } = new UiSynchronizationContext();

      public static bool IsCurrent => Thread.CurrentThread == _thread;

      static UiThread()
      {
         _thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
         _thread.Start();
      }

      public static void Post(Action action) => Context.Post(_ => action(), null);

      static void Loop()
      {
         SynchronizationContext.SetSynchronizationContext(Context);
         foreach (var (callback, state) in _queue.GetConsumingEnumerable())
         {
            try
            {
               callback(state);
            }
            catch (Exception ex)
            {
               // On a device this would end the app; here it is reported and the loop goes on.
               Console.Error.WriteLine("Unhandled exception on the UI thread: " + ex);
            }
         }
      }

      sealed class UiSynchronizationContext : SynchronizationContext
      {
         public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

         public override void Send(SendOrPostCallback d, object state)
         {
            if (IsCurrent)
            {
               d(state);
               return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
               _queue.Add((s =>
               {
                  try { d(s); }
                  catch (Exception ex) { error = ex; }
                  finally { done.Set(); }
               }, state));
               done.Wait();
            }
            if (error != null)
               System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
         }

         public override SynchronizationContext CreateCopy() => this;
      }
   }
}
