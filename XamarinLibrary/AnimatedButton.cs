/*
 * A ContentView holding a Frame whose Grid lays an Image and a Label over each other, both hidden
 * at the start. Each bindable property pushes its value to those children through a change
 * callback. The text and image callbacks also switch the children's visibility and the frame's
 * border. A tap anywhere on the view runs OnTapped, which shrinks the view to 0.9, restores it and
 * then invokes callback. callback is a plain public field, not a bindable property, so it has to
 * be set from code.
 */
using System;
using Xamarin.Forms;

namespace XamarinLibrary
{
    /// <summary>
    /// Button drawn as a caption, an image or both. A tap plays a short press animation and then runs
    /// callback; a disabled button ignores taps.
    /// </summary>
    public class AnimatedButton : ContentView
    {
        /// <summary>
        /// Change callbacks run only when the value actually changes. With the null default, the
        /// label stays hidden until some text is set.
        /// </summary>
        public static readonly BindableProperty TextButtonProperty =
            BindableProperty.Create(nameof(TextButton), typeof(string), typeof(AnimatedButton), null,
                propertyChanged: (b, o, n) => ((AnimatedButton)b).UpdateText());

        /// <summary>
        /// The -1 default never reaches the label, because the callback runs only on a change; the
        /// label keeps its own font size until FontSize is set.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(AnimatedButton), -1d,
                propertyChanged: (b, o, n) => ((AnimatedButton)b)._label.FontSize = (double)n);

        public static readonly BindableProperty ImageButtonProperty =
            BindableProperty.Create(nameof(ImageButton), typeof(ImageSource), typeof(AnimatedButton), null,
                propertyChanged: (b, o, n) => ((AnimatedButton)b).UpdateImage());

        /// <summary>
        /// -1 is the Forms value for "no size requested", so the image keeps its natural height
        /// until a value is set.
        /// </summary>
        public static readonly BindableProperty ImageButtonHeightProperty =
            BindableProperty.Create(nameof(ImageButtonHeight), typeof(double), typeof(AnimatedButton), -1d,
                propertyChanged: (b, o, n) => ((AnimatedButton)b)._image.HeightRequest = (double)n);

        /// <summary>
        /// Likewise, -1 leaves the image's width unrequested until a value is set.
        /// </summary>
        public static readonly BindableProperty ImageButtonWidthProperty =
            BindableProperty.Create(nameof(ImageButtonWidth), typeof(double), typeof(AnimatedButton), -1d,
                propertyChanged: (b, o, n) => ((AnimatedButton)b)._image.WidthRequest = (double)n);

        /// <summary>Runs after the press animation of each tap.</summary>
        public Action callback;

        readonly Label _label;
        readonly Image _image;
        readonly Frame _frame;

        public AnimatedButton()
        {
            _image = new Image
            {
                IsVisible = false,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            _label = new Label
            {
                IsVisible = false,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            // With no padding, the frame hugs its content. The border stays transparent until a
            // caption appears (see UpdateText), and the background stays transparent throughout.
            _frame = new Frame
            {
                Padding = 0,
                HasShadow = false,
                CornerRadius = 4,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                Content = new Grid { Children = { _image, _label } },
            };
            Content = _frame;

            // The recognizer sits on the whole view, so a tap on the image, the label or an empty
            // part of the frame counts the same.
            var tap = new TapGestureRecognizer();
            tap.Tapped += OnTapped;
            GestureRecognizers.Add(tap);
        }

        public string TextButton
        {
            get => (string)GetValue(TextButtonProperty);
            set => SetValue(TextButtonProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public ImageSource ImageButton
        {
            get => (ImageSource)GetValue(ImageButtonProperty);
            set => SetValue(ImageButtonProperty, value);
        }

        public double ImageButtonHeight
        {
            get => (double)GetValue(ImageButtonHeightProperty);
            set => SetValue(ImageButtonHeightProperty, value);
        }

        public double ImageButtonWidth
        {
            get => (double)GetValue(ImageButtonWidthProperty);
            set => SetValue(ImageButtonWidthProperty, value);
        }

        void UpdateText()
        {
            _label.Text = TextButton;
            // An empty string hides the label just as null does.
            _label.IsVisible = !string.IsNullOrEmpty(TextButton);
            // A caption button gets a border; an image alone is its own button.
            _frame.BorderColor = _label.IsVisible ? Color.White : Color.Transparent;
        }

        void UpdateImage()
        {
            _image.Source = ImageButton;
            // Any non-null source makes the image visible, even a source that later fails to load.
            _image.IsVisible = ImageButton != null;
        }

        async void OnTapped(object sender, EventArgs e)
        {
            // A disabled button plays no animation and runs no callback.
            if (!IsEnabled)
            {
                return;
            }
            // Two 60 ms steps: shrink with CubicOut, then grow back with CubicIn. callback runs
            // only after both finish, about 120 ms after the tap. Each tap starts its own
            // OnTapped, so rapid taps can run callback once per tap.
            await this.ScaleTo(0.9, 60, Easing.CubicOut);
            await this.ScaleTo(1, 60, Easing.CubicIn);
            // As this is an async void handler, an exception thrown by callback is not caught
            // here.
            callback?.Invoke();
        }
    }
}
