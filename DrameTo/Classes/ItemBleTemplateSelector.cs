using Xamarin.Forms;
using XamarinLibraryTklsPages;

namespace DrameTo.Classes
{
    /// <summary>
    /// The rows of the sensor information list: the spacers between groups are drawn as an empty
    /// gap, every other row as name and value. The templates are made once, as recycled cells need.
    /// </summary>
    public class ItemBleTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _spaceTemplate = new DataTemplate(typeof(Cells.BleSpaceCell));
        private readonly DataTemplate _itemTemplate = new DataTemplate(typeof(Cells.BleItemCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch ((item as ConfigurationCellItem)?.configurationCellType)
            {
                case ConfigurationCellType.CELL_LABEL_EMPTY:
                case ConfigurationCellType.Space:
                case ConfigurationCellType.AutoTransferSpace:
                case ConfigurationCellType.ReadonlyEmpty:
                case ConfigurationCellType.ReadonlySpace:
                    return _spaceTemplate;
                default:
                    return _itemTemplate;
            }
        }
    }
}
