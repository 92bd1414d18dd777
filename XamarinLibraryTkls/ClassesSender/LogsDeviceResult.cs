namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>
   /// An answer about the event log: to a read (modeReadWrite 250; the count of entries, or a page of entries
   /// from startPoint) or to a clear (modeReadWrite 242).
   /// </summary>
   public class LogsDeviceResult
   {
      public eLoaderCmds eLoaderCmd;
      public byte modeReadWrite;
      public bool readCountLogs;
      public uint countPoint;
      public uint startPoint;
      public LogsDeviceItem[] arrayLogsDeviceItem = new LogsDeviceItem[0];
   }
}
