/*
 * Manages one listening session on the default NFC adapter for an activity, either through reader
 * mode with a callback or through foreground dispatch with intents. StartListening enables the
 * adapter, raises the listening status change on the handler, and arms a timer that calls
 * StopListening when the timeout expires. OnPause disables the adapter and drops the timer but
 * keeps _isListening set, so OnResume can re-enable with the same timeout. Discovered tags from
 * either path go to the handler's TagDiscovered.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using System;

namespace XamarinLibraryNfc.Droid
{
    class ReaderNfcDevice
    {
        /// <summary>
        /// Reader-mode callback forwarding each discovered tag straight to the handler.
        /// </summary>
        class MyNfcReaderCallback : Java.Lang.Object, NfcAdapter.IReaderCallback
        {
            NfcHandlerDroid _handlerNfc;

            internal MyNfcReaderCallback(NfcHandlerDroid handlerNfc)
            {
                _handlerNfc = handlerNfc;
            }

            public void OnTagDiscovered(Android.Nfc.Tag tag)
            {
                _handlerNfc.TagDiscovered(tag);
            }
        }

        /// <summary>
        /// Guards against repeated pause or resume calls having any effect.
        /// </summary>
        bool _paused;

        readonly Action<string> _logInfo;
        bool _isListening;
        TimeSpan _timeOut;
        readonly Activity _activity;
        TimerNfcDroid _timerNfc;
        readonly NfcHandlerDroid _handlerNfc;
        /// <summary>
        /// Selects the delivery path; DisableNfc reads the same flag, so it must not change while a
        /// session is active.
        /// </summary>
        bool _isForegroundDispatch = false;

        internal ReaderNfcDevice(Activity activity, NfcHandlerDroid handlerNfc, Action<string> logInfo)
        {
            _activity = activity;
            _handlerNfc = handlerNfc;
            _logInfo = logInfo;
        }

        internal void StartListening(TimeSpan timeOut, bool isResume)
        {
            // On resume the existing session is kept, so StopListening does not dismiss the dialog
            // or raise a false status.
            if (!isResume)
            {
                StopListening();
            }

            _timeOut = timeOut;
            // With no adapter nothing is enabled, the timer is not armed and _isListening stays
            // false.
            var nfc = NfcAdapter.GetDefaultAdapter(_activity);
            if (nfc != null)
            {
                _logInfo?.Invoke("Start listening NFC");
                if (_isForegroundDispatch)
                {
                    var tagDetected = new Intent(_activity, _activity.GetType()).AddFlags(ActivityFlags.SingleTop);
                    PendingIntent pendingIntent;
                    // Above Android 11 a mutability flag is required, and Mutable lets the system
                    // add the tag extra to the intent.
                    if (Build.VERSION.SdkInt > BuildVersionCodes.R)
                    {
                        pendingIntent = PendingIntent.GetActivity(_activity, 0, tagDetected, PendingIntentFlags.Mutable);
                    }
                    else
                    {
                        pendingIntent = PendingIntent.GetActivity(_activity, 0, tagDetected, 0);
                    }
                    nfc.EnableForegroundDispatch(_activity, pendingIntent, null, null);
                }
                else
                {
                    // Reader mode polls all listed technologies and delivers tags to the callback
                    // instead of through OnNewIntent.
                    nfc.EnableReaderMode(_activity, new MyNfcReaderCallback(_handlerNfc), NfcReaderFlags.NfcA | NfcReaderFlags.NfcB | NfcReaderFlags.NfcBarcode | NfcReaderFlags.NfcF | NfcReaderFlags.NfcV, null);
                }

                // Only the transition into listening is reported; a resume keeps _isListening true
                // and does not show a second dialog.
                if (!_isListening)
                {
                    _handlerNfc.CallListeningStatusChanged(true);
                }

                // The previous timer is disposed first so only one timeout is active, and each
                // start restarts the full period: paused after 50 of 60 seconds, resuming gives
                // another 60.
                _timerNfc?.Dispose();
                _timerNfc = new TimerNfcDroid(_timeOut, () => { StopListening(); });
                _isListening = true;
            }
        }

        internal void StopListening()
        {
            // The guard makes repeated calls harmless, and the timer is stopped even when not
            // listening.
            if (_isListening)
            {
                DisableNfc();
                _isListening = false;
                _handlerNfc.CallListeningStatusChanged(false);

                _logInfo?.Invoke("Stop listening NFC");
            }

            StopTimerNfc();
        }

        internal void OnNewIntent(Android.Content.Intent intent)
        {
            // Only the three NFC discovery actions are handled; other intents are ignored.
            if (intent.Action == NfcAdapter.ActionTagDiscovered ||
                intent.Action == NfcAdapter.ActionNdefDiscovered ||
                intent.Action == NfcAdapter.ActionTechDiscovered)
            {
                Tag tag;
                // API 33 and later use the typed overload; older versions use the untyped one.
                if ((int)Build.VERSION.SdkInt > 32)
                {
                    tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag, Java.Lang.Class.FromType(typeof(Tag))) as Tag;
                }
                else
                {
                    tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
                }
                // A missing extra yields null, which TagDiscovered ignores.
                _handlerNfc.TagDiscovered(tag!);
            }
        }

        internal void OnResume()
        {
            // Listening is restored only if a pause actually happened and the session was not
            // stopped in between.
            if (_paused)
            {
                _paused = false;
                if (_isListening)
                {
                    StartListening(_timeOut, true);
                }
            }
        }

        internal void OnPause()
        {
            // _isListening stays true during a pause, so the dialog remains and OnResume knows to
            // re-enable.
            if (!_paused)
            {
                _paused = true;
                if (_isListening)
                {
                    DisableNfc();
                    _logInfo?.Invoke("OnPause NFC");
                }

                // The timer is dropped while paused, so a timeout cannot fire in the background.
                StopTimerNfc();
            }
        }

        void StopTimerNfc()
        {
            if (_timerNfc != null)
            {
                _timerNfc.Dispose();
                _timerNfc = null;
            }
        }

        void DisableNfc()
        {
            // The adapter is looked up again; the null-conditional calls do nothing on devices
            // without NFC.
            var nfc = NfcAdapter.GetDefaultAdapter(_activity);

            if(_isForegroundDispatch)
            {
                nfc?.DisableForegroundDispatch(_activity);
            }
            else
            {
                nfc?.DisableReaderMode(_activity);
            }
        }
    }
}
