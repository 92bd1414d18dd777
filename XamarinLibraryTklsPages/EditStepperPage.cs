using System;
using Xamarin.Forms;
using XamarinLibraryTkls;

namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// Edits a whole number within a range with a stepper (step 1) or by typing it. The value
    /// never leaves the range: a typed number outside it is brought to the nearest end. Save hands
    /// it to changeStepperItem and closes the page; text that is no number is refused.
    /// </summary>
    public class EditStepperPage : BaseEditPage
    {
        public Action<int> changeStepperItem;

        readonly Stepper _stepper = new Stepper { Increment = 1, HorizontalOptions = LayoutOptions.Center };
        readonly Entry _entry = new Entry { Keyboard = Keyboard.Numeric, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
        readonly Label _labelRange = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
        readonly Label _labelDescription = new Label { TextColor = Color.White, IsVisible = false };

        public EditStepperPage()
        {
            _entry.SetDynamicResource(Entry.FontSizeProperty, "LabelLargeFontSize");
            _stepper.ValueChanged += (s, e) => _entry.Text = ((int)e.NewValue).ToString();
            _entry.Completed += (s, e) => Save();
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children = { _entry, _stepper, _labelRange, _labelDescription }
                }
            };
            AddSaveItem();
        }

        /// <param name="isEntry">false shows the number without letting it be typed</param>
        public void Init(int value, string title, int min, int max, string description = "", bool isEntry = true)
        {
            Title = title;
            // Maximum first: the stepper refuses a minimum above its current maximum.
            _stepper.Maximum = max;
            _stepper.Minimum = min;
            // The stepper brings a value outside the range to its nearest end.
            _stepper.Value = value;
            _entry.Text = ((int)_stepper.Value).ToString();
            _entry.IsReadOnly = !isEntry;
            _labelRange.Text = $"{min} - {max}";
            _labelDescription.Text = description;
            _labelDescription.IsVisible = !string.IsNullOrEmpty(description);
        }

        protected override bool Apply()
        {
            if (!int.TryParse(_entry.Text, out int value))
            {
                return false;
            }
            _stepper.Value = value;
            _entry.Text = ((int)_stepper.Value).ToString();
            changeStepperItem?.Invoke((int)_stepper.Value);
            return true;
        }
    }
}
