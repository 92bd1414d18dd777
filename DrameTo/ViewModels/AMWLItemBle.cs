/*
 * Builds the ordered configuration cell list for one device type and refills its values from
 * sensor settings and device parameters. The constructor fills the list with placeholder cells.
 * Init then always updates the firmware version, and updates the identifier and both output modes
 * only when the parameter object is a DevicesParam.DeviceAngleParam. Each cell field is reassigned
 * from UpdateValueCell's result, so the next call passes the item that was last returned.
 */
using DrameTo.Resource;

using XamarinLibraryTklsPages;

using TklsConsts;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls;
using DevicesParam = XamarinLibraryTkls.DevicesParam;

namespace DrameTo.ViewModels
{
    internal class AMWLItemBle : LsItemBleBase
    {
        /// <summary>
        /// These placeholder values stay in the list until Init supplies real ones; the identifier
        /// starts as the same dash string that Init uses for an empty id.
        /// </summary>
        private ConfigurationCellItem configurationCellVrFw = new ConfigurationCellItem(AGResources.StringFirmwareVersion, "0", 0, ConfigurationCellType.CELL_STRING_DATA);
        private ConfigurationCellItem configurationCellBtId = new ConfigurationCellItem(AGResources.StringIdentifier, "-------", 0, ConfigurationCellType.CELL_STRING_DATA_DEVICE);
        private ConfigurationCellItem configurationCellOutputMode1 = new ConfigurationCellItem(AGResourcesTkam.StringOutputMode1, "0", 0, ConfigurationCellType.CELL_LIST_OUTPUT_MODE_1);
        private ConfigurationCellItem configurationCellOutputMode2 = new ConfigurationCellItem(AGResourcesTkam.StringOutputMode2, "0", 0, ConfigurationCellType.CELL_LIST_OUTPUT_MODE_2);

        internal AMWLItemBle() : base()
        {
            PrefixFw = TklsConsts.TypePrefixFw.AMWL;

            // The order of these Add calls sets the list order: firmware, blank, identifier,
            // blank, output mode 1, output mode 2.
            listConfigurationCellItem.Add(configurationCellVrFw);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.CELL_LABEL_EMPTY));

            listConfigurationCellItem.Add(configurationCellBtId);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.CELL_LABEL_EMPTY));

            listConfigurationCellItem.Add(configurationCellOutputMode1);
            listConfigurationCellItem.Add(configurationCellOutputMode2);
        }

        internal override void Init(IndividualSensorSettings individualSensorSettings, DeviceBaseParam deviceBaseParam)
        {
            // The as cast yields null for any other parameter type instead of throwing, and the
            // null check below relies on that.
            DevicesParam.DeviceAngleParam deviceAngleParam = deviceBaseParam as DevicesParam.DeviceAngleParam;

            configurationCellVrFw = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellVrFw, individualSensorSettings.GetStringNumberFW());

            if (null != deviceAngleParam)//deviceAngleParam != null update cells
            {
                string stringBtId = deviceAngleParam.GetStringBtId();

                // An empty id such as "" falls back to "-------", matching the constructor's
                // default.
                configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBtId, (stringBtId.Length > 0) ? stringBtId : "-------");

                // Each output mode enum is cast to int and used as the tag for a lookup in the
                // AMWL mode table.
                configurationCellOutputMode1 = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellOutputMode1, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayOutputsModeAmwl, (int)deviceAngleParam.OutputMode1));
                configurationCellOutputMode2 = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellOutputMode2, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayOutputsModeAmwl, (int)deviceAngleParam.OutputMode2));
            }
        }
    }
}
