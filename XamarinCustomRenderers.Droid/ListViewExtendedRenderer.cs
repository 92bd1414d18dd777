/*
 * Registers an Android ListView renderer that can hide the row selection highlight for
 * ListViewExtended. On the first attach it saves the native list's selector and cache color hint.
 * ChangeEnableSelection then either restores those saved values or sets both to transparent,
 * running on attach and whenever EnableSelection changes.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(XamarinCustomRenderers.ListViewExtended), typeof(XamarinCustomRenderers.Droid.ListViewExtendedRenderer))]
namespace XamarinCustomRenderers.Droid;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

public class ListViewExtendedRenderer : ListViewRenderer
{
    /// <summary>
    /// Native selector saved on first attach and restored when selection is turned back on.
    /// </summary>
    private Drawable _lastSelector = null;
    private Android.Graphics.Color _lastCacheColorHint = Android.Graphics.Color.Transparent;

    public ListViewExtendedRenderer(Context context) : base(context)
    { }

    public static void InitRenderer()
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
    {
        base.OnElementChanged(e);

        if (Element is ListViewExtended element && Control != null)
        {
            // Saved only on the first attach, so later element swaps do not capture the
            // transparent values this renderer may have set.
            if (e.OldElement == null)
            {
                this._lastSelector = this.Control.Selector;
                this._lastCacheColorHint = this.Control.CacheColorHint;
            }

            this.ChangeEnableSelection(element);
        }
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnElementPropertyChanged(sender, e);

        if (Element is ListViewExtended element && Control != null && e.PropertyName == nameof(ListViewExtended.EnableSelection))
        {
            this.ChangeEnableSelection(element);
        }
    }

    private void ChangeEnableSelection(ListViewExtended listViewExtended)
    {
        if (listViewExtended.EnableSelection)
        {
            this.Control.Selector = this._lastSelector;
            this.Control.CacheColorHint = this._lastCacheColorHint;
 
        }
        else
        {
            // A transparent selector removes the pressed and selected highlight. The cache color
            // hint is made transparent too, which drops the solid background drawn behind rows
            // during scrolling.
            this.Control.SetSelector(Android.Resource.Color.Transparent);
            this.Control.CacheColorHint = Xamarin.Forms.Color.Transparent.ToAndroid();
        }
    }
}
