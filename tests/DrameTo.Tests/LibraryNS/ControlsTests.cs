/*
 * Checks two XamarinLibrary controls in isolation: AnimatedButton loaded from XAML and tapped
 * through its gesture recognizer, and AgActivityIndicator switching between its spinner and
 * progress modes. The static constructor initialises Xamarin.Forms once, before any test builds a
 * view.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibrary;
using Xunit;

namespace DrameTo.Tests.LibraryNS
{
   public class ControlsTests
   {
      static ControlsTests() => Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);

      [Fact]
      public async Task AnimatedButtonFromXamlTapRunsCallbackAfterPressUnlessDisabled()
      {
         // LoadFromXaml applies the attributes to this instance; FontSize comes from a dynamic
         // resource that only resolves once the button has a parent.
         var button = new AnimatedButton().LoadFromXaml(
            "<l:AnimatedButton xmlns='http://xamarin.com/schemas/2014/forms' xmlns:l='clr-namespace:XamarinLibrary;assembly=XamarinLibraryNS'"
            + " TextButton='Write settings'"
            + " ImageButton='bPlay.png' ImageButtonHeight='48' FontSize='{DynamicResource ButtonFontSize}' />");
         // The page exists only to give the button a resource dictionary, so that ButtonFontSize
         // resolves to 20.
         new ContentPage { Resources = { ["ButtonFontSize"] = 20d }, Content = button };
         Assert.Equal(20d, button.FontSize);
         Assert.Equal("bPlay.png", ((FileImageSource)button.ImageButton).File);
         var tapped = new TaskCompletionSource<bool>();
         int taps = 0;
         // TrySetResult keeps a second call from throwing, so the count below can catch an extra
         // run.
         button.callback = () => { taps++; tapped.TrySetResult(true); };
         var tap = (TapGestureRecognizer)button.GestureRecognizers.Single();

         // A tap while disabled must not reach the callback; the enabled tap after it must.
         button.IsEnabled = false;
         tap.SendTapped(button);
         button.IsEnabled = true;
         tap.SendTapped(button);

         // The callback runs after the press, not inside SendTapped, so the test waits up to 5 s;
         // if the delay wins, Same fails.
         Assert.Same(tapped.Task, await Task.WhenAny(tapped.Task, Task.Delay(5000)));
         // Exactly one run means the disabled tap was ignored.
         Assert.Equal(1, taps);
      }

      [Fact]
      public void ActivityIndicatorSwitchesBetweenSpinnerAndProgress()
      {
         var overlay = new AgActivityIndicator();
         var children = ((StackLayout)overlay.Content).Children;
         var spinner = children.OfType<ActivityIndicator>().Single();
         var progress = children.OfType<ProgressBar>().Single();
         var labels = children.OfType<Label>().ToArray();

         overlay.SetProgressBar("Download firmware");
         // A value of 25 is shown as a progress of 0.25 and as a label starting with "25".
         overlay.SetProgressBar(25d);
         Assert.False(spinner.IsVisible);
         Assert.True(progress.IsVisible);
         Assert.Equal(0.25, progress.Progress, 3);
         Assert.Contains(labels, l => l.IsVisible && l.Text == "Download firmware");
         Assert.Contains(labels, l => l.IsVisible && l.Text.StartsWith("25"));

         overlay.SetActivityIndicator("Connecting");
         Assert.True(spinner.IsVisible && spinner.IsRunning);
         Assert.False(progress.IsVisible);
         // After switching back, only the caption label is visible; the percentage label is
         // hidden.
         Assert.Equal(new[] { "Connecting" }, labels.Where(l => l.IsVisible).Select(l => l.Text));
      }
   }
}
