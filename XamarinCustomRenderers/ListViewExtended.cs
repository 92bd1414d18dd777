using Xamarin.Forms;

namespace XamarinCustomRenderers
{
    /// <summary>
    /// List view whose pressed-row highlight can be switched off (EnableSelection="False").
    /// </summary>
    public class ListViewExtended : ListView
    {
        public static readonly BindableProperty EnableSelectionProperty =
            BindableProperty.Create(nameof(EnableSelection), typeof(bool), typeof(ListViewExtended), true);

        public bool EnableSelection
        {
            get => (bool)GetValue(EnableSelectionProperty);
            set => SetValue(EnableSelectionProperty, value);
        }
    }
}
