namespace TklsConsts
{
   /// <summary>
   /// Tags of the base parameters as the sensor page names them; the values are TKLSConfigConst's.
   /// </summary>
   public enum SettingsAddressItem : byte
   {
      FirmwareVersion = TKLSConfigConst.PARAM_FW,
      PasswordConfig = TKLSConfigConst.PARAM_SET_PASS,
      Pin = TKLSConfigConst.PARAM_BT_PIN,
   }
}
