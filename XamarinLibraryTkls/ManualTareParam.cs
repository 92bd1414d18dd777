namespace XamarinLibraryTkls
{
   /// <summary>The settings of a manual calibration.</summary>
   public class ManualTareParam
   {
      public TypeValueTableTare typeValueTableTare;
      /// <summary>Litres between two rows (0..10000); 0 leaves the litres of a new row to be typed.</summary>
      public int StepTareLits;
      /// <summary>Rows are added by themselves once the level is stable and has risen.</summary>
      public bool IsAutoSubstitution;
      /// <summary>Seconds from a stable level to the row added by itself (0..60).</summary>
      public int TimeFix;
      /// <summary>ADC counts the level may move and still be stable (1..20).</summary>
      public int deviation = 5;
   }
}
