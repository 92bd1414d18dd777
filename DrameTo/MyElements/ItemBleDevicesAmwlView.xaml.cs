/*
 * Shows one angle sensor's live readings in a list item and sends its zero-level command over
 * Bluetooth. Init must run first: it stores the firmware prefix, the device, its settings and an
 * indicator callback, which the set-zero button then uses. SetMeasuringParam tracks the running
 * vibration peak, and SetInfo displays it alongside roll, tangage, vertical angle, temperature,
 * battery and output levels. ResetNullPassword and CheckPass choose which parameter packet to
 * write with a password, and use the zero-level packet when the old parameters still flag it for
 * update.
 */
using System;

using DrameTo.Resource;
using TklsConsts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static TklsConsts.DeviceBaseParam;
using XamarinLibraryTkls;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Devices;

namespace DrameTo.MyElements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemBleDevicesAmwlView : ContentView, IItemBleLsView
    {
        public View Control => this;
        /// <summary>
        /// Peak vibration since creation or the last reset; only SetMeasuringParam raises it. For
        /// example, readings 3, 7, 5 leave 7.
        /// </summary>
        short _maxVibration;
        private Action _updateIndicatorVisible;
        private BaseDeviceBle _deviceBle;
        private IndividualSensorSettings _individualSensorSettings;
        public ItemBleDevicesAmwlView()
        {
            InitializeComponent();
            bResetPeakValue.TextButton = AGResources.StringReset.ToUpper();
            // Updates the label at once instead of waiting for the next SetInfo call.
            bResetPeakValue.callback = () =>
            {
                _maxVibration = 0;
                lTextVibrationPeakValue.Text = _maxVibration.ToString();
            };
            bSetAngleZero.TextButton = AGResourcesTkam.StringSetZeroLevel.ToUpper();
            // Init must have run first, because the device and the password come from the fields
            // it sets.
            bSetAngleZero.callback = () =>
            {
                _updateIndicatorVisible?.Invoke();
                BluetoothService.WriteParam(_deviceBle, DeviceAngleParam.OnlyWriteLevelZero(_individualSensorSettings.password));
            };
        }

        /// <summary>
        /// Parameters of any other type leave every label unchanged.
        /// </summary>
        public void SetInfo(Classes.CalculationDrawParam calculationDrawParam, DeviceBaseParam deviceBaseParam, sbyte deviceError)
        {
            if (deviceBaseParam is DeviceAngleParam param)
            {
                angleControl.SetAngle(param.Roll, param.Tangage);
                lVertAngle.Text = param.AngleVert.ToString();
                lTangage.Text = param.Tangage.ToString();
                lRoll.Text = param.Roll.ToString();
                lTextVibration.Text = param.Vibration.ToString();
                // Shows the stored peak, so it lags behind until SetMeasuringParam has seen the
                // new reading.
                lTextVibrationPeakValue.Text = _maxVibration.ToString();
                lTextTemperature.Text = param.Temperature.ToString();
                lTextLevelBattery.Text = param.VbatMv.ToString();
                lTextOutput1.Text = Convert.ToInt32(param.LevelOutput1).ToString();
                lTextOutput2.Text = Convert.ToInt32(param.LevelOutput2).ToString();
            }
        }

        public void SetMeasuringParam(DeviceBaseParam deviceBaseParam)
        {
            if (deviceBaseParam is DeviceAngleParam param)
            {
                if (_maxVibration < param.Vibration)
                    _maxVibration = param.Vibration;
            }
        }

        public void UpdateRssi(int rssi)
        {
            lTextRssi.Text = rssi.ToString();
        }

        public void Init(TypePrefixFw prefixFw, Action updateIndicatorVisible, BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            angleControl.Init(prefixFw);
            _updateIndicatorVisible = updateIndicatorVisible;
            _deviceBle = deviceBle;
            _individualSensorSettings = individualSensorSettings;
        }

        public DeviceBaseParam ResetNullPassword(string newPassword, DeviceBaseParam oldDeviceBaseParam)
        {
            if (oldDeviceBaseParam is DeviceAngleParam param)
            {
                // The zero-level command is still pending, so the packet carries it together with
                // the new password.
                if (param.NeedUpdateContains(TKAMConfigConst.PARAM_SET_ZERO))
                {
                    var zeroLevelParam = DeviceAngleParam.WritePasswordLevelZeroWithoutCheck(newPassword);
                    // A null result falls through to the plain password write below.
                    if (zeroLevelParam != null)
                        return zeroLevelParam;
                }
            }
            // Used for non-angle parameters or when no zero-level update is pending.
            return DeviceBaseParam.WritePasswordWithoutCheck(newPassword);
        }

        public DeviceBaseParam CheckPass(string passToWrite, DeviceBaseParam oldDeviceBaseParam)
        {
            if (oldDeviceBaseParam is DeviceAngleParam param)
            {
                if (param.NeedUpdateContains(TKAMConfigConst.PARAM_SET_ZERO))
                {
                    // Sends the pending zero-level command with the password instead of a bare
                    // password check.
                    return DeviceAngleParam.OnlyWriteLevelZero(passToWrite);
                }
            }
            return DeviceBaseParam.OnlyCheckPass(passToWrite);
        }
    }
}
