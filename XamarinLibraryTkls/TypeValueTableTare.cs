namespace XamarinLibraryTkls
{
   /// <summary>
   /// Which reading of a tare point is the table's value; the values are the tags of
   /// TKLSStringConst.ArrayValueTableTare.
   /// </summary>
   public enum TypeValueTableTare
   {
      /// <summary>The fuel level ADC (TarePoint.parrets).</summary>
      ADC = 0,
      /// <summary>The output frequency (TarePoint.freq).</summary>
      FRQ = 1,
   }
}
