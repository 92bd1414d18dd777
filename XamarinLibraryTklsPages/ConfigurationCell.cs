/*
 * Builds a list cell in one of two layouts: a bold header showing only the bound name, or a
 * two-column grid where the name takes its own width and the value fills the rest, aligned right.
 * Both labels take their text from bindings, and only the value label's colour is set by code,
 * each time the cell gets a new item.
 */
using Xamarin.Forms;

namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// Draws a ConfigurationCellItem: its name on the left and its value on the right (red while
    /// the value is invalid), or, as a header, the section title alone.
    /// </summary>
    public class ConfigurationCell : ViewCell
    {
        readonly Label _labelValue;

        public ConfigurationCell() : this(false)
        {
        }

        internal ConfigurationCell(bool isHeader)
        {
            var labelName = new Label { LineBreakMode = LineBreakMode.TailTruncation, VerticalOptions = LayoutOptions.Center, TextColor = Color.White };
            labelName.SetBinding(Label.TextProperty, nameof(ConfigurationCellItem.NameCell));
            labelName.SetDynamicResource(Label.FontSizeProperty, "LabelMediumFontSize");
            if (isHeader)
            {
                labelName.FontAttributes = FontAttributes.Bold;
                labelName.SetDynamicResource(Label.TextColorProperty, "TextColor");
                View = new ContentView { Padding = new Thickness(8, 12, 8, 4), Content = labelName };
                // A header stops here and leaves _labelValue null, which OnBindingContextChanged
                // checks before colouring.
                return;
            }
            _labelValue = new Label { LineBreakMode = LineBreakMode.TailTruncation, HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center, TextColor = Color.White };
            _labelValue.SetBinding(Label.TextProperty, nameof(ConfigurationCellItem.ValueCell));
            _labelValue.SetDynamicResource(Label.FontSizeProperty, "LabelMediumFontSize");
            var grid = new Grid { Padding = new Thickness(8, 8), ColumnSpacing = 8 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.Children.Add(labelName, 0, 0);
            grid.Children.Add(_labelValue, 1, 0);
            View = grid;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (_labelValue != null)
            {
                // A recycled cell gets a new item on every reuse, so the colour is worked out
                // again each time; a context that is not a ConfigurationCellItem, null included,
                // counts as valid and shows white.
                bool isValid = !(BindingContext is ConfigurationCellItem item) || item.IsValid;
                _labelValue.TextColor = isValid ? Color.White : Color.Red;
            }
        }
    }
}
