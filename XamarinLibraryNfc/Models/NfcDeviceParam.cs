using System;
using System.Text;
using TklsConsts;
using WirelessState = XamarinLibraryTkls.CoreTkls.Consts.TklsConsts.StatusWirelessSensor;

namespace XamarinLibraryNfc.Models
{
   /// <summary>
   /// What a write through the NFC tag sets: the sensor's mode, and for a password write its new password.
   /// CurrentPass is the password the write is made with; NewPassStr the one the sensor keeps after it.
   /// </summary>
   public class NfcDeviceParam : DeviceBaseParam
   {
      public new WirelessState StateAirSensor
      {
         get { return (WirelessState)base.StateAirSensor; }
         set { base.StateAirSensor = (StatusWirelessSensor)value; }
      }

      /// <summary>
      /// Sets the mode; the password stays as it is.
      /// </summary>
      public static NfcDeviceParam WriteMode(string currentPass, WirelessState mode)
      {
         return Create(currentPass, currentPass, mode, TKLSConfigConst.PARAM_STATUS_SENSOR_AIR);
      }

      /// <summary>
      /// Sets the password and the mode; null unless the new password is eight bytes.
      /// </summary>
      public static NfcDeviceParam WritePasswordMode(string currentPass, string newPass, WirelessState mode)
      {
         if (Encoding.UTF8.GetByteCount(newPass ?? string.Empty) != 8)
         {
            return null;
         }
         return Create(currentPass, newPass, mode, TKLSConfigConst.PARAM_SET_PASS, TKLSConfigConst.PARAM_STATUS_SENSOR_AIR);
      }

      static NfcDeviceParam Create(string currentPass, string newPass, WirelessState mode, params byte[] update)
      {
         var param = new NfcDeviceParam { _currentPass = currentPass, _needCheckPass = true, StateAirSensor = mode };
         byte[] newPassBytes = Encoding.UTF8.GetBytes(newPass ?? string.Empty);
         Array.Copy(newPassBytes, param.pass, Math.Min(8, newPassBytes.Length));
         foreach (byte flag in update)
         {
            param.NeedUpdateAdd(flag);
         }
         return param;
      }
   }
}
