namespace DrameTo.MyElements
{
  public partial class ItemBleDevicesLswlView : ItemBleDevicesBaseView, IItemBleLsView
  {
  }
}
