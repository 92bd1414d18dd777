/*
 * Shows two status icons for a bound device, chosen from application resources whenever the
 * binding context changes, and passes abUpList's callback on to the bound item.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibraryTkls.Devices;

namespace DrameTo.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AngleItemCell : ViewCell
	{
		public AngleItemCell()
		{
			InitializeComponent();
			// ActionUpList reads BindingContext when the callback fires, so it acts on whichever
			// item is bound at that moment.
			abUpList.callback = ActionUpList;
		}

		void ViewCell_BindingContextChanged(object sender, EventArgs e)
		{
			if (BindingContext is DeviceAngle deviceAngle)
			{
				// Any nonzero Error shows the error icon.
				if (deviceAngle.Error == 0)
				{
					image.Source = Application.Current.Resources["AmwlOk"] as ImageSource;
				}
				else
				{
					image.Source = Application.Current.Resources["AmwlError"] as ImageSource;
				}

				if (deviceAngle.IsConnectable)
				{
					imageAirStatus.Source = Application.Current.Resources["AirConnectable"] as ImageSource;
				}
				else
				{
					imageAirStatus.Source = Application.Current.Resources["AirNotConnectable"] as ImageSource;
				}

			}
			else
			{
				// A null or non-DeviceAngle context resets both icons, so a reused cell never
				// keeps the last item's icons.
				image.Source = Application.Current.Resources["AmwlError"] as ImageSource;
				imageAirStatus.Source = Application.Current.Resources["AirNotConnectable"] as ImageSource;
			}
		}

		/// <summary>
		/// If the context isn't a BaseDeviceBle, nothing is called.
		/// </summary>
		void ActionUpList()
		{
			(BindingContext as BaseDeviceBle)?.ActionUpList();
		}
	}
}
