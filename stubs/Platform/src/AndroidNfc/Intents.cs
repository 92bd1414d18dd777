// Stand-in for the parts of Android.Content, Android.App, Android.OS, Android.Provider, Java.Lang and Java.IO
// that the NFC reader uses (Android can't run here): intents with flags and parcelable extras, pending intents,
// intent filters, the settings screens' actions, Java classes and I/O errors.
using System;
using System.Collections.Generic;

namespace Android.Content
{
   [Flags]
   public enum ActivityFlags
   {
      SingleTop = 0x20000000
   }

   public partial class Intent
   {
      readonly Dictionary<string, Java.Lang.Object> _extras = new Dictionary<string, Java.Lang.Object>();

      /// <summary>
      /// An intent for the activity of type type (its class is not looked at).
      /// </summary>
      public Intent(Context packageContext, Type type)
      {
      }

      public Intent AddFlags(ActivityFlags flags) => this;

      public Intent PutExtra(string name, Android.OS.IParcelable value)
      {
         _extras[name] = (Java.Lang.Object)value;
         return this;
      }

      public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;

      /// <summary>
      /// The extra when it is of the class asked for, else null.
      /// </summary>
      public Java.Lang.Object GetParcelableExtra(string name, Java.Lang.Class clazz)
      {
         var value = GetParcelableExtra(name);
         return value != null && clazz.Type.IsInstanceOfType(value) ? value : null;
      }
   }

   public class IntentFilter : Java.Lang.Object
   {
   }
}

namespace Android.OS
{
   public interface IParcelable
   {
   }
}

namespace Android.App
{
   [Flags]
   public enum PendingIntentFlags
   {
      Mutable = 0x02000000
   }

   /// <summary>
   /// An intent to start an activity later; NfcAdapter's foreground dispatch hands its tags to the activity
   /// that asked for them.
   /// </summary>
   public sealed class PendingIntent : Java.Lang.Object
   {
      PendingIntent()
      {
      }

      public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags) =>
         new PendingIntent();
   }
}

namespace Android.Provider
{
   public static partial class Settings
   {
      public const string ActionNfcSettings = "android.settings.NFC_SETTINGS";
      public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";
   }
}

namespace Java.Lang
{
   public sealed class Class : Object
   {
      Class(System.Type type)
      {
         Type = type;
      }

      public System.Type Type { get; }

      public static Class FromType(System.Type type) => new Class(type);
   }
}

namespace Java.IO
{
   public class IOException : System.Exception
   {
      public IOException(string message) : base(message)
      {
      }
   }
}
