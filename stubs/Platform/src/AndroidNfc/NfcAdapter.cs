// Stand-in for Android.Nfc and Android.Nfc.Tech (Android can't run here): the phone's NFC adapter with reader
// mode and foreground dispatch, the tags it finds, and the NfcV technology through which a tag is talked to.
// The tags are those of the simulated wireless sensors (NfcField brings one to the phone); a tag lost from the
// field stays lost, as on Android, and a new presentation gives a new Tag.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.BLE.Simulation;

namespace Android.Nfc
{
   [Flags]
   public enum NfcReaderFlags
   {
      NfcA = 1,
      NfcB = 2,
      NfcF = 4,
      NfcV = 8,
      NfcBarcode = 16
   }

   public sealed class NfcAdapter : Java.Lang.Object
   {
      public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
      public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
      public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
      public const string ExtraTag = "android.nfc.extra.TAG";

      public interface IReaderCallback
      {
         void OnTagDiscovered(Tag tag);
      }

      /// <summary>
      /// The phone's adapter; DRAMETO_ANDROID_NFC=none gives a phone without NFC, =off one with NFC switched off.
      /// </summary>
      internal static readonly NfcAdapter Default = System.Environment.GetEnvironmentVariable("DRAMETO_ANDROID_NFC") == "none"
         ? null : new NfcAdapter { IsEnabled = System.Environment.GetEnvironmentVariable("DRAMETO_ANDROID_NFC") != "off" };

      readonly object _lock = new object();
      Activity _readerActivity;
      IReaderCallback _readerCallback;
      NfcReaderFlags _readerFlags;
      Activity _dispatchActivity;

      NfcAdapter()
      {
      }

      public static NfcAdapter GetDefaultAdapter(Context context) => Default;

      /// <summary>
      /// NFC is switched on; the simulated user may switch it.
      /// </summary>
      public bool IsEnabled { get; set; }

      /// <summary>
      /// Polls for tags of the flagged technologies and hands each found one to callback, a tag already in
      /// the field at once.
      /// </summary>
      public void EnableReaderMode(Activity activity, IReaderCallback callback, NfcReaderFlags flags, Bundle extras)
      {
         lock (_lock)
         {
            _readerActivity = activity;
            _readerCallback = callback;
            _readerFlags = flags;
         }
         Discover(Simulation.NfcField.Current);
      }

      public void DisableReaderMode(Activity activity)
      {
         lock (_lock)
         {
            if (_readerActivity == activity)
            {
               _readerActivity = null;
               _readerCallback = null;
            }
         }
      }

      /// <summary>
      /// Hands each found tag to activity as a new intent (ActionTagDiscovered, the tag in ExtraTag); the filters
      /// and tech lists are not looked at, as with null ones every tag is taken.
      /// </summary>
      public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
      {
         lock (_lock)
         {
            _dispatchActivity = activity;
         }
         Discover(Simulation.NfcField.Current);
      }

      public void DisableForegroundDispatch(Activity activity)
      {
         lock (_lock)
         {
            if (_dispatchActivity == activity)
            {
               _dispatchActivity = null;
            }
         }
      }

      /// <summary>
      /// A tag came into the field: reader mode takes it before foreground dispatch; with neither it is ignored.
      /// </summary>
      internal void Discover(Tag tag)
      {
         IReaderCallback callback;
         Activity dispatchActivity;
         lock (_lock)
         {
            callback = (_readerFlags & NfcReaderFlags.NfcV) != 0 ? _readerCallback : null;
            dispatchActivity = _readerCallback == null ? _dispatchActivity : null;
         }
         if (tag == null || !IsEnabled)
         {
            return;
         }
         if (callback != null)
         {
            callback.OnTagDiscovered(tag);
         }
         else if (dispatchActivity != null)
         {
            var intent = new Intent(ActionTagDiscovered);
            intent.PutExtra(ExtraTag, tag);
            dispatchActivity.PerformNewIntent(intent);
         }
      }
   }

   /// <summary>
   /// A tag in the field: the NFC tag of one simulated wireless sensor.
   /// </summary>
   public sealed class Tag : Java.Lang.Object, IParcelable
   {
      internal Tag(SimulatedSensor sensor)
      {
         Sensor = sensor;
      }

      internal SimulatedSensor Sensor { get; }

      internal bool IsLost { get; private set; }

      internal void Lose()
      {
         IsLost = true;
      }
   }

   public class TagLostException : Java.IO.IOException
   {
      public TagLostException(string message) : base(message)
      {
      }
   }
}

namespace Android.Nfc.Tech
{
   /// <summary>
   /// ISO 15693 access to a tag. The simulated sensors' tags take the frames of TklsConsts through Transceive and
   /// answer them as the sensor does.
   /// </summary>
   public sealed class NfcV : Java.Lang.Object
   {
      readonly Tag _tag;
      bool _isConnected;

      NfcV(Tag tag)
      {
         _tag = tag;
      }

      public static NfcV Get(Tag tag) => tag == null ? null : new NfcV(tag);

      public void Connect()
      {
         if (_tag.IsLost)
         {
            throw new TagLostException("Tag was lost.");
         }
         _isConnected = true;
      }

      public byte[] Transceive(byte[] data)
      {
         if (!_isConnected)
         {
            throw new InvalidOperationException("Call connect() first!");
         }
         if (_tag.IsLost)
         {
            throw new TagLostException("Tag was lost.");
         }
         return _tag.Sensor.AnswerNfc(data) ?? throw new Java.IO.IOException("Transceive failed");
      }
   }
}

namespace Android.Nfc.Simulation
{
   /// <summary>
   /// The space before the phone's NFC antenna, where a test or the host holds a wireless sensor's tag.
   /// </summary>
   public static class NfcField
   {
      static Tag _current;

      internal static Tag Current => _current;

      /// <summary>
      /// Brings the tag of the wireless sensor (LSWL or AMWL of the sensors file) with this name to the phone,
      /// taking away the one there before; false when no such sensor has a tag.
      /// </summary>
      public static bool Present(string name)
      {
         var sensor = System.Linq.Enumerable.FirstOrDefault(SimulatedSensors.All, s => s.Name == name && s.HasNfcTag);
         if (sensor == null)
         {
            return false;
         }
         Remove();
         _current = new Tag(sensor);
         Console.WriteLine($"[nfc] tag of {name} at the phone");
         NfcAdapter.Default?.Discover(_current);
         return true;
      }

      /// <summary>
      /// Takes the tag away: its Tag is lost for good.
      /// </summary>
      public static void Remove()
      {
         var tag = _current;
         _current = null;
         tag?.Lose();
      }
   }
}
