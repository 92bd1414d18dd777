/*
 * Another ViewCell with no code of its own; the constructor only builds its XAML-defined view.
 */
using FFImageLoading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameTo.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BleSpaceCell : ViewCell
	{
		public BleSpaceCell()
		{
			InitializeComponent();
		}
	}
}
