/*
 * Turns a signed device error code into upper-cased resource text and a color on a given label, as
 * shared behaviour for derived views. Each known fault and any unrecognised code is shown in the
 * red-role color, and only the no-error case uses the green-role color.
 */
using System;
using Xamarin.Forms;

namespace DrameTo.MyElements
{
    public class ItemBleDevicesBaseView: ContentView
    {
        /// <summary>
        /// These colors are read from the application's resources when each instance is
        /// constructed, so Application.Current must already hold these keys by then.
        /// </summary>
        protected Color _colorR = (Color)Application.Current.Resources["ColorFullEmptyNoStable"];
        protected Color _colorG = (Color)Application.Current.Resources["ColorFullEmptyStable"];
        protected Color _colorY = (Color)Application.Current.Resources["TextColor"];

        internal void ViewErrorToLabel(Label lError, sbyte deviceError)
        {
            // Each case compares against a DeviceErrors member cast to sbyte.
            switch (deviceError)
            {
                case (sbyte)DeviceErrors.ShortCircuitOfTubes:
                    lError.Text = Resource.AGResources.StringShortCircuitOfTubes.ToUpper();
                    lError.TextColor = _colorR;
                    break;

                case (sbyte)DeviceErrors.DisconnectionOfTubes:
                    lError.Text = Resource.AGResources.StringDisconnectionOfTubes.ToUpper();
                    lError.TextColor = _colorR;
                    break;

                case (sbyte)DeviceErrors.FrequencyIsOutOfTheRange:
                    lError.Text = Resource.AGResources.StringFrequencyIsOutOfTheRange.ToUpper();
                    lError.TextColor = _colorR;
                    break;

                case (sbyte)DeviceErrors.AccelerometerFailure:
                    lError.Text = Resource.AGResources.StringAccelerometerFailure.ToUpper();
                    lError.TextColor = _colorR;
                    break;

                case (sbyte)DeviceErrors.NoErrorIsFound:
                    lError.Text = Resource.AGResources.StringNoErrorIsFound.ToUpper();
                    lError.TextColor = _colorG;
                    break;
                // Any other code keeps its number in the text: for example, -3 gives the
                // unknown-error string followed by ": -3", all upper-cased.
                default:
                    lError.Text = (Resource.AGResources.StringUnknownError + ": " + deviceError.ToString()).ToUpper();
                    lError.TextColor = _colorR;
                    break;
            }
        }

    }
}
