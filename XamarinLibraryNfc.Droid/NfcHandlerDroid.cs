/*
 * Android implementation of the NFC handler, combining adapter capability checks with a start/stop
 * scanning API and the host activity's lifecycle forwarding. Start passes a message and a
 * 60-second timeout to the ReaderNfcDevice, which calls back into CallListeningStatusChanged. That
 * callback raises the status event and shows or dismisses a non-cancelable scanning dialog. Tags
 * reach TagDiscovered from the reader, are wrapped and initialised asynchronously, and
 * OnTagDiscovered is then raised on the main thread. The host activity must forward OnNewIntent,
 * OnResume and OnPause for pausing and foreground dispatch to work.
 */
using Android.App;
using Android.Content.PM;
using Android.Nfc;
using System;
using XamarinLibraryNfc.CoreSt.Reader;

namespace XamarinLibraryNfc.Droid
{
    class NfcHandlerDroid : INfcHandler
    {
        readonly Activity _activity;

        readonly NfcAdapter _nfcAdapter;
        ReaderNfcDevice _readerNfcDevice;

        AlertDialog _adScaningNfc;
        string _alertMessage;

        public event TagListeningStatusChangedEventHandler OnTagListeningStatusChanged;
        public event TagDiscoveredEventHandler OnTagDiscovered;

        public bool IsSupported => _nfcAdapter != null;

        public bool IsAvailable
        {
            get
            {
                // Permission is checked before the adapter, so a device with NFC hardware still
                // reports unavailable without the NFC permission.
                if (_activity.CheckCallingOrSelfPermission("android.permission.NFC") != Permission.Granted)
                {
                    return false;
                }
                return _nfcAdapter != null;
            }
        }

        public bool IsEnabled => _nfcAdapter != null && _nfcAdapter.IsEnabled;

        internal NfcHandlerDroid(Activity activity, Action<string> logInfo)
        {
            _activity = activity;
            // The adapter is null on devices without NFC hardware, which is what IsSupported and
            // IsEnabled test.
            _nfcAdapter = NfcAdapter.GetDefaultAdapter(activity);
            // The reader keeps a back-reference to this handler and calls
            // CallListeningStatusChanged and TagDiscovered on it.
            _readerNfcDevice = new ReaderNfcDevice(activity, this, logInfo);
        }

        internal void OnNewIntent(Android.Content.Intent intent)
        {
            _readerNfcDevice?.OnNewIntent(intent);
        }

        internal void OnResume()
        {
            _readerNfcDevice?.OnResume();
        }

        internal void OnPause()
        {
            _readerNfcDevice?.OnPause();
        }

        internal void CallListeningStatusChanged(bool isListening)
        {
            // Subscribers are optional; the dialog below is shown or dismissed whether or not
            // anyone handles the event.
            if (OnTagListeningStatusChanged != null)
            {
                OnTagListeningStatusChanged(isListening);
                System.Diagnostics.Trace.WriteLine("NFC: CallListeningStatusChanged()\r");
            }

            if (isListening)
            {
                // The null check keeps a single dialog; it uses the message saved by the most
                // recent Start.
                if (_adScaningNfc == null)
                {
                    var view = Android.Views.LayoutInflater.From(_activity).Inflate(Resource.Layout.imageLayout, null);
                    var tv = (Android.Widget.TextView)view.FindViewById(Resource.Id.dialog_textview)!;
                    tv.Text = _alertMessage;
                    // Non-cancelable, so back or outside taps do not close it; only the negative
                    // button closes it, stopping listening, which re-enters here with false.
                    _adScaningNfc = new AlertDialog.Builder(_activity).
                        SetCancelable(false)
                        .SetView(view)
                        .SetNegativeButton(Resource.String.mtrl_picker_cancel, new NfcDialogCancel(_readerNfcDevice))
                        .Create();

                    _adScaningNfc.Show();
                }
            }
            else
            {
                // Nulling after Dismiss lets the next listening session build a fresh dialog with
                // the new message.
                if (_adScaningNfc != null)
                {
                    _adScaningNfc.Dismiss();
                    _adScaningNfc = null;
                }
            }
        }

        internal void CallOnTagDiscovered(INfcDevice tagInfo)
        {
            if (OnTagDiscovered!=null)
            {
                OnTagDiscovered(tagInfo);
                System.Diagnostics.Trace.WriteLine("NFC: OnTagDiscovered()\r");
            }
        }

        /// <summary>
        /// Stopping also dismisses the dialog through the status callback.
        /// </summary>
        internal void Destroy()
        {
            _readerNfcDevice?.StopListening();
        }

        internal void TagDiscovered(Android.Nfc.Tag tag)
        {
            // A null tag, for example from an intent without the tag extra, is ignored.
            if(tag != null)
            {
                NfcDeviceDroid device = new NfcDeviceDroid(tag);
                // ContinueWith runs whether initialisation succeeded or faulted, so subscribers
                // receive the device in both cases, on the main thread.
                device.InitDeviceAsync().ContinueWith(res =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        CallOnTagDiscovered(device);
                    });
                });
            }
        }

        public void Start(string alertMessage)
        {
            _alertMessage = alertMessage;
            // isResume false makes the reader stop any current session first, so repeated Start
            // calls reset the timeout and recreate the dialog.
            _readerNfcDevice?.StartListening(TimeSpan.FromSeconds(60), false);
        }

        public void Stop()
        {
            _readerNfcDevice?.StopListening();
        }

        public void Stop(string message)
        {
            _readerNfcDevice?.StopListening();
            // The toast is shown after stopping, so the dialog is already dismissed.
            Android.Widget.Toast.MakeText(_activity, message, Android.Widget.ToastLength.Long)?.Show();
        }

        public void EnableNfc()
        {
            // Exceptions from launching the settings screen are swallowed, so a device lacking
            // that activity does nothing instead of crashing.
            try
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= 16) //Android JellyBean
                    _activity.StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionNfcSettings));
                else
                    _activity.StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionWirelessSettings));
            }
            catch (Exception)
            {
            }
        }
    }
}
