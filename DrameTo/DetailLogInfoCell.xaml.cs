/*
 * Xamarin.Forms ViewCell whose views are built from compiled XAML by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameTo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailLogInfoCell : ViewCell
	{
		public DetailLogInfoCell ()
		{
			InitializeComponent ();
		}
	}
}
