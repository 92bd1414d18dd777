using TklsConsts;

namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>The sensor's answer about its tare table.</summary>
   public class TareTableDeviceResult
   {
      /// <summary>lcOk, an error code of the sensor, or 0 when no answer came.</summary>
      public ELoaderCmd eLoaderCmd;
      /// <summary>The command answered: 0xF8 a read, 0xF9 a write.</summary>
      public byte modeReadWrite;
      /// <summary>The answer gives the number of points only (countPoint).</summary>
      public bool readCountTareTable;
      /// <summary>The points in the table, or the points written.</summary>
      public uint countPoint;
      public uint startPoint;
      /// <summary>The points read from startPoint on.</summary>
      public TarePoint[] arrayPoint;
   }
}
