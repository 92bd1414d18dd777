namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>The sensor's answer to an event-log request (its first payload byte); the names are shown.</summary>
   public enum eLoaderCmds : byte
   {
      /// <summary>No answer came (or the link was lost).</summary>
      NO_ANSWER = 0,
      OK = 0x80,
      /// <summary>The start is past the end of the log.</summary>
      ERR_ADDR = 0x84,
      /// <summary>Wrong password or serial number.</summary>
      ERR_PASSWORD = 0x90,
   }
}
