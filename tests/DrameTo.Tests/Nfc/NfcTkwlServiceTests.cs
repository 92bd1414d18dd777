/*
 * Runs NfcTkwlService on the Android reader from XamarinLibraryNfc.Droid against a simulated NFC
 * field. The constructor initialises Forms and the NFC dependency, then sends six service events,
 * plus the listening callback, into one blocking queue as name and args. Next takes the next entry
 * and fails if it does not come within 10 seconds or has another name, so each test asserts the
 * exact order of events. OnUi runs work on the UI thread and waits for it. Dispose removes the tag
 * and destroys the NFC registration so the next test starts afresh.
 */
using System;
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using Android.App;
using Android.Content;
using Android.Nfc.Simulation;
using Platform.Forms;
using Xamarin.Forms;
using Xunit;
using XamarinLibraryNfc.CoreSt.Reader;
using XamarinLibraryNfc.CoreTkwl;
using XamarinLibraryNfc.Droid;
using XamarinLibraryNfc.Droid.Dependency;

namespace DrameTo.Tests.Nfc
{
   /// <summary>
   /// NfcTkwlService on XamarinLibraryNfc.Droid's reader (registered by DroidTklsNfc) and the simulated tag of LSWL-300452 from the
   /// default sensors file. In the Ble collection, as the sensor is the one Bluetooth reaches.
   /// </summary>
   [Collection("Ble")]
   public class NfcTkwlServiceTests : IDisposable
   {
      const string LSWL = "LSWL-300452";
      static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(10);

      readonly Activity _activity = new Activity();
      /// <summary>
      /// A BlockingCollection lets the test thread wait for events raised on other threads.
      /// </summary>
      readonly BlockingCollection<(string name, object args)> _raised = new BlockingCollection<(string, object)>();

      public NfcTkwlServiceTests()
      {
         Forms.Init(_activity, null);
         DroidTklsNfc.InitDependency(_activity, null);
         // Init takes the listening callback and returns the event manager the handlers below
         // attach to.
         var events = OnUi(() => NfcTkwlService.Init(isListening => _raised.Add(("Listening", isListening))));
         events.UpdateNfcTkwlEeprom += (s, e) => _raised.Add((nameof(events.UpdateNfcTkwlEeprom), e));
         events.ErrorPasswordConfig += (s, e) => _raised.Add((nameof(events.ErrorPasswordConfig), e));
         events.ResultWriteConfig += (s, e) => _raised.Add((nameof(events.ResultWriteConfig), e));
         events.TagOperationError += (s, e) => _raised.Add((nameof(events.TagOperationError), e));
         events.UpdateGetHash += (s, e) => _raised.Add((nameof(events.UpdateGetHash), e));
         events.ResultResetPassword += (s, e) => _raised.Add((nameof(events.ResultResetPassword), e));
         Assert.True(events.IsSupported);
      }

      public void Dispose()
      {
         NfcField.Remove();
         OnUi(() => DroidTklsNfc.Destroy());
      }

      static T OnUi<T>(Func<T> func)
      {
         T result = default;
         // Send blocks until func has run on the UI thread, so result is set before it is
         // returned.
         UiThread.Context.Send(_ => result = func(), null);
         return result;
      }

      static void OnUi(Action action) => UiThread.Context.Send(_ => action(), null);

      /// <summary>The next event raised, which must be this one.</summary>
      T Next<T>(string name)
      {
         Assert.True(_raised.TryTake(out var raised, TIMEOUT), "no " + name);
         Assert.Equal(name, raised.name);
         return (T)raised.args;
      }

      /// <summary>Listens and presents the tag; returns what was read from it.</summary>
      NfcTkwlEeprom PresentTag()
      {
         // Start reports whether listening began; the Listening callback must then report true.
         Assert.True(OnUi(() => NfcTkwlService.Start()));
         Assert.True(Next<bool>("Listening"));
         Assert.True(NfcField.Present(LSWL));
         // Presenting the tag triggers a read whose contents arrive as the next event.
         return Next<NfcTkwlEeprom>("UpdateNfcTkwlEeprom");
      }

      [Fact]
      public void ListeningShowsTheDialogUntilCancelOrTheEndOfItsWindow()
      {
         Assert.True(OnUi(() => NfcTkwlService.Start()));
         Assert.True(Next<bool>("Listening"));
         var dialog = Assert.IsType<AlertDialog>(Assert.Single(OnUi(() => Dialog.Showing)));
         Assert.Equal("Hold the phone to the sensor [Cancel]", dialog.Text);
         OnUi(() => dialog.PerformClick(DialogButtonType.Negative));
         // Cancelling reports false to the listening callback and closes the dialog.
         Assert.False(Next<bool>("Listening"));
         Assert.Empty(OnUi(() => Dialog.Showing));

         // XamarinLibraryNfc.Droid's reader with a window of 0.3 s instead of the handler's 60 s.
         var reader = new ReaderNfcDevice(_activity, (NfcHandlerDroid)DependencyService.Get<INfcHandler>(), null);
         OnUi(() => reader.StartListening(TimeSpan.FromMilliseconds(300), false));
         var watch = Stopwatch.StartNew();
         // The 300 ms window opens and then closes by itself.
         Assert.True(Next<bool>("Listening"));
         Assert.False(Next<bool>("Listening"));
         // The 250 ms lower bound allows for timer slack under 300 ms; 5000 caps a window that
         // does not end.
         Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);
         Assert.Empty(OnUi(() => Dialog.Showing));
      }

      [Fact]
      public void OperationOnALostTagIsReportedAndRepeatedOnTheNextOne()
      {
         PresentTag();
         // The tag leaves the field before the operation, so GetHash fails.
         NfcField.Remove();
         NfcTkwlService.GetHash();
         Assert.False(string.IsNullOrEmpty(Next<NfcTkwlArgs>("TagOperationError").MessageError));

         // Repeat retries the failed operation once the tag is presented again.
         OnUi(() => NfcTkwlService.Repeat());
         Assert.True(NfcField.Present(LSWL));
         // The repeated GetHash returns a 16-byte hash.
         Assert.Equal(16, Next<byte[]>("UpdateGetHash").Length);
      }
   }
}
