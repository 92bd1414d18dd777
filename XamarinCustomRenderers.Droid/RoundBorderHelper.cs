/*
 * Gives a picker's native text field a rounded, stroked background from the element's border
 * settings and reports the text's width back to the element. The constructor fixes the field to
 * one line, hooks text changes and paints once. The renderers then pass each property name to
 * UpdateBorderByPropertyName, which repaints only for border properties.
 */
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamarinCustomRenderers;
using Android.Runtime;

namespace XamarinCustomRenderers.Droid
{
    public class RoundBorderHelper
    {
        EditText _control;
        IDateTimePickerValidated _element;

        public RoundBorderHelper(EditText control, IDateTimePickerValidated element)
        {
            _control = control;
            _element = element;
            _control.SetLines(1);
            _control.SetSingleLine(true);
            _control.TextChanged += _control_TextChanged;
            UpdateBorder();
        }

        private void _control_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Width is in pixels: the measured text plus left and right padding. For example, 150
            // px of text with 15 px on each side gives 180 px.
            var width = _control.Paint.MeasureText(_control.Text) + _control.PaddingLeft + _control.PaddingRight;
            // At a density of 3.0, 180 px becomes 60 dp; the text's pixels already carry the
            // user's font scale.
            var dp = width / _control.Context.Resources.DisplayMetrics.Density;
            _element.SetAutoWidth(dp);
        }

        public void UpdateBorder()
        {


            var gd = new GradientDrawable();
            // The cast applies before the doubling, so a BorderWidth of 1.5 becomes 1 and then a 2
            // px stroke.
            gd.SetStroke((int)_element.BorderWidth * 2, _element.BorderColor.ToAndroid());
            gd.SetCornerRadius((float)_element.BorderRadius);
            // A new drawable each time replaces the field's whole background.
            _control.SetBackground(gd);


        }

        public void UpdateBorderByPropertyName(string propertyName)
        {

            if (propertyName == "BorderColor"
                || propertyName == "BorderRadius"
                || propertyName == "BorderWidth")
            {
                UpdateBorder();
                return;
            }
        }


    }
}
