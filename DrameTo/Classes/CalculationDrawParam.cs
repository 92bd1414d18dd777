using TklsConsts;
using XamarinLibraryTkls;
using XamarinLibraryTkls.DevicesParam;

namespace DrameTo.Classes
{
    /// <summary>
    /// The output range of the level sensor, taken from its configuration, to draw the level as a
    /// percentage of the tank. Chosen as in TKLSItemBle: firmware TKLS 1.55 and later report the
    /// range itself, older ones a preset code (0 gives 0..4095, 1 gives 0..1023); AGLS and LSWL report
    /// the range itself (AGLSItemBle, LSWLItemBle). Other parameters (an angle sensor) keep 0..4095.
    /// </summary>
    public class CalculationDrawParam
    {
        private readonly int _minRange = 0;
        private readonly int _maxRange = 4095;

        public CalculationDrawParam(IndividualSensorSettings individualSensorSettings, DeviceBaseParam configParam)
        {
            if (configParam is DeviceLlsParam deviceLlsParam)
            {
                if (individualSensorSettings.CheckFW(TypePrefixFw.TKLS, 155) || individualSensorSettings.CheckFW(TypePrefixFw.AGLS, TypePrefixFw.LSWL))
                {
                    _minRange = deviceLlsParam.rangeOutEmpty;
                    _maxRange = deviceLlsParam.rangeOutFull;
                }
                else if (deviceLlsParam.rangeOut == 1)
                {
                    _maxRange = 1023;
                }
            }
        }

        /// <summary>
        /// The level as 0..100 percent of the range; an empty range gives 0.
        /// </summary>
        public int GetLevelPercent(int level)
        {
            if (_maxRange <= _minRange)
                return 0;
            int percent = (level - _minRange) * 100 / (_maxRange - _minRange);
            return percent < 0 ? 0 : percent > 100 ? 100 : percent;
        }
    }
}
