/*
 * A plain View that only holds a switch's state and its three colours as bindable properties; it
 * draws nothing itself. IsToggled binds two-way by default, so a bound source follows the control.
 * Setting IsToggled does not raise Toggled, because the property has no change callback. The event
 * fires only when CallToggled is called.
 */
using System;
using Xamarin.Forms;

namespace XamarinCustomRenderers
{
    /// <summary>
    /// Switch with its own track colours for on and off and a thumb colour.
    /// </summary>
    public class SwitchExtended : View
    {
        /// <summary>
        /// BindingMode.TwoWay is the default mode of this property. A binding set without a mode
        /// therefore writes each change of IsToggled back to its source. The starting value is
        /// false.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(SwitchExtended), false, BindingMode.TwoWay);

        public static readonly BindableProperty CheckedColorProperty =
            BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SwitchExtended), Color.Default);

        public static readonly BindableProperty UnCheckedColorProperty =
            BindableProperty.Create(nameof(UnCheckedColor), typeof(Color), typeof(SwitchExtended), Color.Default);

        public static readonly BindableProperty ThumbColorProperty =
            BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(SwitchExtended), Color.Default);

        /// <summary>
        /// Raised only from CallToggled; changing IsToggled alone, from code or from a binding,
        /// leaves it silent.
        /// </summary>
        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        public Color CheckedColor
        {
            get => (Color)GetValue(CheckedColorProperty);
            set => SetValue(CheckedColorProperty, value);
        }

        public Color UnCheckedColor
        {
            get => (Color)GetValue(UnCheckedColorProperty);
            set => SetValue(UnCheckedColorProperty, value);
        }

        public Color ThumbColor
        {
            get => (Color)GetValue(ThumbColorProperty);
            set => SetValue(ThumbColorProperty, value);
        }

        /// <summary>
        /// Raised by the renderer after the user switched the native control.
        /// </summary>
        public void CallToggled(ToggledEventArgs e)
        {
            // With no handler attached, nothing happens and no exception is thrown.
            Toggled?.Invoke(this, e);
        }
    }
}
