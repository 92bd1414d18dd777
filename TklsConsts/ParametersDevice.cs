namespace TklsConsts
{
   /// <summary>
   /// Tags of the level-sensor parameters, the update codes a configuration write carries.
   /// </summary>
   public enum ParametersDevice : byte
   {
      Addr = 0,
      Protocol = 1,
      BaudRate = 2,
      FullTank = 3,
      EmptyTank = 4,
      AveragingTime = 5,
      TypeAveraging = 14,
      FreqFullTank = 16,
      FreqEmptyTank = 17,
      Password = TKLSConfigConst.PARAM_SET_PASS,
      OutFormat = 26,
      TypeOutFreqMode = 34,
      TypeRangeOut = 35,
      ModeAutoIssue = 41,
      BtId = TKLSConfigConst.PARAM_BLUETOOTH_ID,
      RangeOutEmpty = 46,
      Pin = TKLSConfigConst.PARAM_BT_PIN,
      PinEnabled = TKLSConfigConst.PARAM_ADVERTISING,
   }
}
