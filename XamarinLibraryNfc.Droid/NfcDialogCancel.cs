/*
 * Negative-button listener for the NFC scanning dialog that stops the reader's listening session.
 */
using Android.Content;

namespace XamarinLibraryNfc.Droid
{
    class NfcDialogCancel : Java.Lang.Object, IDialogInterfaceOnClickListener
    {
        ReaderNfcDevice _readerNfcDevice;

        internal NfcDialogCancel(ReaderNfcDevice readerNfcDevice)
        {
            _readerNfcDevice = readerNfcDevice;
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            _readerNfcDevice?.StopListening();
        }
    }
}
