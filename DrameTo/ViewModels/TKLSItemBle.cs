/*
 * Holds the TKLS sensor's configuration rows as an ordered list of cells in the inherited
 * listConfigurationCellItem, with unnamed read-only rows as visual separators. The constructor
 * builds the full layout, and Init fills it from a DeviceLlsParam. Init also adds or removes the
 * automatic-transfer rows depending on a firmware check and the device's auto-issue mode, and
 * works out the minimum and maximum level range. Each cell is kept in a field so Init can find it
 * in the list, insert it at the right place or remove it. After each UpdateValueCell call that
 * field is replaced with the cell the call returns.
 */
using DrameTo.Resource;

using System;

using XamarinLibraryTkls;
using XamarinLibraryTkls.DevicesParam;

using static XamarinLibraryTkls.TKLSStringConst;

using XamarinLibraryTklsPages;

namespace DrameTo.ViewModels
{
    
    internal class TKLSItemBle : LsItemBleBase
    {
        private ConfigurationCellItem configurationCellVrFw = new ConfigurationCellItem(AGResources.StringFirmwareVersion, "0", 0, ConfigurationCellType.Entry);
        private ConfigurationCellItem configurationCellAddr = new ConfigurationCellItem(AGResources.StringNetworkAddress, "0", 0, ConfigurationCellType.Entry1_64);
        private ConfigurationCellItem configurationCellBaudRate = new ConfigurationCellItem(AGResources.StringBaudRate, "0", 0, ConfigurationCellType.Entry178_213);
        private ConfigurationCellItem configurationCellIntervalAveraging = new ConfigurationCellItem(AGResources.StringAveragingInterval, "0", 0, ConfigurationCellType.EntryIntervalAveraging);
        private ConfigurationCellItem configurationCellProtocol = new ConfigurationCellItem(AGResources.StringFormatModbus, "0", 0, ConfigurationCellType.EntryFormatModbus);
        private ConfigurationCellItem configurationCellFullTank = new ConfigurationCellItem(AGResources.StringFullTank, "0", 0, ConfigurationCellType.EntryFullTank);
        private ConfigurationCellItem configurationCellEmptyTank = new ConfigurationCellItem(AGResources.StringEmptyTank, "0", 0, ConfigurationCellType.EntryEmptyTank);
        private ConfigurationCellItem configurationCellFormatIndications = new ConfigurationCellItem(AGResources.StringReadingsFormat, "0", 0, ConfigurationCellType.EntryFormatIndications);
        private ConfigurationCellItem configurationCellTypeOutputSignal = new ConfigurationCellItem(AGResources.StringOutputSignalType, "0", 0, ConfigurationCellType.EntryTypeOutputSignal);
        private ConfigurationCellItem configurationCellFrequencyFullTank = new ConfigurationCellItem(AGResources.StringFullTankFrequency, "0", 0, ConfigurationCellType.EntryFrequencyFullTank);
        private ConfigurationCellItem configurationCellFrequencyEmptyTank = new ConfigurationCellItem(AGResources.StringEmptyTankFrequency, "0", 0, ConfigurationCellType.EntryFrequencyEmptyTank);
        /// <summary>
        /// The dashes shown before an identifier is read are also used by Init when the device
        /// reports an empty identifier.
        /// </summary>
        private ConfigurationCellItem configurationCellBtId = new ConfigurationCellItem(AGResources.StringIdentifier, "-------", 0, ConfigurationCellType.ReadonlyId);
        private ConfigurationCellItem configurationCellAutomaticDataTransfer = new ConfigurationCellItem(AGResources.StringAutomaticDataTransfer, "0", 0, ConfigurationCellType.EntryModeAutoIssue);
        private ConfigurationCellItem configurationCellAutoTransferInterval = new ConfigurationCellItem(AGResources.StringAutoTransferInterval, "0", 0, ConfigurationCellType.EntryAutoTransferInterval);
        /// <summary>
        /// Unlike the other blank separators, this one is kept in a field because it is inserted
        /// and removed together with the automatic-transfer rows.
        /// </summary>
        private ConfigurationCellItem configurationCellAutoTransferSpace = new ConfigurationCellItem(String.Empty, String.Empty, 0, ConfigurationCellType.ReadonlySpace);
        private ConfigurationCellItem configurationCellMinLevel = new ConfigurationCellItem(AGResources.StringMinLevel, "0", 0, ConfigurationCellType.Entry0_4095);
        private ConfigurationCellItem configurationCellMaxLevel = new ConfigurationCellItem(AGResources.StringMaxLevel, "0", 0, ConfigurationCellType.EntryMaxLevel);
        /// <summary>
        /// The initial layout includes the automatic-transfer rows; Init removes them when the
        /// firmware check fails, so the list order here is also what Init's insert positions rely
        /// on.
        /// </summary>
        internal TKLSItemBle()
        {
            PrefixFw = TklsConsts.TypePrefixFw.TKLS;
            listConfigurationCellItem.Add(configurationCellVrFw);
            listConfigurationCellItem.Add(new ConfigurationCellItem(String.Empty, String.Empty, 0, ConfigurationCellType.ReadonlyEmpty));
            listConfigurationCellItem.Add(configurationCellBtId);
            listConfigurationCellItem.Add(new ConfigurationCellItem(String.Empty, String.Empty, 0, ConfigurationCellType.ReadonlyEmpty));
            listConfigurationCellItem.Add(configurationCellFullTank);
            listConfigurationCellItem.Add(configurationCellEmptyTank);
            listConfigurationCellItem.Add(new ConfigurationCellItem(String.Empty, String.Empty, 0, ConfigurationCellType.ReadonlyEmpty));
            listConfigurationCellItem.Add(configurationCellAddr);
            listConfigurationCellItem.Add(configurationCellBaudRate);
            listConfigurationCellItem.Add(configurationCellAutoTransferSpace);
            listConfigurationCellItem.Add(configurationCellAutomaticDataTransfer);
            listConfigurationCellItem.Add(configurationCellAutoTransferInterval);
            listConfigurationCellItem.Add(new ConfigurationCellItem(String.Empty, String.Empty, 0, ConfigurationCellType.ReadonlyEmpty));
            listConfigurationCellItem.Add(configurationCellIntervalAveraging);
            listConfigurationCellItem.Add(new ConfigurationCellItem(String.Empty, String.Empty, 0, ConfigurationCellType.ReadonlyEmpty));
            listConfigurationCellItem.Add(configurationCellMinLevel);
            listConfigurationCellItem.Add(configurationCellMaxLevel);
            listConfigurationCellItem.Add(new ConfigurationCellItem(String.Empty, String.Empty, 0, ConfigurationCellType.ReadonlyEmpty));
            listConfigurationCellItem.Add(configurationCellFormatIndications);
            listConfigurationCellItem.Add(configurationCellProtocol);
            listConfigurationCellItem.Add(new ConfigurationCellItem(String.Empty, String.Empty, 0, ConfigurationCellType.ReadonlyEmpty));
            listConfigurationCellItem.Add(configurationCellTypeOutputSignal);
            listConfigurationCellItem.Add(configurationCellFrequencyFullTank);
            listConfigurationCellItem.Add(configurationCellFrequencyEmptyTank);
        }
        internal override void Init(IndividualSensorSettings individualSensorSettings, TklsConsts.DeviceBaseParam deviceBaseParam)
        {
            // Only DeviceLlsParam is handled; any other parameter type leaves every cell
            // unchanged.
            DeviceLlsParam deviceLlsParam = deviceBaseParam as DeviceLlsParam;
            if (deviceLlsParam != null)
            {
                configurationCellVrFw = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellVrFw, individualSensorSettings.GetStringNumberFW());
                configurationCellFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFullTank, deviceLlsParam.fullTank.ToString());
                configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellEmptyTank, deviceLlsParam.emptyTank.ToString());
                configurationCellAddr = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAddr, deviceLlsParam.addr.ToString());
                configurationCellBaudRate = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBaudRate, deviceLlsParam.baudRate.ToString());
                // The label is switched before the value update, so the row reads as an averaging
                // interval when typeAveraging is 0 and as a weight factor otherwise.
                configurationCellIntervalAveraging.NameCell = deviceLlsParam.typeAveraging == 0 ? AGResources.StringAveragingInterval : AGResources.StringWeightFactorPr;
                configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellIntervalAveraging,
                    deviceLlsParam.averagingTime.ToString());
                // SearchByTag turns the numeric code from the device into display text from the
                // matching table; the same approach is used for the readings format, the output
                // signal type and the auto-issue mode.
                configurationCellProtocol = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellProtocol, SearchByTag(ArrayFormatModbus_1_60, deviceLlsParam.protocol));
                configurationCellFormatIndications = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFormatIndications, SearchByTag(ArrayFormatIndications, deviceLlsParam.outFormat));
                configurationCellTypeOutputSignal = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellTypeOutputSignal, SearchByTag(ArrayTypeOutputSignal, deviceLlsParam.outFreqMode));
                configurationCellFrequencyFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFrequencyFullTank, deviceLlsParam.freqFullTank.ToString());
                configurationCellFrequencyEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellFrequencyEmptyTank, deviceLlsParam.freqEmptyTank.ToString());

                string stringBtId = deviceLlsParam.GetStringBtId();
                // An empty identifier string falls back to the dashes placeholder so the row never
                // shows blank.
                configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellBtId, stringBtId.Length > 0 ? stringBtId : "-------");

                // The automatic-transfer rows exist only when CheckFW passes for TKLS with 150;
                // otherwise all three rows are taken out of the list below.
                if (individualSensorSettings.CheckFW(TklsConsts.TypePrefixFw.TKLS, 150))
                {
                    // The Contains check keeps repeated Init calls from inserting the rows twice.
                    // Both rows go in at the same index, so the second insert pushes the first one
                    // down. The result is baud rate, then the space, then the automatic-transfer
                    // row, as in the constructor.
                    if (!listConfigurationCellItem.Contains(configurationCellAutomaticDataTransfer))
                    {
                        int insertIndex = listConfigurationCellItem.IndexOf(configurationCellBaudRate) + 1;
                        listConfigurationCellItem.Insert(insertIndex, configurationCellAutomaticDataTransfer);
                        listConfigurationCellItem.Insert(insertIndex, configurationCellAutoTransferSpace);
                    }
                    configurationCellAutomaticDataTransfer = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAutomaticDataTransfer, SearchByTag(ArrayModeAutoIssue, deviceLlsParam.modeAutoIssue));

                    // The interval row is shown only when auto-issue mode is nonzero, and is
                    // placed right after the automatic-transfer row.
                    if (deviceLlsParam.modeAutoIssue != 0)
                    {
                        if (!listConfigurationCellItem.Contains(configurationCellAutoTransferInterval))
                        {
                            int insertIndex = listConfigurationCellItem.IndexOf(configurationCellAutomaticDataTransfer) + 1;
                            listConfigurationCellItem.Insert(insertIndex, configurationCellAutoTransferInterval);
                        }
                        configurationCellAutoTransferInterval = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellAutoTransferInterval, deviceLlsParam.intervalIssue.ToString());
                    }
                    else
                    {
                        listConfigurationCellItem.Remove(configurationCellAutoTransferInterval);
                    }
                }
                else
                {
                    // Removing all three rows lets a later Init with newer firmware insert them
                    // again through the Contains checks above.
                    listConfigurationCellItem.Remove(configurationCellAutoTransferSpace);
                    listConfigurationCellItem.Remove(configurationCellAutomaticDataTransfer);
                    listConfigurationCellItem.Remove(configurationCellAutoTransferInterval);
                }

                // These defaults stay in effect on older firmware when rangeOut is neither 0 nor
                // 1.
                int maxRange = 4095, minRange = 0;

                // When CheckFW passes for TKLS with 155, the device reports both range endpoints
                // directly; otherwise rangeOut selects one of two fixed ranges, 0..4095 or
                // 0..1023.
                if (individualSensorSettings.CheckFW(TklsConsts.TypePrefixFw.TKLS, 155))
                {
                    minRange = deviceLlsParam.rangeOutEmpty;
                    maxRange = deviceLlsParam.rangeOutFull;
                }
                else
                {
                    switch (deviceLlsParam.rangeOut)
                    {
                        case 0:
                            minRange = 0;
                            maxRange = 4095;
                            break;
                        case 1:
                            minRange = 0;
                            maxRange = 1023;
                            break;
                    }
                }
                configurationCellMinLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellMinLevel, minRange.ToString());
                configurationCellMaxLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem, configurationCellMaxLevel, maxRange.ToString());
            }
        }
    }
}
