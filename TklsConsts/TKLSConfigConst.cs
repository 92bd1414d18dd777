using System;

namespace TklsConsts
{
   public class TKLSConfigConst
   {
      /// <summary>
      /// Tags of the base parameters. Each OFFSET and BLOCK_SIZE value is the full block length,
      /// tag byte included, as in TKAMConfigConst.
      /// </summary>
      public const byte PARAM_SERIAL = 0x06;
      public const byte OFFSET_PARAM_SERIAL = 0x05;

      public const byte PARAM_STATUS = 0x07;
      public const byte OFFSET_PARAM_STATUS = 0x05;

      public const byte PARAM_FW = 0x08;
      public const byte OFFSET_PARAM_FW = 0x11;

      public const byte PARAM_DEV_FLAGS = 0x09;
      public const byte OFFSET_PARAM_DEV_FLAGS = 0x05;

      public const byte PARAM_SET_PASS = 0x12;
      public const byte OFFSET_PARAM_SET_PASS = 0x09;
      public const byte BLOCK_SIZE_PASS = 0x09;

      public const byte PARAM_BLUETOOTH_ID = 0x2C;
      public const byte OFFSET_PARAM_BLUETOOTH_ID = 0x08;
      public const byte BLOCK_SIZE_BT_ID = 0x08;

      public const byte PARAM_BT_PIN = 0x2F;
      public const byte OFFSET_PARAM_BT_PIN = 0x05;
      public const byte BLOCK_SIZE_BT_PIN = 0x05;

      public const byte PARAM_ADVERTISING = 0x30;
      public const byte OFFSET_PARAM_ADVERTISING = 0x02;
      public const byte BLOCK_SIZE_ADVERTISING = 0x02;

      public const byte PARAM_STATUS_SENSOR_AIR = 0x35;
      public const byte BLOCK_SIZE_STATUS_AIR_SENSOR = 0x02;

      /// <summary>
      /// 16 header bytes and the closing checksum byte.
      /// </summary>
      public const byte BLOCK_SIZE_HEADER = 0x11;

      /// <summary>
      /// Dallas/Maxim 1-Wire CRC-8 (x^8+x^5+x^4+1, reflected, initial value 0) over count bytes
      /// from offset.
      /// </summary>
      public static byte CRC_1wire(byte[] data, int offset, int count)
      {
         byte crc = 0;
         for (int i = offset; i < offset + count; i++)
         {
            byte b = data[i];
            for (int bit = 0; bit < 8; bit++)
            {
               bool mix = ((crc ^ b) & 0x01) != 0;
               crc >>= 1;
               if (mix)
               {
                  crc ^= 0x8C;
               }
               b >>= 1;
            }
         }
         return crc;
      }

      /// <summary>
      /// The time stamp of a frame: seconds since 1970-01-01 UTC.
      /// </summary>
      public static long GetTimeSpan()
      {
         return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
      }
   }
}
