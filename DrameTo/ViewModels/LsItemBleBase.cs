/*
 * Base for device item view models: it holds the firmware prefix and a cell list created empty,
 * and its Init hook does nothing until a subclass such as AMWLItemBle overrides it.
 */
using System.Collections.ObjectModel;

using XamarinLibraryTklsPages;

using TklsConsts;

using DrameTo.Resource;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;

namespace DrameTo.ViewModels
{
    internal class LsItemBleBase
    {
        internal TklsConsts.TypePrefixFw PrefixFw;
        public ObservableCollection<ConfigurationCellItem> listConfigurationCellItem { get; set; }

        internal LsItemBleBase()
        {
            listConfigurationCellItem = new ObservableCollection<ConfigurationCellItem>();
        }

        internal virtual void Init(IndividualSensorSettings individualSensorSettings, DeviceBaseParam deviceBaseParam)
        {

        }
    }
}
