/*
 * Defines the contract for a list item that displays one BLE device. The item exposes its view, is
 * set up through Init, and accepts device info, measuring parameters and RSSI updates. It also
 * handles password reset and password checks, each returning device parameters.
 */
using Xamarin.Forms;

using DrameTo.Classes;

using XamarinLibraryTkls.Devices;
using TklsConsts;


namespace DrameTo.MyElements
{
    interface IItemBleLsView
    {
        View Control { get; }

        void SetInfo(CalculationDrawParam calculationDrawParam, DeviceBaseParam deviceBaseParam, sbyte deviceError);
        void SetMeasuringParam(DeviceBaseParam deviceBaseParam);
        void UpdateRssi(int rssi);
        void Init(TypePrefixFw prefixFw, System.Action updateIndicatorVisible,
            BaseDeviceBle deviceBle, XamarinLibraryTkls.IndividualSensorSettings individualSensorSettings);

        DeviceBaseParam ResetNullPassword(string newPassword, DeviceBaseParam oldDeviceBaseParam);
        DeviceBaseParam CheckPass(string passToWrite, DeviceBaseParam oldDeviceBaseParam);
    }
}
