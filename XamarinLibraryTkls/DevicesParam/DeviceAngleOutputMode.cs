namespace XamarinLibraryTkls.DevicesParam
{
   /// <summary>
   /// What an AMWL output follows; the values are the tags of TKLSStringConst.ArrayOutputsModeAmwl.
   /// </summary>
   public enum DeviceAngleOutputMode : byte
   {
      ByThreshold1 = 0,
      OutRange = 1,
      Hysteresis = 2,
      Hysteresis2 = 3,
      DeltaThreshold = 4,
      Pump = 5,
      Vibrotation = 6,
      Temperature = 7,
      InclinationRoll = 8,
      InclinationTangage = 9
   }
}
