/*
 * Byte tags for a further group of device parameters, each paired with an OFFSET_ value. These
 * follow the naming of the TKLSConfigConst OFFSET_ values, which DeviceBaseParam adds to the read
 * position to step past a tagged field.
 */
namespace TklsConsts
{
   public class TKAMConfigConst
   {
      public const byte PARAM_SET_ZERO = 0x0E;
      public const byte OFFSET_PARAM_SET_ZERO = 0x02;

      public const byte PARAM_OUTPUT_MODE_1 = 0x20;
      public const byte OFFSET_PARAM_OUTPUT_MODE_1 = 0x02;

      public const byte PARAM_OUTPUT_MODE_2 = 0x21;
      public const byte OFFSET_PARAM_OUTPUT_MODE_2 = 0x02;

      /// <summary>
      /// Numbered pairs such as _1 and _2 use consecutive tags. The zero, output-mode tags take 2
      /// bytes each, and the vibration, delay and level tags take 3.
      /// </summary>
      public const byte PARAM_VIBRATION = 0x1D;
      public const byte OFFSET_PARAM_VIBRATION = 0x03;

      public const byte PARAM_DELAY_BEGIN_1 = 0x26;
      public const byte OFFSET_PARAM_DELAY_BEGIN_1 = 0x03;

      public const byte PARAM_DELAY_BEGIN_2 = 0x27;
      public const byte OFFSET_PARAM_DELAY_BEGIN_2 = 0x03;

      public const byte PARAM_DELAY_END_1 = 0x28;
      public const byte OFFSET_PARAM_DELAY_END_1 = 0x03;

      public const byte PARAM_DELAY_END_2 = 0x29;
      public const byte OFFSET_PARAM_DELAY_END_2 = 0x03;

      public const byte PARAM_LEVEL_UP_1 = 0x22;
      public const byte OFFSET_PARAM_LEVEL_UP_1 = 0x03;

      public const byte PARAM_LEVEL_UP_2 = 0x23;
      public const byte OFFSET_PARAM_LEVEL_UP_2 = 0x03;

      public const byte PARAM_LEVEL_DOWN_1 = 0x24;
      public const byte OFFSET_PARAM_LEVEL_DOWN_1 = 0x03;

      public const byte PARAM_LEVEL_DOWN_2 = 0x25;
      public const byte OFFSET_PARAM_LEVEL_DOWN_2 = 0x03;


   }
}
