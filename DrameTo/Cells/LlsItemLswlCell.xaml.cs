/*
 * Shows a bound DeviceLls as a list cell with three icons: device status, stabilization state and
 * connectability. Each time the binding context changes, the handler sets all three icons from the
 * device's current values. The button callback set in the constructor acts on whichever device is
 * bound when it is pressed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls;
using DrameTo.Resource;

namespace DrameTo.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LlsItemLswlCell : ViewCell
    {
        public LlsItemLswlCell()
        {
            InitializeComponent();
            // BindingContext is read when the callback runs, not when the cell is built, so the
            // call always goes to the device bound at that moment; any context that isn't a
            // DeviceLls makes the press do nothing.
            abUpList.callback = () =>
            {
                DeviceLls deviceBle = BindingContext as DeviceLls;
                deviceBle?.ActionUpList();
            };
        }

        /// <summary>
        /// Вызывается при привязке контекста (наполнении данными)
        /// </summary>
        /// <param name="sender">Объект отправитель</param>
        /// <param name="e">EventArgs</param>
        void ViewCell_BindingContextChanged(object sender, System.EventArgs e)
        {
            DeviceLls device = BindingContext as DeviceLls;
            if (device != null)
            {
                // Any nonzero Error shows the error icon and hides the stabilization icon,
                // whatever the stabilization level.
                if (device.Error == 0)
                {
                    image.Source = (ImageSource)Application.Current.Resources["LswlOk"];
                    // The stabilization icon is hidden for OfStabilization; OnStabilization shows
                    // Stabilization, and any other level shows NoStabilization.
                    if (device.LevelStabilization != StatusStabilization.OfStabilization)
                    {
                        if (device.LevelStabilization == StatusStabilization.OnStabilization)
                            imageStabilization.Source = (ImageSource)Application.Current.Resources["Stabilization"];
                        else
                            imageStabilization.Source = (ImageSource)Application.Current.Resources["NoStabilization"];
                        imageStabilization.IsVisible = true;
                    }
                    else
                        imageStabilization.IsVisible = false;
                }
                else
                {
                    image.Source = (ImageSource)Application.Current.Resources["LswlError"];
                    imageStabilization.IsVisible = false;
                }

                // Connectability is shown whether or not the device has an error.
                if (device.IsConnectable)
                    imageAirStatus.Source = (ImageSource)Application.Current.Resources["AirConnectable"];
                else
                    imageAirStatus.Source = (ImageSource)Application.Current.Resources["AirNotConnectable"];
            }
            else
            {
                // A null or non-DeviceLls context resets every icon to its error or
                // not-connectable state, so icons from an earlier binding don't stay on screen.
                image.Source = (ImageSource)Application.Current.Resources["LswlError"];
                imageStabilization.IsVisible = false;
                imageAirStatus.Source = (ImageSource)Application.Current.Resources["AirNotConnectable"];
            }
        }
    }
}
