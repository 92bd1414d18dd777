/*
 * A Xamarin.Forms ViewCell whose view comes from its XAML, compiled at build time.
 */
using FFImageLoading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameTo.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BleItemCell : ViewCell
	{
		public BleItemCell()
		{
			InitializeComponent();
		}
	}
}
