using System;
using TklsConsts;

namespace XamarinLibraryNfc.CoreTkwl
{
   /// <summary>
   /// The results of NfcTkwlService, raised on the UI thread.
   /// </summary>
   public class ManagerNfcEvent
   {
      public bool IsSupported { get; internal set; }

      public event EventHandler<NfcTkwlEeprom> UpdateNfcTkwlEeprom;
      public event EventHandler<NfcTkwlArgs> ResultWriteConfig;
      /// <summary>
      /// The password check before a mode write: IsSuccess tells whether the sensor took the password.
      /// </summary>
      public event EventHandler<NfcTkwlArgs> ErrorPasswordConfig;
      public event EventHandler<NfcTkwlArgs> TagOperationError;
      public event EventHandler<PacketErrorArgs> ParsePacketError;
      /// <summary>
      /// The sensor's 16-byte hash, null when it could not be read.
      /// </summary>
      public event EventHandler<byte[]> UpdateGetHash;
      public event EventHandler<ELoaderCmd> ResultResetPassword;

      internal void OnUpdateNfcTkwlEeprom(NfcTkwlEeprom e) => UpdateNfcTkwlEeprom?.Invoke(this, e);
      internal void OnResultWriteConfig(NfcTkwlArgs e) => ResultWriteConfig?.Invoke(this, e);
      internal void OnErrorPasswordConfig(NfcTkwlArgs e) => ErrorPasswordConfig?.Invoke(this, e);
      internal void OnTagOperationError(NfcTkwlArgs e) => TagOperationError?.Invoke(this, e);
      internal void OnParsePacketError(PacketErrorArgs e) => ParsePacketError?.Invoke(this, e);
      internal void OnUpdateGetHash(byte[] e) => UpdateGetHash?.Invoke(this, e);
      internal void OnResultResetPassword(ELoaderCmd e) => ResultResetPassword?.Invoke(this, e);
   }
}
