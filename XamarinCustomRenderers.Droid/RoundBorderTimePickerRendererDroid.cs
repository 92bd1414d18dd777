/*
 * Renders the time picker on Android the same way as the date picker. A RoundBorderHelper built on
 * the native text field paints the rounded border and reports an auto width, and each later
 * property change is passed to it so that border edits repaint.
 */
using Android.Content;
using Android.Runtime;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using XamarinCustomRenderers;
using XamarinCustomRenderers.Droid;

[assembly: ExportRenderer(typeof(RoundBorderTimePicker), typeof(RoundBorderTimePickerRendererDroid))]
namespace XamarinCustomRenderers.Droid
{
    public class RoundBorderTimePickerRendererDroid : TimePickerRenderer
    {
        private RoundBorderHelper _helper;

        public RoundBorderTimePickerRendererDroid(Context context) : base(context) { }

        static public void InitRenderer()
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is IDateTimePickerValidated element)
            {
                // The helper is created after the base call has made Control. An element without
                // IDateTimePickerValidated leaves the helper unset.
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
