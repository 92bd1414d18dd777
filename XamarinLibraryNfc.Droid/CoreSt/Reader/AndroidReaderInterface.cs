/*
 * Exposes a discovered Android tag through its NfcV technology as the shared reader interface:
 * NewInstance wraps the tag, and Connect opens the link before Transceive exchanges raw frames.
 */
using Android.Nfc;
using Android.Nfc.Tech;
using XamarinLibraryNfc.CoreSt.Reader;

namespace XamarinLibraryNfc.Droid.CoreSt.Reader
{
    /// <summary>
    /// The link to a tag through its NfcV (ISO 15693) technology.
    /// </summary>
    class AndroidReaderInterface : IReaderInterface
    {
        readonly NfcV _nfcV;

        AndroidReaderInterface(NfcV nfcV)
        {
            _nfcV = nfcV;
        }

        internal static IReaderInterface NewInstance(Tag tag)
        {
            // NfcV.Get yields null for a tag without NfcV, so such a tag fails at Connect.
            return new AndroidReaderInterface(NfcV.Get(tag));
        }

        public void Connect()
        {
            _nfcV.Connect();
        }

        public byte[] Transceive(byte[] data)
        {
            return _nfcV.Transceive(data);
        }
    }
}
