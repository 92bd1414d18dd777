namespace XamarinLibraryTkls
{
   /// <summary>A row of a log entry's details: a changed parameter (type = its tag) or a text alone.</summary>
   public class LogsDeviceItemParam
   {
      public int type;
      public string newValue;

      public LogsDeviceItemParam(string description)
      {
         strDescription = description;
      }

      public string strDescription { get; set; }
   }
}
