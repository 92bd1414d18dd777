using Xamarin.Forms;

namespace DrameTo.MyElements
{
    public partial class ItemBleDevicesAmwlView : ContentView, IItemBleLsView
    {
    }
}
