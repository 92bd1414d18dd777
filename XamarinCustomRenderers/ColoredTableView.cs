using Xamarin.Forms;

namespace XamarinCustomRenderers
{
    /// <summary>
    /// Table view with its own separator colour and a font for the section headers.
    /// </summary>
    public class ColoredTableView : TableView
    {
        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ColoredTableView), Color.Default);

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }

        /// <summary>
        /// Font of the section headers, "File.ttf#Family" on Android.
        /// </summary>
        public string TableSectionFontFamily { get; set; }
    }
}
