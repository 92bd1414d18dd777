using Xamarin.Forms;

namespace XamarinCustomRenderers
{
    /// <summary>
    /// A date or time picker drawn with a round border whose width follows its text.
    /// </summary>
    public interface IDateTimePickerValidated
    {
        double BorderWidth { get; }

        double BorderRadius { get; }

        Color BorderColor { get; }

        /// <summary>
        /// Width of the shown text with its padding, in device-independent units.
        /// </summary>
        void SetAutoWidth(float widthDp);
    }
}
