/*
 * Declares a contract that exposes the BLE device object a page uses.
 */
using XamarinLibraryTkls.Devices;

namespace DrameTo.Classes
{
    internal interface IBaseBlePage
    {
        BaseDeviceBle DeviceBlePage { get; }
    }
}
