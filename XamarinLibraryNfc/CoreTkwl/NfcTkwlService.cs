using System;
using System.Text;
using System.Threading.Tasks;
using TklsConsts;
using TklsConsts.ClassesSender;
using Xamarin.Forms;
using XamarinLibraryNfc.CoreSt.Reader;
using XamarinLibraryNfc.Models;
using XamarinLibraryTkls.CoreTkls.Classes;
using TklsConstsNfc = XamarinLibraryTkls.CoreTkls.Consts.TklsConsts;

namespace XamarinLibraryNfc.CoreTkwl
{
   /// <summary>
   /// Talks to the wireless sensors (LSWL, AMWL) through their NFC tags with the frames of TklsConsts: reads the serial
   /// and mode of a presented tag, switches the mode, sets the password, and resets a lost password with the
   /// code support sends for the sensor's hash. Each operation runs on the tag found last; one the tag could not
   /// complete (gone, no answer) is reported through TagOperationError, and Repeat runs it on the next tag.
   /// </summary>
   public static class NfcTkwlService
   {
      const string ALERT_MESSAGE = "Hold the phone to the sensor";

      static readonly object _sync = new object();
      static readonly ManagerNfcEvent _managerNfcEvent = new ManagerNfcEvent();
      static INfcHandler _nfcHandler;
      static Action<bool> _onListeningChanged;
      static bool _isListening;
      static INfcDevice _device;
      // The password the sensor on the tag took last; a newly found tag starts with the configuration one.
      static string _currentPass = RequestWirelessSensor.PassConfig;
      static Action<INfcDevice> _lastOperation;
      static Action<INfcDevice> _repeatOperation;

      /// <summary>
      /// Binds the reader the platform registered as INfcHandler; onListeningChanged hears when listening
      /// starts and ends.
      /// </summary>
      public static ManagerNfcEvent Init(Action<bool> onListeningChanged)
      {
         _onListeningChanged = onListeningChanged;
         var nfcHandler = DependencyService.Get<INfcHandler>();
         if (nfcHandler != _nfcHandler)
         {
            if (_nfcHandler != null)
            {
               _nfcHandler.OnTagListeningStatusChanged -= NfcHandler_OnTagListeningStatusChanged;
               _nfcHandler.OnTagDiscovered -= NfcHandler_OnTagDiscovered;
            }
            _nfcHandler = nfcHandler;
            if (_nfcHandler != null)
            {
               _nfcHandler.OnTagListeningStatusChanged += NfcHandler_OnTagListeningStatusChanged;
               _nfcHandler.OnTagDiscovered += NfcHandler_OnTagDiscovered;
            }
         }
         _managerNfcEvent.IsSupported = _nfcHandler != null && _nfcHandler.IsSupported;
         return _managerNfcEvent;
      }

      public static ManagerNfcEvent GetManagerEvent()
      {
         return _managerNfcEvent;
      }

      /// <summary>
      /// Listens for tags; false when NFC is off (or missing).
      /// </summary>
      public static bool Start()
      {
         if (_nfcHandler == null || !_nfcHandler.IsEnabled)
         {
            return false;
         }
         _nfcHandler.Start(ALERT_MESSAGE);
         return true;
      }

      /// <summary>
      /// Runs the last operation again on the next tag presented, listening for it if need be.
      /// </summary>
      public static void Repeat()
      {
         lock (_sync)
         {
            _repeatOperation = _lastOperation;
         }
         if (!_isListening)
         {
            Start();
         }
      }

      /// <summary>
      /// Checks the password (ErrorPasswordConfig), then with a right one other than the configuration
      /// password switches the mode (ResultWriteConfig). A sensor still on the configuration password is left
      /// for WritePasswordMode, which gives it its own.
      /// </summary>
      public static void WriteMode(string password, TklsConstsNfc.StatusWirelessSensor mode)
      {
         Run(device =>
         {
            var param = NfcDeviceParam.WriteMode(password ?? string.Empty, mode);
            // A password of other than eight bytes can't be the sensor's, so the tag isn't asked.
            bool isValid = Encoding.UTF8.GetByteCount(password ?? string.Empty) == 8 && CheckPass(device, param);
            Post(m => m.OnErrorPasswordConfig(new NfcTkwlArgs { IsSuccess = isValid, TypeCommnad = NfcTkwIlteration.ЗАПИСЬ, NfcDeviceParam = param }));
            if (isValid)
            {
               _currentPass = password;
               if (password != RequestWirelessSensor.PassConfig)
               {
                  Write(device, param, NfcTkwIlteration.ЗАПИСЬ);
               }
            }
         });
      }

      /// <summary>
      /// Gives the sensor a new password (eight bytes) and the mode, with the password it took last.
      /// </summary>
      public static void WritePasswordMode(string newPassword, TklsConstsNfc.StatusWirelessSensor mode)
      {
         Run(device =>
         {
            var param = NfcDeviceParam.WritePasswordMode(_currentPass, newPassword, mode);
            if (param == null)
            {
               Post(m => m.OnResultWriteConfig(new NfcTkwlArgs { IsSuccess = false, TypeCommnad = NfcTkwIlteration.ЗАПИСЬ_ПАРОЛЯ }));
               return;
            }
            Write(device, param, NfcTkwIlteration.ЗАПИСЬ_ПАРОЛЯ);
         });
      }

      /// <summary>
      /// Reads the sensor's hash (UpdateGetHash), which support turns into the reset code.
      /// </summary>
      public static void GetHash()
      {
         Run(device =>
         {
            var request = new RequestGetHash();
            byte[] hash;
            try
            {
               hash = request.ParsHash(Exchange(device, request.WriteParam(), 16), 8);
            }
            catch (PacketException)
            {
               hash = null;
            }
            Post(m => m.OnUpdateGetHash(hash));
         });
      }

      /// <summary>
      /// Resets the sensor's password to the configuration one with the 16-byte code from support
      /// (ResultResetPassword).
      /// </summary>
      public static void ResetPassword(byte[] code)
      {
         Run(device =>
         {
            var request = new RequestResetPassword(code);
            ELoaderCmd result = ELoaderCmd.lcLenErr;
            try
            {
               if (request.needWriteParam)
               {
                  result = request.ParsResetPassword(Exchange(device, request.WriteParam(), 1), 8);
               }
            }
            catch (PacketException ex)
            {
               result = ex.Code;
            }
            if (result == ELoaderCmd.lcOk)
            {
               _currentPass = RequestWirelessSensor.PassConfig;
            }
            Post(m => m.OnResultResetPassword(result));
         });
      }

      static void NfcHandler_OnTagListeningStatusChanged(bool isListening)
      {
         _isListening = isListening;
         _onListeningChanged?.Invoke(isListening);
      }

      /// <summary>
      /// A new tag: reads it, or runs the operation that Repeat holds.
      /// </summary>
      static void NfcHandler_OnTagDiscovered(INfcDevice device)
      {
         Action<INfcDevice> operation;
         lock (_sync)
         {
            _device = device;
            _currentPass = RequestWirelessSensor.PassConfig;
            operation = _repeatOperation ?? ReadAllEeprom;
            _repeatOperation = null;
         }
         Run(operation);
      }

      static void ReadAllEeprom(INfcDevice device)
      {
         byte[] reply = Exchange(device, new RequestWirelessSensor().WriteParam(), 0);
         var param = DeviceBaseParam.ParsParamBase(reply, 8, reply.Length - 9, false);
         if (!param.NeedUpdateParsContains(TKLSConfigConst.PARAM_SERIAL) || !param.NeedUpdateParsContains(TKLSConfigConst.PARAM_FW)
            || !param.NeedUpdateParsContains(TKLSConfigConst.PARAM_STATUS_SENSOR_AIR))
         {
            throw new PacketException(ELoaderCmd.lcLenErr);
         }
         var eeprom = new NfcTkwlEeprom
         {
            ELoaderCmd = TklsConstsNfc.ELoaderCmd.ReadAllEeprom,
            SerialName = $"{param.prefixFW}-{param.serial}",
            State = (TklsConstsNfc.StatusWirelessSensor)param.StateAirSensor
         };
         Post(m => m.OnUpdateNfcTkwlEeprom(eeprom));
      }

      /// <summary>
      /// The tag sends back the password block only for the right password.
      /// </summary>
      static bool CheckPass(INfcDevice device, NfcDeviceParam param)
      {
         byte[] reply = Exchange(device, param.CheckPass(), 0);
         return DeviceBaseParam.ParsParamBase(reply, 8, reply.Length - 9, false).IsValidPassword;
      }

      /// <summary>
      /// The write succeeded when the tag echoes every value written.
      /// </summary>
      static void Write(INfcDevice device, NfcDeviceParam param, NfcTkwIlteration type)
      {
         byte[] reply = Exchange(device, param.WriteParam(), 0);
         bool isSuccess = param.CheckPacket(reply, 8, reply.Length - 9);
         if (isSuccess)
         {
            _currentPass = param.NewPassStr;
         }
         Post(m => m.OnResultWriteConfig(new NfcTkwlArgs { IsSuccess = isSuccess, TypeCommnad = type, NfcDeviceParam = param }));
      }

      /// <summary>
      /// Sends a frame and returns the tag's answer: the same layout, the command echoed, at least payload
      /// bytes between the header and the CRC.
      /// </summary>
      static byte[] Exchange(INfcDevice device, byte[] frame, int payload)
      {
         byte[] reply = device.Transceive(frame);
         if (reply == null || reply.Length < 9 + payload || (reply[0] | (reply[1] << 8)) != reply.Length)
         {
            throw new PacketException(ELoaderCmd.lcLenErr);
         }
         if (TKLSConfigConst.CRC_1wire(reply, 0, reply.Length - 1) != reply[reply.Length - 1])
         {
            throw new PacketException(ELoaderCmd.lcCrcErr);
         }
         if (reply[6] != frame[6] || reply[7] != frame[7])
         {
            throw new PacketException(ELoaderCmd.lcCmdErr);
         }
         return reply;
      }

      /// <summary>
      /// Runs an operation on the tag in the background, one at a time.
      /// </summary>
      static void Run(Action<INfcDevice> operation)
      {
         Task.Run(() =>
         {
            lock (_sync)
            {
               _lastOperation = operation;
               try
               {
                  if (_device == null)
                  {
                     throw new InvalidOperationException("No sensor tag found yet");
                  }
                  operation(_device);
               }
               catch (PacketException ex)
               {
                  Post(m => m.OnParsePacketError(new PacketErrorArgs { ELoaderCmd = ex.Code }));
               }
               catch (Exception ex)
               {
                  Post(m => m.OnTagOperationError(new NfcTkwlArgs { IsSuccess = false, MessageError = ex.Message }));
               }
            }
         });
      }

      static void Post(Action<ManagerNfcEvent> raise)
      {
         Device.BeginInvokeOnMainThread(() => raise(_managerNfcEvent));
      }

      class PacketException : Exception
      {
         internal PacketException(ELoaderCmd code) : base(code.ToString())
         {
            Code = code;
         }

         internal ELoaderCmd Code { get; }
      }
   }
}
