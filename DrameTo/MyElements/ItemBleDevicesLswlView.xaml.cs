/*
 * Shows one level sensor's readings in a list item. SetInfo fills the tank gauge and the
 * temperature, raw frequency, level, battery and vertical-angle fields from a DeviceLlsParam,
 * colours the stability status and battery fields, and passes the error code to ViewErrorToLabel.
 * The battery-replacement warning is toggled only after the voltage stays on the other side of the
 * threshold for many SetInfo calls in a row, using a counter kept across calls. The password
 * methods return objects built by static DeviceBaseParam helpers, while SetMeasuringParam and Init
 * do nothing.
 */
using DrameTo.Classes;
using DrameTo.Resource;
using NLog;
using System;
using Plugin.BLE.Abstractions;
using TklsConsts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;

namespace DrameTo.MyElements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemBleDevicesLswlView : ItemBleDevicesBaseView, IItemBleLsView
    {
        public ItemBleDevicesLswlView()
        {
            InitializeComponent();
            // The item starts with the replace-battery text set, and a green no-error message
            // until the first SetInfo call overwrites it.
            lReplaceSensorBattery.Text = AGResources.StringReplaceSensorBattery.ToUpper();
            labelError.Text = AGResources.StringNoErrorIsFound.ToUpper();
            labelError.TextColor = _colorG;
        }

        public Xamarin.Forms.View Control
        {
            get { return this; }
        }

        private const int CRITICAL_V_BAT_MV = 2900;
        private const int CNT_REPLACE_SENSOR_BATTERY = 30;

        private int _cntReplaceSensorBattery;

        public void SetInfo(CalculationDrawParam calculationDrawParam, DeviceBaseParam deviceBaseParam, sbyte deviceLlsError)
        {
            if (deviceBaseParam is DeviceLlsParam deviceLlsParam)
            {
                // With no calculation parameters the gauge and percent label show 0.
                var levelPercent = calculationDrawParam?.GetLevelPercent(deviceLlsParam.levelTank) ?? 0;
                tankControl.SetPercentLevel(levelPercent);
                ltextTemperature.Text = deviceLlsParam.temperature.ToString();
                ltextLevelFirst.Text = deviceLlsParam.rawFreq.ToString();
                ltextLevelAdc.Text = deviceLlsParam.levelTank.ToString();
                ltextLevelBattery.Text = deviceLlsParam.VbatMv.ToString();
                ltextVerticalDeviation.Text = deviceLlsParam.AngleVert.ToString();

                // A nonzero error code hides the percent and replaces the stability text with
                // yellow dashes, while the raw readings above are still shown.
                if (deviceLlsError == 0)
                {
                    lLevelPercent.Text = $"{levelPercent:d}%";
                    if (deviceLlsParam.IsStableStatus)
                    {
                        lStatusStable.TextColor = _colorG;
                        lStatusStable.Text = AGResources.StringStable;
                    }
                    else
                    {
                        lStatusStable.TextColor = _colorR;
                        lStatusStable.Text = AGResources.StringStabilization;
                    }
                }
                else
                {
                    lLevelPercent.Text = @"--%";
                    lStatusStable.TextColor = _colorY;
                    lStatusStable.Text = "----------";
                }

                // A reading of exactly 2900 mV counts as low. The counter sets a delay before the
                // warning changes state. Starting from 0 with the warning visible, each high
                // reading adds one, and on the 32nd high reading in a row the counter reaches 31,
                // which is more than 30, so the warning is hidden. Any reading that agrees with
                // the current warning state resets the counter.
                if (deviceLlsParam.VbatMv > CRITICAL_V_BAT_MV)
                {
                    ltextLevelBattery.TextColor = _colorY;
                    ltextmv.TextColor = _colorY;

                    if (lReplaceSensorBattery.IsVisible)
                    {
                        if (_cntReplaceSensorBattery > CNT_REPLACE_SENSOR_BATTERY)
                        {
                            lReplaceSensorBattery.IsVisible = false;
                            _cntReplaceSensorBattery = 0;
                        }
                        else
                        {
                            _cntReplaceSensorBattery++;
                        }
                    }
                    else
                    {
                        _cntReplaceSensorBattery = 0;
                    }
                }
                else
                {
                    ltextLevelBattery.TextColor = _colorR;
                    ltextmv.TextColor = _colorR;

                    // The warning already matches a low reading, so the count for the opposite
                    // change starts again from zero.
                    if (lReplaceSensorBattery.IsVisible)
                    {
                        _cntReplaceSensorBattery = 0;
                    }
                    else
                    {
                        if (_cntReplaceSensorBattery > CNT_REPLACE_SENSOR_BATTERY)
                        {
                            lReplaceSensorBattery.IsVisible = true;
                            _cntReplaceSensorBattery = 0;
                        }
                        else
                        {
                            _cntReplaceSensorBattery++;
                        }
                    }
                }
            }
            // This runs even when the parameters are not a DeviceLlsParam, so the error label is
            // always updated.
            ViewErrorToLabel(labelError, deviceLlsError);
        }

        public void SetMeasuringParam(DeviceBaseParam deviceBaseParam)
        {
        }

        public void UpdateRssi(int rssi)
        {
            ltextRssi.Text = rssi.ToString();
        }

        public void Init(TypePrefixFw prefixFw, Action updateIndicatorVisible, BaseDeviceBle deviceBle,
            IndividualSensorSettings individualSensorSettings)
        {
        }

        public DeviceBaseParam ResetNullPassword(string newPassword, DeviceBaseParam oldDeviceBaseParam)
        {
            // The old parameters are not used; the result comes only from the new password.
            return DeviceBaseParam.WritePasswordWithoutCheck(newPassword);
        }

        public DeviceBaseParam CheckPass(string passToWrite, DeviceBaseParam oldDeviceBaseParam)
        {
            return DeviceBaseParam.OnlyCheckPass(passToWrite);
        }
    }
}
