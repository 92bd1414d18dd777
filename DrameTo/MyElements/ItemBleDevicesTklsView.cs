/*
 * Shows one level sensor's readings in a list item. SetInfo copies tank level, tilt angles,
 * temperature and frequencies from a DeviceLlsParam into the labels and controls, then sets the
 * percent, stability and error text from the error code. Init sets up the angle control with the
 * firmware prefix. The password methods return parameter objects from static DeviceBaseParam
 * builders and ignore the old parameters.
 */
namespace DrameTo.MyElements
{
    using DrameTo.Classes;
    using TklsConsts;
    using XamarinLibraryTkls.DevicesParam;
    using XamarinLibraryTkls;
    using XamarinLibraryTkls.Devices;
    using System;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemBleDevicesTklsView : ItemBleDevicesBaseView, IItemBleLsView
    {
        public View Control => this;

        public ItemBleDevicesTklsView()
        {
            InitializeComponent();
            // The error label starts with the upper-cased no-error text in green until SetInfo
            // reports an error code.
            labelError.Text = DrameTo.Resource.AGResources.StringNoErrorIsFound.ToUpper();
            labelError.TextColor = _colorG;
        }

        public void SetInfo(CalculationDrawParam calculationDrawParam, DeviceBaseParam deviceBaseParam, sbyte deviceLlsError)
        {
            // Any other parameter type skips every field update; only the error label below is
            // refreshed.
            if (deviceBaseParam is DeviceLlsParam deviceLlsParam)
            {
                // With no calculation object the tank shows 0 percent, while the raw levelTank
                // value still goes to ltextLevelAdc.
                int levelPercent = calculationDrawParam?.GetLevelPercent(deviceLlsParam.levelTank) ?? 0;
                tankControl.SetPercentLevel(levelPercent);

                angleControl.SetAngle(deviceLlsParam.roll, deviceLlsParam.tangage);
                ltextAngleTangage.Text = deviceLlsParam.tangage.ToString();
                ltextAngleRoll.Text = deviceLlsParam.roll.ToString();

                ltextTemperature.Text = deviceLlsParam.temperature.ToString();
                ltextFr.Text = deviceLlsParam.outFreq.ToString();
                ltextLevelFirst.Text = deviceLlsParam.rawFreq.ToString();
                ltextLevelAdc.Text = deviceLlsParam.levelTank.ToString();

                if (deviceLlsError == 0)
                {
                    // Format d prints the integer, so 57 becomes "57%".
                    lLevelPercent.Text = $"{levelPercent:d}%";
                    if (deviceLlsParam.IsStableStatus)
                    {
                        lStatusStable.TextColor = _colorG;
                        lStatusStable.Text = Resource.AGResources.StringStable;
                    }
                    else
                    {
                        lStatusStable.TextColor = _colorR;
                        lStatusStable.Text = Resource.AGResources.StringStabilization;
                    }
                }
                else
                {
                    // The raw values written above stay on screen even when an error code is set.
                    lLevelPercent.Text = "--%";
                    lStatusStable.TextColor = _colorY;
                    lStatusStable.Text = "----------";
                }
            }
            // Runs for every call, whatever the parameter type.
            ViewErrorToLabel(labelError, deviceLlsError);
        }

        public void SetMeasuringParam(DeviceBaseParam deviceBaseParam)
        {
            
        }

        public void UpdateRssi(int rssi)
        {

        }

        public void Init(TypePrefixFw prefixFw, Action updateIndicatorVisible, BaseDeviceBle deviceBle, IndividualSensorSettings  individualSensorSettings)
        {
            // Only prefixFw is used; the other arguments are ignored.
            angleControl.Init(prefixFw);
        }

        public DeviceBaseParam ResetNullPassword(string newPassword, DeviceBaseParam oldDeviceBaseParam)
        {
            // The result depends only on newPassword.
            return DeviceBaseParam.WritePasswordWithoutCheck(newPassword);
        }

        public DeviceBaseParam CheckPass(string passToWrite, DeviceBaseParam oldDeviceBaseParam)
        {
            return DeviceBaseParam.OnlyCheckPass(passToWrite);
        }
    }
}
