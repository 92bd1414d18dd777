/*
 * Registers an Android CollectionView renderer that can turn off touch scrolling. The element's
 * IsEnableTouchScrolling value is copied into a field when the element is attached and again
 * whenever that bindable property changes. While the field is false, both touch handlers return
 * false without running the base scrolling logic.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(XamarinCustomRenderers.CollectionViewExtended), typeof(XamarinCustomRenderers.Droid.CollectionViewExtendedRenderer))]
namespace XamarinCustomRenderers.Droid;

using Android.Content;
using Android.Views;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CollectionViewExtended = XamarinCustomRenderers.CollectionViewExtended;

public class CollectionViewExtendedRenderer : CollectionViewRenderer
{
    public static void InitRenderer()
    {
    }

    /// <summary>
    /// Starts as true, so a renderer whose element is not a CollectionViewExtended keeps normal
    /// scrolling.
    /// </summary>
    private bool _isEnableTouchScrolling = true;

    public CollectionViewExtendedRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<ItemsView> elementChangedEvent)
    {
        base.OnElementChanged(elementChangedEvent);
        if (Element is CollectionViewExtended element)
        {
            this._isEnableTouchScrolling = element.IsEnableTouchScrolling;
        }
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs changedProperty)
    {
        base.OnElementPropertyChanged(sender, changedProperty);
        if (Element is CollectionViewExtended element && changedProperty.PropertyName == CollectionViewExtended.IsEnableTouchScrollingProperty.PropertyName)
        {
            this._isEnableTouchScrolling = element.IsEnableTouchScrolling;
        }
    }

    public override bool OnInterceptTouchEvent(MotionEvent ev)
    {
        // When scrolling is disabled, the && short-circuits: the base is never called and the
        // gesture is not intercepted from child views. When enabled, the base result is returned
        // unchanged.
        return this._isEnableTouchScrolling && base.OnInterceptTouchEvent(ev);
    }

    public override bool OnTouchEvent(MotionEvent ev)
    {
        // Same gate for the gesture itself: returning false consumes nothing, so a drag produces
        // no scroll while the flag is false.
        return this._isEnableTouchScrolling && base.OnTouchEvent(ev);
    }
}
