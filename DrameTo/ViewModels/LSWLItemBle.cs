/*
 * Builds the ordered list of settings cells for an LSWL-prefixed Bluetooth device and fills it
 * from the device's parameters. The constructor adds the cells to the inherited
 * listConfigurationCellItem in a fixed order, with empty cells separating the groups. Init is then
 * called with the sensor settings and device parameters, and acts only when those parameters are a
 * DeviceLlsParam. For each cell it passes the list and the current cell to
 * ConfigurationCellItem.UpdateValueCell and stores the returned cell back in the field, so later
 * updates start from that returned cell.
 */
using System;

using XamarinLibraryTkls;
using DevicesParam = XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTklsPages;

using TklsConsts;

namespace DrameTo.ViewModels
{
    internal class LSWLItemBle:LsItemBleBase
    {
       
        #region private 

        /// <summary>
        /// Holds "0" until Init fills it with the firmware number string.
        /// </summary>
        private ConfigurationCellItem configurationCellVrFw = new ConfigurationCellItem(
            DrameTo.Resource.AGResources.StringFirmwareVersion,
            "0",
            0,
            ConfigurationCellType.CellEntryBleReadTransparent
        );


        /// <summary>
        /// Starts with a row of dashes, the same text Init writes when the device reports an empty
        /// identifier.
        /// </summary>
        private ConfigurationCellItem configurationCellBtId = new ConfigurationCellItem(
            DrameTo.Resource.AGResources.StringIdentifier,
            "-------",
            0,
            ConfigurationCellType.CellEntryBleReadTransparentBtId
        );
        private ConfigurationCellItem configurationCellFullTank = new ConfigurationCellItem(
            DrameTo.Resource.AGResources.StringFullTank,
            "0",
            0,
            ConfigurationCellType.CellEntryFreqLim
        );
        private ConfigurationCellItem configurationCellEmptyTank = new ConfigurationCellItem(
            DrameTo.Resource.AGResources.StringEmptyTank,
            "0",
            0,
            ConfigurationCellType.CellEntryFreqMax
        );
        private ConfigurationCellItem configurationCellIntervalAveraging = new ConfigurationCellItem(
            DrameTo.Resource.AGResources.StringAveragingInterval,
            "0",
            0,
            ConfigurationCellType.CellEntryTimePeriod
        );
        private ConfigurationCellItem configurationCellMinLevel = new ConfigurationCellItem(
            DrameTo.Resource.AGResources.StringMinLevel,
            "0",
            0,
            ConfigurationCellType.CellEntryDifferenceFreq
        );
        private ConfigurationCellItem configurationCellMaxLevel = new ConfigurationCellItem(
            DrameTo.Resource.AGResources.StringMaxLevel,
            "0",
            0,
            ConfigurationCellType.CellEntryDifferenceFreqPf
        );
        private ConfigurationCellItem configurationCellFormatIndications = new ConfigurationCellItem(
            DrameTo.Resource.AGResources.StringReadingsFormat,
            "0",
            0,
            ConfigurationCellType.CellEntryLen
        );

        #endregion

        #region public

        /// <summary>
        /// The order of the Add calls is the order of the list; cells built from two empty strings
        /// sit between groups.
        /// </summary>
        internal LSWLItemBle()
        {
            // Sets the prefix before any cell is added.
            PrefixFw = TypePrefixFw.LSWL;
            listConfigurationCellItem.Add(configurationCellVrFw);
           listConfigurationCellItem.Add(new ConfigurationCellItem(
                    string.Empty,
                    string.Empty
                ));

            #region Device Type


          listConfigurationCellItem.Add(configurationCellBtId);

            listConfigurationCellItem.Add(new ConfigurationCellItem(
                    string.Empty,
                    string.Empty
                ));
            #endregion

            #region Phisical Property

            listConfigurationCellItem.Add(configurationCellFullTank);
            listConfigurationCellItem.Add(configurationCellEmptyTank);
            listConfigurationCellItem.Add(new ConfigurationCellItem(
                    string.Empty,
                    string.Empty
                ));
            #endregion
         


            #region Signal Processing

            listConfigurationCellItem.Add(configurationCellIntervalAveraging);

            listConfigurationCellItem.Add(new ConfigurationCellItem(
                    string.Empty,
                    string.Empty
                ));
            #endregion
          
            
            #region Output Mode

            listConfigurationCellItem.Add(configurationCellMinLevel);
            listConfigurationCellItem.Add(configurationCellMaxLevel);
            listConfigurationCellItem.Add(new ConfigurationCellItem(
                    string.Empty,
                    string.Empty
                ));
            #endregion

            #region Readings Format

            listConfigurationCellItem.Add(configurationCellFormatIndications);

            #endregion


        }

        internal override void Init(IndividualSensorSettings individualSensorSettings,
             TklsConsts.DeviceBaseParam deviceBaseParam)
        {

            // Any other parameter type leaves every cell as it was, so Init does nothing for it.
            if (deviceBaseParam is DevicesParam.DeviceLlsParam deviceLlsParam)
            {

                // The firmware value comes from the per-sensor settings, not from the device
                // parameter object.
                configurationCellVrFw = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                  configurationCellVrFw, individualSensorSettings.GetStringNumberFW());
            
                configurationCellFullTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                    configurationCellFullTank, deviceLlsParam.fullTank.ToString());
                configurationCellEmptyTank = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                    configurationCellEmptyTank, deviceLlsParam.emptyTank.ToString());
                // An empty identifier falls back to the dashes. For example, "" becomes "-------",
                // while any non-empty identifier is shown as returned.
                string stringBtId = deviceLlsParam.GetStringBtId();
                configurationCellBtId = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                   configurationCellBtId, stringBtId.Length > 0 ? stringBtId : "-------");

                // The output range is mapped so that rangeOutEmpty fills the minimum-level cell
                // and rangeOutFull fills the maximum-level cell.
                configurationCellMinLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                   configurationCellMinLevel, deviceLlsParam.rangeOutEmpty.ToString());
                configurationCellMaxLevel = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                   configurationCellMaxLevel, deviceLlsParam.rangeOutFull.ToString());



                // The label is switched before the update, so the cell passed to UpdateValueCell
                // already has the right name. A typeAveraging of 0 gives the averaging-interval
                // label, and any other value gives the weight-factor label. In both cases the
                // value shown is averagingTime.
                configurationCellIntervalAveraging.NameCell = (deviceLlsParam.typeAveraging == 0) ? DrameTo.Resource.AGResources.StringAveragingInterval : DrameTo.Resource.AGResources.StringWeightFactorPr;

                configurationCellIntervalAveraging = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                   configurationCellIntervalAveraging, deviceLlsParam.averagingTime.ToString());
                // outFormat is looked up as a tag in ArrayFormatIndications, so the cell holds the
                // matching text rather than the raw number.
                configurationCellFormatIndications = ConfigurationCellItem.UpdateValueCell(listConfigurationCellItem,
                   configurationCellFormatIndications, TKLSStringConst.SearchByTag(TKLSStringConst.ArrayFormatIndications, deviceLlsParam.outFormat));
            }

        }




        #endregion
    }
}
