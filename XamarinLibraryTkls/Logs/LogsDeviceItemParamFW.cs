namespace XamarinLibraryTkls
{
   /// <summary>The firmware version of a firmware-update log entry.</summary>
   public class LogsDeviceItemParamFW
   {
      public string verFW;
   }
}
