namespace XamarinLibraryTkls
{
   /// <summary>
   /// The settings of an automatic calibration, sent to the sensor with DeviceLlsParam.SetOnlyAutoTareParam:
   /// the sensor pumps fuel into the tank through a flow meter and records a point at every step.
   /// </summary>
   public class AutoTareParam
   {
      /// <summary>Litres of the tank being calibrated (1..10000).</summary>
      public uint tank = 100;
      /// <summary>Points of the table (1..50).</summary>
      public uint colPoints = 10;
      /// <summary>ADC counts the level may move while a point is measured (1..20).</summary>
      public uint diviation = 5;
      /// <summary>Seconds the level is measured at a point (1..60).</summary>
      public uint timeout = 5;
      /// <summary>Litres of the tank the pump draws from (0..10000).</summary>
      public uint volume;
      /// <summary>The flow meter's pulses per litre, times 100.</summary>
      public uint paramVZO = 10000;
      public TypeValueTableTare typeValueTableTare;
   }
}
