using System;
using XamarinLibraryNfc.Models;
using TklsConstsNfc = XamarinLibraryTkls.CoreTkls.Consts.TklsConsts;

namespace XamarinLibraryNfc.CoreTkwl
{
   public enum NfcTkwIlteration
   {
      /// <summary>
      /// запись режима
      /// </summary>
      ЗАПИСЬ,
      /// <summary>
      /// запись пароля и режима
      /// </summary>
      ЗАПИСЬ_ПАРОЛЯ
   }

   /// <summary>
   /// The outcome of a password check or a write through the NFC tag.
   /// </summary>
   public class NfcTkwlArgs : EventArgs
   {
      public bool IsSuccess { get; internal set; }

      public string MessageError { get; internal set; }

      public NfcTkwIlteration TypeCommnad { get; internal set; }

      public NfcDeviceParam NfcDeviceParam { get; internal set; }
   }

   /// <summary>
   /// What the tag said about its sensor.
   /// </summary>
   public class NfcTkwlEeprom : EventArgs
   {
      public TklsConstsNfc.ELoaderCmd ELoaderCmd { get; internal set; }

      /// <summary>
      /// The sensor's name, e.g. "LSWL-300452", as it advertises itself over Bluetooth.
      /// </summary>
      public string SerialName { get; internal set; }

      public TklsConstsNfc.StatusWirelessSensor State { get; internal set; }

      public override string ToString()
      {
         return $"NFC {ELoaderCmd}: {SerialName}, {State}";
      }
   }

   /// <summary>
   /// A reply of the tag that can't be read: the loader code says why.
   /// </summary>
   public class PacketErrorArgs : EventArgs
   {
      public global::TklsConsts.ELoaderCmd ELoaderCmd { get; internal set; }
   }
}
