namespace XamarinLibraryTkls.CoreTkls.Consts
{
   /// <summary>
   /// Constants of the wireless sensors (LSWL, AMWL) as their NFC tag reports them.
   /// </summary>
   public static class TklsConsts
   {
      /// <summary>
      /// Mode of a wireless sensor: the byte of its status block (TklsConsts.StatusWirelessSensor).
      /// </summary>
      public enum StatusWirelessSensor : byte
      {
         /// <summary>
         /// заводские настройки: the protective mode a sensor leaves the factory in
         /// </summary>
         ПОСТАВЛЕНЫ_ЗАВОДСКИЕ_НАСТРОЙКИ = global::TklsConsts.StatusWirelessSensor.DstDeactivate,
         /// <summary>
         /// хранение: the sensor sleeps
         /// </summary>
         ОПУЩЕННЫЙ = global::TklsConsts.StatusWirelessSensor.DstOff,
         /// <summary>
         /// настройка: the sensor can be configured over Bluetooth
         /// </summary>
         НАСТРОЕННЫЙ = global::TklsConsts.StatusWirelessSensor.DstConfigure,
         /// <summary>
         /// работа: the sensor sends its readings
         /// </summary>
         ИДЕТ_РАБОТА = global::TklsConsts.StatusWirelessSensor.DstWork
      }

      /// <summary>
      /// What a reply of the NFC tag carries.
      /// </summary>
      public enum ELoaderCmd
      {
         /// <summary>
         /// The sensor's memory as a whole: serial, firmware and mode.
         /// </summary>
         ReadAllEeprom
      }
   }
}
