namespace XamarinLibraryTkls
{
   /// <summary>The unfinished manual tare table, kept between visits of the manual calibration.</summary>
   public class ManualTareBackup
   {
      public TarePoint[] array { get; set; }
   }
}
