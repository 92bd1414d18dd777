using TklsConsts;
using Xamarin.Forms;
using XamarinLibraryTkls.Devices;

namespace DrameTo.Classes
{
    /// <summary>
    /// The row of a found sensor: the angle sensor, the wireless level sensor and the wired level
    /// sensors each have their own cell. The templates are made once, as recycled cells need.
    /// </summary>
    public class LlsItemCellTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _angleTemplate = new DataTemplate(typeof(Cells.AngleItemCell));
        private readonly DataTemplate _lswlTemplate = new DataTemplate(typeof(Cells.LlsItemLswlCell));
        private readonly DataTemplate _llsTemplate = new DataTemplate(typeof(LlsItemCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is DeviceAngle)
                return _angleTemplate;
            return (item as BaseDeviceBle)?.TypeDeviceBle == TypePrefixFw.LSWL ? _lswlTemplate : _llsTemplate;
        }
    }
}
