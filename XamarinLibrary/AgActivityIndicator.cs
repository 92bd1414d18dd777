using Xamarin.Forms;

namespace XamarinLibrary
{
    /// <summary>
    /// Busy overlay placed over a page: either a spinner with a caption, or a progress bar with a caption and
    /// the percent done. While visible it takes the taps meant for the page underneath.
    /// </summary>
    public class AgActivityIndicator : ContentView
    {
        readonly ActivityIndicator _activityIndicator;
        readonly ProgressBar _progressBar;
        readonly Label _percent;
        readonly Label _caption;

        public AgActivityIndicator()
        {
            BackgroundColor = new Color(0, 0, 0, 0.6);
            _activityIndicator = new ActivityIndicator { Color = Color.White, IsRunning = true };
            _progressBar = new ProgressBar { ProgressColor = Color.White, IsVisible = false };
            _percent = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            _caption = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            Content = new StackLayout
            {
                Margin = new Thickness(20, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { _activityIndicator, _progressBar, _percent, _caption },
            };
            // A recognizer with no handler: the tap stops here instead of reaching the page below.
            GestureRecognizers.Add(new TapGestureRecognizer());
        }

        /// <summary>Spinner mode with the given caption.</summary>
        public void SetActivityIndicator(string text)
        {
            _caption.Text = text;
            _activityIndicator.IsRunning = true;
            _activityIndicator.IsVisible = true;
            _progressBar.IsVisible = false;
            _percent.IsVisible = false;
        }

        /// <summary>Progress mode with the given caption, starting at 0 %.</summary>
        public void SetProgressBar(string caption)
        {
            _caption.Text = caption;
            SetProgressBar(0d);
        }

        /// <summary>Progress mode at the given percent (0..100); the caption stays.</summary>
        public void SetProgressBar(double percent)
        {
            _activityIndicator.IsRunning = false;
            _activityIndicator.IsVisible = false;
            _progressBar.Progress = percent / 100;
            _progressBar.IsVisible = true;
            _percent.Text = $"{percent:f0} %";
            _percent.IsVisible = true;
        }
    }
}
