/*
 * Builds the ordered list of configuration cells shown for one kind of Bluetooth level sensor and
 * fills it from the sensor's parameters. The constructor fixes the display order, with blank Space
 * cells between groups. Init writes the current values into those cells. Each cell field is
 * reassigned to whatever UpdateValueCell returns, so later Contains and IndexOf lookups use that
 * reference. Init also inserts or removes the auto-transfer interval cell depending on the
 * device's auto-issue mode, so the list length can change between calls.
 */
using System;
using DrameTo.Resource;
using TklsConsts;
using XamarinLibraryTkls;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTklsPages;

namespace DrameTo.ViewModels
{
    /// <summary>
    /// Holds one field per value cell so Init can find each cell in the shared
    /// listConfigurationCellItem again by reference. Separator cells are created inline because
    /// nothing looks them up afterwards.
    /// </summary>
    class AGLSItemBle : LsItemBleBase
    {
        #region Cells

        /// <summary>
        /// Every value cell starts with the text "0" until Init supplies real values, so an
        /// unfilled screen shows zeros rather than blanks.
        /// </summary>
        ConfigurationCellItem configurationCellVrFw = new ConfigurationCellItem(AGResources.StringFirmwareVersion, "0", 0, ConfigurationCellType.VersionFw);
        ConfigurationCellItem configurationCellAddr = new ConfigurationCellItem(AGResources.StringNetworkAddress, "0", 0, ConfigurationCellType.NetworkAddress);
        ConfigurationCellItem configurationCellBaudRate = new ConfigurationCellItem(AGResources.StringBaudRate, "0", 0, ConfigurationCellType.BaudRate);
        ConfigurationCellItem configurationCellIntervalAveraging = new ConfigurationCellItem(AGResources.StringAveragingInterval, "0", 0, ConfigurationCellType.IntervalAveraging);
        ConfigurationCellItem configurationCellProtocol = new ConfigurationCellItem(AGResources.StringFormatModbus, "0", 0, ConfigurationCellType.Protocol);
        ConfigurationCellItem configurationCellFullTank = new ConfigurationCellItem(AGResources.StringFullTank, "0", 0, ConfigurationCellType.FullTank);
        ConfigurationCellItem configurationCellEmptyTank = new ConfigurationCellItem(AGResources.StringEmptyTank, "0", 0, ConfigurationCellType.EmptyTank);
        ConfigurationCellItem configurationCellFormatIndications = new ConfigurationCellItem(AGResources.StringReadingsFormat, "0", 0, ConfigurationCellType.FormatIndications);
        ConfigurationCellItem configurationCellTypeOutputSignal = new ConfigurationCellItem(AGResources.StringOutputSignalType, "0", 0, ConfigurationCellType.TypeOutputSignal);
        ConfigurationCellItem configurationCellFrequencyFullTank = new ConfigurationCellItem(AGResources.StringFullTankFrequency, "0", 0, ConfigurationCellType.FrequencyFullTank);
        ConfigurationCellItem configurationCellFrequencyEmptyTank = new ConfigurationCellItem(AGResources.StringEmptyTankFrequency, "0", 0, ConfigurationCellType.FrequencyEmptyTank);
        /// <summary>
        /// The dashes match the text Init falls back to when the device reports an empty
        /// identifier, so the cell looks the same before and after an empty read.
        /// </summary>
        ConfigurationCellItem configurationCellBtId = new ConfigurationCellItem(AGResources.StringIdentifier, "-------", 0, ConfigurationCellType.Btid);
        ConfigurationCellItem configurationCellAutomaticDataTransfer = new ConfigurationCellItem(AGResources.StringAutomaticDataTransfer, "0", 0, ConfigurationCellType.AutomaticDataTransfer);
        ConfigurationCellItem configurationCellAutoTransferInterval = new ConfigurationCellItem(AGResources.StringAutoTransferInterval, "0", 0, ConfigurationCellType.AutoTransferInterval);
        /// <summary>
        /// Unlike the anonymous Space cells, this separator is kept in a field so Init can insert
        /// it together with the automatic data transfer cell when that cell has to be restored.
        /// </summary>
        ConfigurationCellItem configurationCellAutoTransferSpace = new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.AutoTransferSpace);
        ConfigurationCellItem configurationCellMinLevel = new ConfigurationCellItem(AGResources.StringMinLevel, "0", 0, ConfigurationCellType.MinLevel);
        ConfigurationCellItem configurationCellMaxLevel = new ConfigurationCellItem(AGResources.StringMaxLevel, "0", 0, ConfigurationCellType.MaxLevel);

        #endregion

        internal AGLSItemBle()
        {
            PrefixFw = TypePrefixFw.AGLS;
            // The order of these Add calls is the on-screen order. The anonymous Space cells are
            // new instances each time and never referenced again.
            listConfigurationCellItem.Add(configurationCellVrFw);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.Space));
            listConfigurationCellItem.Add(configurationCellBtId);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.Space));
            listConfigurationCellItem.Add(configurationCellFullTank);
            listConfigurationCellItem.Add(configurationCellEmptyTank);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.Space));
            listConfigurationCellItem.Add(configurationCellAddr);
            listConfigurationCellItem.Add(configurationCellBaudRate);
            // The auto-transfer group starts out fully present, including the interval cell; Init
            // removes the interval when the device reports auto-issue mode 0.
            listConfigurationCellItem.Add(configurationCellAutoTransferSpace);
            listConfigurationCellItem.Add(configurationCellAutomaticDataTransfer);
            listConfigurationCellItem.Add(configurationCellAutoTransferInterval);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.Space));
            listConfigurationCellItem.Add(configurationCellIntervalAveraging);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.Space));
            listConfigurationCellItem.Add(configurationCellMinLevel);
            listConfigurationCellItem.Add(configurationCellMaxLevel);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.Space));
            listConfigurationCellItem.Add(configurationCellFormatIndications);
            listConfigurationCellItem.Add(configurationCellProtocol);
            listConfigurationCellItem.Add(new ConfigurationCellItem(string.Empty, string.Empty, 0, ConfigurationCellType.Space));
            listConfigurationCellItem.Add(configurationCellTypeOutputSignal);
            listConfigurationCellItem.Add(configurationCellFrequencyFullTank);
            listConfigurationCellItem.Add(configurationCellFrequencyEmptyTank);
        }

        /// <summary>
        /// Fills the cells from one parameter read. The firmware string comes from
        /// individualSensorSettings and everything else from deviceBaseParam.
        /// </summary>
        internal override void Init(IndividualSensorSettings individualSensorSettings, DeviceBaseParam deviceBaseParam)
        {
            // Parameters of any other type leave every cell and the list layout exactly as they
            // were.
            if (deviceBaseParam is DeviceLlsParam llsParam)
            {
                configurationCellVrFw = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellVrFw, individualSensorSettings.GetStringNumberFW());
                configurationCellFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFullTank, llsParam.fullTank.ToString());
                configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellEmptyTank, llsParam.emptyTank.ToString());
                configurationCellAddr = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAddr, llsParam.addr.ToString());
                configurationCellBaudRate = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBaudRate, llsParam.baudRate.ToString());
                // The label is chosen before the value is written, so one cell serves both
                // averaging modes. For example, typeAveraging 0 shows the averaging-interval
                // label, and 2 shows the weight-factor label; in both cases the value is
                // averagingTime.
                configurationCellIntervalAveraging.NameCell = llsParam.typeAveraging == 0 ? AGResources.StringAveragingInterval : AGResources.StringWeightFactorPr;
                configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellIntervalAveraging, llsParam.averagingTime.ToString());
                // Raw protocol, format and signal codes are turned into display text by looking up
                // their tag in fixed string tables, not by calling ToString.
                configurationCellProtocol = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellProtocol, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatModbus_1_60, llsParam.protocol));
                configurationCellFormatIndications = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFormatIndications, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatIndications, llsParam.outFormat));
                configurationCellTypeOutputSignal = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellTypeOutputSignal, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayTypeOutputSignal, llsParam.outFreqMode));
                configurationCellFrequencyFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFrequencyFullTank, llsParam.freqFullTank.ToString());
                configurationCellFrequencyEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFrequencyEmptyTank, llsParam.freqEmptyTank.ToString());
                string stringBtId = llsParam.GetStringBtId();
                // An empty identifier string is shown as dashes instead of an empty value.
                configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBtId, stringBtId.Length > 0 ? stringBtId : "-------");
                // Restores the automatic data transfer cell if it is missing from the list,
                // placing it directly after the baud rate cell.
                if (!listConfigurationCellItem.Contains(configurationCellAutomaticDataTransfer))
                {
                    int indexBaudRate = listConfigurationCellItem.IndexOf(configurationCellBaudRate) + 1;
                    listConfigurationCellItem.Insert(indexBaudRate, configurationCellAutomaticDataTransfer);
                    // Both inserts use the same index, so the second pushes the first down. If
                    // baud rate sits at index 8, the transfer cell goes in at 9, then the
                    // separator goes in at 9 and moves the transfer cell to 10. The result is baud
                    // rate, separator, then transfer.
                    listConfigurationCellItem.Insert(indexBaudRate, configurationCellAutoTransferSpace);
                }
                configurationCellAutomaticDataTransfer = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAutomaticDataTransfer, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayModeAutoIssue,llsParam.modeAutoIssue));
                // A mode of 0 is treated as auto-transfer off, and its interval cell is hidden.
                // Any nonzero mode shows the interval cell with intervalIssue.
                if (llsParam.modeAutoIssue != 0)
                {
                    if (!listConfigurationCellItem.Contains(configurationCellAutoTransferInterval))
                    {
                        // The interval is always placed directly after the automatic data transfer
                        // cell. This relies on that cell already being in the list, which the
                        // block above ensures.
                        int indexAutomaticDataTransfer = listConfigurationCellItem.IndexOf(configurationCellAutomaticDataTransfer) + 1;
                        listConfigurationCellItem.Insert(indexAutomaticDataTransfer, configurationCellAutoTransferInterval);
                    }
                    configurationCellAutoTransferInterval = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAutoTransferInterval, llsParam.intervalIssue.ToString());
                }
                else
                {
                    // The cell leaves the list but stays in its field with its last value, so a
                    // later call with a nonzero mode reinserts the same object. Its value is not
                    // updated while it is hidden.
                    listConfigurationCellItem.Remove(configurationCellAutoTransferInterval);
                }
                // The minimum and maximum level cells show rangeOutEmpty and rangeOutFull, in that
                // order.
                configurationCellMinLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellMinLevel, llsParam.rangeOutEmpty.ToString());
                configurationCellMaxLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellMaxLevel, llsParam.rangeOutFull.ToString());
            }
        }
    }
}
