using Xamarin.Forms;

namespace XamarinCustomRenderers
{
    /// <summary>
    /// Collection view that the user can be kept from scrolling while code still scrolls it.
    /// </summary>
    public class CollectionViewExtended : CollectionView
    {
        public static readonly BindableProperty IsEnableTouchScrollingProperty =
            BindableProperty.Create(nameof(IsEnableTouchScrolling), typeof(bool), typeof(CollectionViewExtended), true);

        public bool IsEnableTouchScrolling
        {
            get => (bool)GetValue(IsEnableTouchScrollingProperty);
            set => SetValue(IsEnableTouchScrollingProperty, value);
        }
    }
}
