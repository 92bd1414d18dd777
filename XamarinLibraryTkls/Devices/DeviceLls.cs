using TklsConsts;

namespace XamarinLibraryTkls.Devices
{
   /// <summary>
   /// A level sensor found by the scan (TKLS, AGLS, LSWL): its level and frequency (TKLS, AGLS) or level and
   /// battery (LSWL) as the list row shows them.
   /// </summary>
   public class DeviceLls : BaseDeviceBle
   {
      /// <summary>TKLS firmware below this number can't be configured here and must be updated first (the other
      /// families number their firmware on their own).</summary>
      internal const int MIN_NUMBER_FW = 130;

      string _level, _frequency, _strLevel, _strBatteryLevel;

      public StatusStabilization LevelStabilization { get; internal set; }

      public bool IsVeryOldFirmware => TypeDeviceBle == TypePrefixFw.TKLS && NumberFw < MIN_NUMBER_FW;

      public string Level
      {
         get { return _level; }
         internal set { SetProperty(ref _level, value); }
      }

      public string Frequency
      {
         get { return _frequency; }
         internal set { SetProperty(ref _frequency, value); }
      }

      public string StrLevel
      {
         get { return _strLevel; }
         internal set { SetProperty(ref _strLevel, value); }
      }

      public string StrBatteryLevel
      {
         get { return _strBatteryLevel; }
         internal set { SetProperty(ref _strBatteryLevel, value); }
      }

      internal override bool SameIcons(BaseDeviceBle other)
      {
         return base.SameIcons(other) && ((DeviceLls)other).LevelStabilization == LevelStabilization;
      }

      internal override void UpdateFrom(BaseDeviceBle other)
      {
         base.UpdateFrom(other);
         var lls = (DeviceLls)other;
         Level = lls.Level;
         Frequency = lls.Frequency;
         StrLevel = lls.StrLevel;
         StrBatteryLevel = lls.StrBatteryLevel;
      }
   }
}
