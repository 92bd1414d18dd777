/*
 * Renders the date picker on Android by handing the native text field and the element to a
 * RoundBorderHelper, which paints the rounded border and reports an auto width back. Later
 * property changes are passed on to that helper so that border edits repaint.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamarinCustomRenderers;
using XamarinCustomRenderers.Droid;

[assembly: ExportRenderer(typeof(RoundBorderDatePicker), typeof(RoundBorderDatePickerRendererDroid))]
namespace XamarinCustomRenderers.Droid
{
    public class RoundBorderDatePickerRendererDroid : DatePickerRenderer
    {
        private RoundBorderHelper _helper;

        public RoundBorderDatePickerRendererDroid(Context context) : base(context) { }

        public static void InitRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is IDateTimePickerValidated element)
            {
                // The helper is built after the base call because that call creates Control. An
                // element without IDateTimePickerValidated gets no helper.
                _helper = new RoundBorderHelper(Control, element);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            _helper.UpdateBorderByPropertyName(e.PropertyName);
        }
    }
}
