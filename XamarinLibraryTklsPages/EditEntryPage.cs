using System;
using Xamarin.Forms;
using XamarinLibraryTkls;

namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// Edits one text value. Save (or the keyboard's done key) hands the text to changeEntryItem;
    /// the page closes when it returns true and stays open, the text marked red, when it returns
    /// false.
    /// </summary>
    public class EditEntryPage : BaseEditPage
    {
        public Func<string, bool> changeEntryItem;

        readonly Label _labelHeader = new Label { TextColor = Color.White, IsVisible = false };
        readonly Entry _entry = new Entry { TextColor = Color.White };
        readonly Label _labelCurrentValue = new Label { TextColor = Color.White, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
        readonly StackLayout _layoutCurrentValue = new StackLayout { Orientation = StackOrientation.Horizontal, IsVisible = false };
        readonly Label _labelDescription = new Label { TextColor = Color.White, IsVisible = false };
        readonly StackLayout _layout = new StackLayout { Padding = new Thickness(10) };
        bool _focusEntry = true;

        public EditEntryPage()
        {
            _entry.SetDynamicResource(Entry.FontSizeProperty, "LabelMediumFontSize");
            _entry.Completed += (s, e) => Save();
            _entry.TextChanged += (s, e) => _entry.TextColor = Color.White;

            // The live reading can be taken over into the entry with one tap.
            var buttonUseCurrent = new Button { Text = "Use" };
            buttonUseCurrent.Clicked += (s, e) => _entry.Text = _labelCurrentValue.Text;
            _layoutCurrentValue.Children.Add(_labelCurrentValue);
            _layoutCurrentValue.Children.Add(buttonUseCurrent);

            _layout.Children.Add(_labelHeader);
            _layout.Children.Add(_entry);
            _layout.Children.Add(_layoutCurrentValue);
            _layout.Children.Add(_labelDescription);
            Content = new ScrollView { Content = _layout };
            AddSaveItem();
        }

        /// <param name="value">the text the entry starts with</param>
        /// <param name="header">a line above the entry, none when empty</param>
        /// <param name="currentValue">the live reading shown under the entry when showCurrentValue</param>
        /// <param name="description">a hint under the entry, none when empty</param>
        /// <param name="maxLength">most characters the entry takes; 0 for no limit</param>
        /// <param name="extraView">a view shown under the rest, e.g. a stability gauge</param>
        /// <param name="focusEntry">opens the keyboard when the page appears; pages with a live
        /// reading pass false so the keyboard doesn't cover it</param>
        public void Init(string value, Keyboard keyboard, Color placeholderColor, string placeholder, string title,
            string header = "", string currentValue = "", string description = "", bool showCurrentValue = false,
            int maxLength = 0, View extraView = null, bool focusEntry = true)
        {
            Title = title;
            _entry.Text = value;
            _entry.Keyboard = keyboard;
            _entry.Placeholder = placeholder;
            _entry.PlaceholderColor = placeholderColor;
            if (maxLength > 0)
            {
                _entry.MaxLength = maxLength;
            }
            _labelHeader.Text = header;
            _labelHeader.IsVisible = !string.IsNullOrEmpty(header);
            _labelDescription.Text = description;
            _labelDescription.IsVisible = !string.IsNullOrEmpty(description);
            _layoutCurrentValue.IsVisible = showCurrentValue;
            UpdateValue(currentValue);
            if (extraView != null)
            {
                _layout.Children.Add(extraView);
            }
            _focusEntry = focusEntry;
        }

        /// <summary>
        /// Shows a new live reading.
        /// </summary>
        public void UpdateValue(string currentValue)
        {
            _labelCurrentValue.Text = currentValue;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_focusEntry)
            {
                _entry.Focus();
            }
        }

        protected override bool Apply()
        {
            if (changeEntryItem == null || changeEntryItem(_entry.Text ?? string.Empty))
            {
                return true;
            }
            _entry.TextColor = Color.Red;
            return false;
        }
    }
}
