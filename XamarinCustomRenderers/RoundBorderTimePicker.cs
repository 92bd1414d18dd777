/*
 * A Xamarin.Forms time picker that keeps its border width, corner radius and border colour as
 * bindable properties, so bindings, styles and XAML can set them. It exposes them, together with
 * SetAutoWidth, through IDateTimePickerValidated. Whatever draws the picker can then read the
 * border values and hand back the width of the shown text.
 */
using Xamarin.Forms;

namespace XamarinCustomRenderers
{
    /// <summary>
    /// Time picker with a round border; its width follows the shown text.
    /// </summary>
    public class RoundBorderTimePicker : TimePicker, IDateTimePickerValidated
    {
        /// <summary>
        /// The defaults are a border 1.0 wide, a radius of 0.0 (square corners) and Color.Default,
        /// meaning no colour has been chosen.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(RoundBorderTimePicker), 1.0);

        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(RoundBorderTimePicker), 0.0);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RoundBorderTimePicker), Color.Default);

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public double BorderRadius
        {
            get => (double)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>
        /// The width is written straight into WidthRequest. It replaces any width set earlier, and
        /// a later WidthRequest replaces it in turn.
        /// </summary>
        public void SetAutoWidth(float widthDp)
        {
            WidthRequest = widthDp;
        }
    }
}
