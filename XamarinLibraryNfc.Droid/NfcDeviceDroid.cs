/*
 * Android tag wrapper that hands the shared device base an Android reader interface.
 */
using XamarinLibraryNfc.CoreSt.Reader;
using XamarinLibraryNfc.Droid.CoreSt.Reader;

namespace XamarinLibraryNfc.Droid
{
    class NfcDeviceDroid : NfcDeviceBase
    {
        internal NfcDeviceDroid(Android.Nfc.Tag tag) : base(AndroidReaderInterface.NewInstance(tag))
        {
        }
    }
}
