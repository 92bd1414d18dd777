namespace XamarinLibraryTkls.Devices
{
   /// <summary>
   /// An angle sensor found by the scan (AMWL): its angle and battery as the list row shows them.
   /// </summary>
   public class DeviceAngle : BaseDeviceBle
   {
      string _strAngle, _strBatteryLevel;

      public string StrAngle
      {
         get { return _strAngle; }
         internal set { SetProperty(ref _strAngle, value); }
      }

      public string StrBatteryLevel
      {
         get { return _strBatteryLevel; }
         internal set { SetProperty(ref _strBatteryLevel, value); }
      }

      internal override void UpdateFrom(BaseDeviceBle other)
      {
         base.UpdateFrom(other);
         var angle = (DeviceAngle)other;
         StrAngle = angle.StrAngle;
         StrBatteryLevel = angle.StrBatteryLevel;
      }
   }
}
