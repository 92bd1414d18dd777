using System.Collections.Generic;

namespace XamarinLibraryTkls.DevicesParam
{
   /// <summary>
   /// Tags of the readings a connected sensor sends with command 0xF6 (2 bytes each unless named 1), and the
   /// little-endian values of a parameter block.
   /// </summary>
   internal static class TKLSMeasuringConst
   {
      internal const byte CMD_MEASURING = 0xF6;

      internal const byte LEVEL = 0x50;
      internal const byte RAW_FREQ = 0x51;
      internal const byte OUT_FREQ = 0x52;
      /// <summary>1 byte, signed, °C.</summary>
      internal const byte TEMPERATURE = 0x53;
      internal const byte ROLL = 0x54;
      internal const byte TANGAGE = 0x55;
      internal const byte ANGLE_VERT = 0x56;
      internal const byte VBAT_MV = 0x57;
      /// <summary>1 byte: bit 0 level stable, bits 1 and 2 the outputs.</summary>
      internal const byte STATUS = 0x58;
      /// <summary>1 byte, signed: the error code, 0 for none.</summary>
      internal const byte ERROR = 0x59;
      /// <summary>1 byte: bit 0 an automatic calibration is open, bit 1 its pump runs, bit 2 its finished
      /// table waits to be read.</summary>
      internal const byte AUTOTARE_FLAGS = 0x5A;
      /// <summary>4 bytes, in auto-calibration readings (with the state, tag 0x25): the flow meter's count.</summary>
      internal const byte COUNT_IMP = 0x5B;
      /// <summary>1 byte, in auto-calibration readings: the points recorded.</summary>
      internal const byte POINTS_PASSED = 0x5C;

      internal static int Size(byte tag)
      {
         switch (tag)
         {
            case TEMPERATURE:
            case STATUS:
            case ERROR:
            case AUTOTARE_FLAGS:
            case POINTS_PASSED:
               return 1;
            case LEVEL:
            case RAW_FREQ:
            case OUT_FREQ:
            case ROLL:
            case TANGAGE:
            case ANGLE_VERT:
            case VBAT_MV:
               return 2;
            case COUNT_IMP:
               return 4;
            default:
               return -1;
         }
      }

      internal static long Read(IList<byte> buff, int offset, int size)
      {
         long value = 0;
         for (int i = size - 1; i >= 0; i--)
         {
            value = (value << 8) | buff[offset + i];
         }
         return value;
      }

      internal static void Write(byte[] wr, int offset, long value, int size)
      {
         for (int i = 0; i < size; i++)
         {
            wr[offset + i] = (byte)((value >> (8 * i)) & 0xFF);
         }
      }
   }
}
