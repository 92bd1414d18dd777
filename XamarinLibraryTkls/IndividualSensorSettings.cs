using TklsConsts;

namespace XamarinLibraryTkls
{
   /// <summary>
   /// What the app keeps for one sensor, by its name: password and Bluetooth PIN, the firmware it reported,
   /// its output signal mode and the object card.
   /// </summary>
   public class IndividualSensorSettings
   {
      public string password { get; set; } = "testtest";
      public string pin { get; set; } = string.Empty;
      public int numberFW { get; set; }
      public TypePrefixFw prefixFW { get; set; }
      public int outFreqMode { get; set; }
      public string vehicleModel { get; set; } = string.Empty;
      public string vehicleNumber { get; set; } = string.Empty;
      public string tank { get; set; } = string.Empty;
      public string comments { get; set; } = string.Empty;

      /// <summary>
      /// The firmware as the sensor names it, e.g. numberFW 155 of a TKLS gives "TKLS-01.55".
      /// </summary>
      public string GetStringNumberFW()
      {
         return string.Format("{0}-{1:d2}.{2:d2}", prefixFW, numberFW / 100, numberFW % 100);
      }

      /// <summary>
      /// True for a firmware of this family whose number (major*100+minor) is at least minNumberFw.
      /// </summary>
      public bool CheckFW(TypePrefixFw prefix, int minNumberFw = 0)
      {
         return prefixFW == prefix && numberFW >= minNumberFw;
      }

      /// <summary>
      /// True for a firmware of either family.
      /// </summary>
      public bool CheckFW(TypePrefixFw prefix1, TypePrefixFw prefix2)
      {
         return prefixFW == prefix1 || prefixFW == prefix2;
      }

      /// <summary>
      /// Takes the password of a write that set one; false if the write did not.
      /// </summary>
      public bool SetNewPassword(DeviceBaseParam written)
      {
         if (written != null && written.NeedUpdateContains(TKLSConfigConst.PARAM_SET_PASS))
         {
            password = written.NewPassStr;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Takes the PIN of a write that set one; false if the write did not.
      /// </summary>
      public bool SetNewPin(DeviceBaseParam written)
      {
         if (written != null && written.NeedUpdateContains(TKLSConfigConst.PARAM_BT_PIN))
         {
            pin = written.GetStringBtPin();
            return true;
         }
         return false;
      }
   }
}
