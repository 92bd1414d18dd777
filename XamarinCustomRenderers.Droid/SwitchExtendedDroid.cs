/*
 * Renders SwitchExtended on Android as a SwitchCompat whose thumb and track are tinted from the
 * element's colors. One native switch is created for the first element and reused for later ones.
 * Element and switch are kept in step both ways: property changes are copied to Checked, and user
 * toggles are written back to IsToggled and passed to CallToggled. Every path ends in
 * UpdateViewCheck, which recolors through multiply filters. The thumb resource set by InitRenderer
 * is read only when a switch is created, while the disable color is read on every recolor.
 */
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using XamarinCustomRenderers;
using XamarinCustomRenderers.Droid;
using Xamarin.Forms;
using AndroidX.AppCompat.Widget;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(SwitchExtended), typeof(SwitchExtendedDroid))]
namespace XamarinCustomRenderers.Droid
{
    public class SwitchExtendedDroid : ViewRenderer<SwitchExtended, SwitchCompat>
    {

        /// <summary>
        /// Zero means no custom thumb, so the default thumb is kept and tinted instead.
        /// </summary>
        private static int _idThumbResource = 0;

        private static Color _mixedDisableColor = Color.White;

        private Context _context;
        /// <summary>
        /// Dispose sets this so the handlers stop touching the control or the element.
        /// </summary>
        private bool IsDispose = false;
        private SwitchExtended _switchExtended;


        public SwitchExtendedDroid(Context context) : base(context)
        {
            _context = context;
        }

        public static void InitRenderer(int idThumbResource, Color mixedDisableColor)
        {
            _idThumbResource = idThumbResource;
            _mixedDisableColor = mixedDisableColor;

        }

        protected override void OnElementChanged(ElementChangedEventArgs<SwitchExtended> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                _switchExtended = e.NewElement;
            }
            // The native switch is built once; a later element takes it over with its own state.
            if (Control == null && e.NewElement != null)
            {
                var switchCompat = new SwitchCompat(_context);
                switchCompat.LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                if (_idThumbResource != 0)
                {
                    switchCompat.SetThumbResource(_idThumbResource);
                }
                // Checked is set before CheckedChange is hooked, so the initial value is not
                // reported as a user toggle.
                switchCompat.Checked = _switchExtended.IsToggled;
                SetNativeControl(switchCompat);
                UpdateViewCheck();
                switchCompat.CheckedChange += SwitchCompat_CheckedChange;
            }
            else if (e.NewElement != null)
            {
                // Set unsubscribed, as for a new switch, so the element's own value is not raised
                // as a toggle.
                Control.CheckedChange -= SwitchCompat_CheckedChange;
                Control.Checked = _switchExtended.IsToggled;
                Control.CheckedChange += SwitchCompat_CheckedChange;
                UpdateViewCheck();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is set first so that any CheckedChange arriving during disposal is ignored
            // by the handler.
            IsDispose = true;
            // Any exception while unhooking is swallowed so that base disposal still runs.
            try
            {
                if (Control != null)
                {
                    Control.CheckedChange -= SwitchCompat_CheckedChange;
                }
            }
            catch
            {
            }

            base.Dispose(disposing);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && _switchExtended != null && !IsDispose)
            {
                switch (e.PropertyName)
                {
                    case nameof(_switchExtended.IsToggled):
                        // Setting Checked raises CheckedChange, whose handler recolors and writes
                        // the same value back. The equality check skips that round trip when the
                        // two values already match.
                        if (Control.Checked != _switchExtended.IsToggled)
                            Control.Checked = _switchExtended.IsToggled;
                        return;
                    // These cases fall through to the recolor below; every other property is
                    // ignored.
                    case nameof(_switchExtended.IsEnabled):
                    case nameof(_switchExtended.CheckedColor):
                    case nameof(_switchExtended.UnCheckedColor):
                    case nameof(_switchExtended.ThumbColor):
                        break;
                    default:
                        return;
                }

                UpdateViewCheck();
            }
        }

        private void SwitchCompat_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            if (Control != null && _switchExtended != null && !IsDispose)
            {
                UpdateViewCheck();

                // IsToggled is written back so the element follows a toggle made on the native
                // switch, and the new state is then passed to the element's CallToggled.
                _switchExtended.IsToggled = Control.Checked;

                _switchExtended.CallToggled(new ToggledEventArgs(Control.Checked));
            }
        }

        private void UpdateViewCheck()
        {
            // The thumb is tinted only when there is no custom resource. When enabled, the
            // element's color is used at 100 percent; when disabled, it is blended 65 percent with
            // 35 percent of the disable color.
            if (_idThumbResource == 0)
            {
                Color thumbTintColor = MixedColor(_switchExtended.ThumbColor.ToAndroid(), _mixedDisableColor, _switchExtended.IsEnabled ? 100 :  65);
                Control.ThumbDrawable.SetColorFilter(new PorterDuffColorFilter(thumbTintColor, PorterDuff.Mode.Multiply));
            }

            if (Control.Checked)
            {
                Color trackTintColor = MixedColor(_switchExtended.CheckedColor.ToAndroid(), _mixedDisableColor, _switchExtended.IsEnabled ? 100 : 65);
                Control.TrackDrawable.SetColorFilter(new PorterDuffColorFilter(trackTintColor, PorterDuff.Mode.Multiply));
            }
            else
            {
                // The unchecked track uses the element's color at 60 percent of its alpha before
                // blending.
                Color uncheckedColor = MixedColor(_switchExtended.UnCheckedColor.MultiplyAlpha(0.6).ToAndroid(), _mixedDisableColor, _switchExtended.IsEnabled ?  100 : 65);
                Control.TrackDrawable.SetColorFilter(new PorterDuffColorFilter(uncheckedColor, PorterDuff.Mode.Multiply));
            }
        }

        /// <summary>
        /// Blends each RGB channel as p percent of c1 and the rest from c2, keeping c1's alpha.
        /// With p = 65, red values of 200 and 255 give (13000 + 8925) / 100 = 219 after integer
        /// division.
        /// </summary>
        private Color MixedColor(Color c1, Color c2, int p)
        {
            int p2 = 100 - p;
            return Color.Argb(c1.A, (p * c1.R + p2 * c2.R) / 100, (p * c1.G + p2 * c2.G) / 100, (p * c1.B + p2 * c2.B) / 100);
        }
    }
}
