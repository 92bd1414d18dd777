/*
 * A list cell that shows a device's status: whenever its binding context changes it picks an OK or
 * error icon and shows or hides a stabilization icon, and the abUpList callback passes taps on to
 * the bound device's ActionUpList.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;

namespace DrameTo
{
    public partial class LlsItemCell : ViewCell
    {
        public LlsItemCell()
        {
            InitializeComponent();
            // The callback is wired after InitializeComponent because abUpList exists only once
            // the XAML is loaded.
            abUpList.callback = () => OnSendButton();
        }
        /// <summary>
        /// Each branch sets both image.Source and imageStabilization.IsVisible, so a reused cell
        /// keeps nothing from its last item.
        /// </summary>
        void ViewCell_BindingContextChanged(object sender, EventArgs e)
        {
            DeviceLls dev = BindingContext as DeviceLls;
            if (dev != null)
            {
                if (dev.Error == 0)
                {
                    image.Source = (ImageSource)Application.Current.Resources["TklsOk"];
                    // OfStabilization hides the icon, OnStabilization shows "Stabilization", and
                    // any other value shows "NoStabilization".
                    if (dev.LevelStabilization != StatusStabilization.OfStabilization)
                    {
                        if (dev.LevelStabilization == StatusStabilization.OnStabilization)
                            imageStabilization.Source = (ImageSource)Application.Current.Resources["Stabilization"];
                        else
                            imageStabilization.Source = (ImageSource)Application.Current.Resources["NoStabilization"];
                        imageStabilization.IsVisible = true;
                    }
                    else
                    {
                        imageStabilization.IsVisible = false;
                    }
                }
                else
                {
                    image.Source = (ImageSource)Application.Current.Resources["TklsError"];
                    imageStabilization.IsVisible = false;
                }
            }
            else
            {
                // A null context, or one that is not a DeviceLls, is shown the same as a device
                // error.
                image.Source = (ImageSource)Application.Current.Resources["TklsError"];
                imageStabilization.IsVisible = false;
            }
        }
        private void OnSendButton()
        {
            // The check is against BaseDeviceBle rather than DeviceLls, and any other context
            // makes the tap do nothing.
            if (BindingContext is BaseDeviceBle dev)
            {
                dev.ActionUpList();
            }
        }
    }
}
