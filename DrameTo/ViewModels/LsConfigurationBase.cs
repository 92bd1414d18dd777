/*
 * Base for configuration view models: it owns an observable cell list and defines virtual hooks
 * for tapping a cell, updating from device parameters and writing settings, whose defaults do
 * nothing or return null. The constructor does not read its settings argument.
 */
using System.Collections.ObjectModel;
using DrameTo.Resource;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTklsPages;

using TklsConsts;

namespace DrameTo.ViewModels
{
    internal class LsConfigurationBase
    {        
        public ObservableCollection<ConfigurationCellItem> listConfigurationCellItem { get; set; }

        internal LsConfigurationBase(IndividualSensorSettings individualSensorSettings)
        {
            listConfigurationCellItem = new ObservableCollection<ConfigurationCellItem>();
        }

        internal virtual BaseEditPage ItemTapped(ConfigurationCellItem configurationCell, BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
			return null;
        }

        internal virtual void Update(DeviceBaseParam deviceBaseParam)
        {
            
        }

        internal virtual DeviceBaseParam Write(IndividualSensorSettings individualSensorSettings)
        {
            return null;
        }

        /// <summary>
        /// True only for exactly eight characters that are neither "testtest" nor the serial
        /// number's decimal text; with serial 12345678, "12345678" fails and "abcd1234" passes.
        /// </summary>
        protected bool CheckValidPassword(string newTag, int serialNumberLLS)
		{
            return newTag.Length == 8 &&
                   newTag != "testtest" &&
                   newTag != serialNumberLLS.ToString();
		}
	}
}
