namespace XamarinLibraryTkls.DevicesParam
{
   /// <summary>The state of the sensor's automatic calibration, its code as the sensor writes and sends it.</summary>
   public enum StateAutotareEnum : byte
   {
      Stop = 0,
      /// <summary>A calibration is open, its pump stands.</summary>
      Pause = 1,
      /// <summary>The pump runs and points are recorded.</summary>
      Start = 2,
      Error = 3,
   }
}
