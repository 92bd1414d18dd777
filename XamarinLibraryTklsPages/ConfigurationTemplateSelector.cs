using Xamarin.Forms;

namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// Picks the header template for section titles and the value-row template for the other
    /// rows. The two templates are made once, as recycled list cells need.
    /// </summary>
    public class ConfigurationTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate _headerTemplate = new DataTemplate(() => new ConfigurationCell(true));
        readonly DataTemplate _valueTemplate = new DataTemplate(typeof(ConfigurationCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return (item as ConfigurationCellItem)?.configurationCellType == ConfigurationCellType.Header ? _headerTemplate : _valueTemplate;
        }
    }
}
