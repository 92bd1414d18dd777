/*
 * Gives the angle sensor's tags their byte sizes and maps them to and from the fields below.
 * ParsParam hands a new instance and the payload range to DeviceTagParam.Pars. The overrides then
 * answer for each tag: Size gives its length, SetValue stores a parsed value, GetValue gives the
 * value to send, IsConfigTag keeps vibration out of the configuration and Echoes accepts the
 * zero-level echo. The two factories build write-only instances that mark their tags with
 * NeedUpdateAdd.
 */
using System.Collections.Generic;
using TklsConsts;

namespace XamarinLibraryTkls.DevicesParam
{
   /// <summary>
   /// The configuration or the readings of an angle sensor (AMWL), parsed from the sensor's answer, and a
   /// configuration write, in blocks of TKAMConfigConst's tags. An output's mode block holds the mode in bits
   /// 0..6 and the active state in bit 7, so the mode and the active state of an output share their tag.
   /// </summary>
   public class DeviceAngleParam : DeviceTagParam
   {
      /// <summary>The tags a configuration read asks for.</summary>
      internal static readonly byte[] ReadTags =
      {
         TKLSConfigConst.PARAM_SET_PASS, TKLSConfigConst.PARAM_SERIAL, TKLSConfigConst.PARAM_STATUS, TKLSConfigConst.PARAM_FW,
         TKLSConfigConst.PARAM_DEV_FLAGS, TKLSConfigConst.PARAM_BLUETOOTH_ID, TKLSConfigConst.PARAM_BT_PIN,
         TKLSConfigConst.PARAM_ADVERTISING, TKLSConfigConst.PARAM_STATUS_SENSOR_AIR,
         TKAMConfigConst.PARAM_OUTPUT_MODE_1, TKAMConfigConst.PARAM_OUTPUT_MODE_2,
         TKAMConfigConst.PARAM_LEVEL_UP_1, TKAMConfigConst.PARAM_LEVEL_UP_2,
         TKAMConfigConst.PARAM_LEVEL_DOWN_1, TKAMConfigConst.PARAM_LEVEL_DOWN_2,
         TKAMConfigConst.PARAM_DELAY_BEGIN_1, TKAMConfigConst.PARAM_DELAY_BEGIN_2,
         TKAMConfigConst.PARAM_DELAY_END_1, TKAMConfigConst.PARAM_DELAY_END_2
      };

      // configuration
      public DeviceAngleOutputMode OutputMode1;
      public DeviceAngleOutputMode OutputMode2;
      public bool ActiveStateOutput1;
      public bool ActiveStateOutput2;
      /// <summary>
      /// The levels are signed but go out as 2 unsigned bytes; GetValue casts them to ushort and
      /// SetValue casts them back to short, so a negative level keeps its sign.
      /// </summary>
      public short LevelUp1;
      public short LevelUp2;
      public short LevelDown1;
      public short LevelDown2;
      /// <summary>
      /// The delays are unsigned 2-byte values, sent and parsed without any change of sign.
      /// </summary>
      public ushort DelayBegin1;
      public ushort DelayBegin2;
      public ushort DelayEnd1;
      public ushort DelayEnd2;

      // readings
      public short Roll;
      public short Tangage;
      public short AngleVert;
      public sbyte Temperature;
      public ushort VbatMv;
      public short Vibration;
      /// <summary>
      /// These come from bits 1 and 2 of the STATUS reading; bit 0 is not read for this family.
      /// </summary>
      public bool LevelOutput1;
      public bool LevelOutput2;

      /// <summary>
      /// Sets the present angles as the zero level, checked with the password passToWrite.
      /// </summary>
      public static DeviceAngleParam OnlyWriteLevelZero(string passToWrite)
      {
         // Only PARAM_SET_ZERO is marked, so the write carries that one tag and no value of the
         // fields.
         var param = new DeviceAngleParam { _needCheckPass = true, _currentPass = passToWrite };
         param.NeedUpdateAdd(TKAMConfigConst.PARAM_SET_ZERO);
         return param;
      }

      /// <summary>
      /// Writes a new password and the zero level in one frame, sent with the default password and not
      /// checked; null for a password WritePasswordWithoutCheck refuses.
      /// </summary>
      public static DeviceAngleParam WritePasswordLevelZeroWithoutCheck(string newPassword)
      {
         // The base class packs and validates the new password; its NewPassArray is then moved
         // onto an angle instance so the same frame can also carry the angle-only zero tag.
         DeviceBaseParam password = WritePasswordWithoutCheck(newPassword);
         if (password == null)
         {
            return null;
         }
         var param = new DeviceAngleParam { NewPassArray = password.NewPassArray };
         // Both tags are marked on one instance, so a single write sets the password and the zero
         // level together.
         param.NeedUpdateAdd(TKLSConfigConst.PARAM_SET_PASS);
         param.NeedUpdateAdd(TKAMConfigConst.PARAM_SET_ZERO);
         return param;
      }

      public static DeviceAngleParam ParsParam(IList<byte> buff, int startOffset, int len, bool isConfigRequest)
      {
         return Pars(new DeviceAngleParam(), buff, startOffset, len, isConfigRequest);
      }

      private protected override bool Echoes(byte tag, IList<byte> buff, int offset)
      {
         // The zero level has no value to compare: its echo confirms it.
         return tag == TKAMConfigConst.PARAM_SET_ZERO || base.Echoes(tag, buff, offset);
      }

      /// <summary>
      /// Vibration is a reading, so it is kept out of the configuration even where base.IsConfigTag
      /// would accept it.
      /// </summary>
      private protected override bool IsConfigTag(byte tag)
      {
         return tag != TKAMConfigConst.PARAM_VIBRATION && base.IsConfigTag(tag);
      }

      /// <summary>
      /// The zero tag and the two mode blocks are 1 byte; vibration, levels and delays are 2. Any
      /// other tag, common or a reading, takes the size TKLSMeasuringConst gives it.
      /// </summary>
      private protected override int Size(byte tag)
      {
         switch (tag)
         {
            case TKAMConfigConst.PARAM_SET_ZERO:
            case TKAMConfigConst.PARAM_OUTPUT_MODE_1:
            case TKAMConfigConst.PARAM_OUTPUT_MODE_2:
               return 1;
            case TKAMConfigConst.PARAM_VIBRATION:
            case TKAMConfigConst.PARAM_LEVEL_UP_1:
            case TKAMConfigConst.PARAM_LEVEL_UP_2:
            case TKAMConfigConst.PARAM_LEVEL_DOWN_1:
            case TKAMConfigConst.PARAM_LEVEL_DOWN_2:
            case TKAMConfigConst.PARAM_DELAY_BEGIN_1:
            case TKAMConfigConst.PARAM_DELAY_BEGIN_2:
            case TKAMConfigConst.PARAM_DELAY_END_1:
            case TKAMConfigConst.PARAM_DELAY_END_2:
               return 2;
            default:
               return TKLSMeasuringConst.Size(tag);
         }
      }

      private protected override long GetValue(byte tag)
      {
         switch (tag)
         {
            // The mode goes in bits 0..6 and the active state in bit 7, so Hysteresis (2) with an
            // active output gives 0x82 (130).
            case TKAMConfigConst.PARAM_OUTPUT_MODE_1: return (byte)OutputMode1 | (ActiveStateOutput1 ? 0x80 : 0);
            case TKAMConfigConst.PARAM_OUTPUT_MODE_2: return (byte)OutputMode2 | (ActiveStateOutput2 ? 0x80 : 0);
            // The ushort cast keeps the value in 16 bits, so -5 gives 0xFFFB (65531) rather than a
            // sign-extended long.
            case TKAMConfigConst.PARAM_LEVEL_UP_1: return (ushort)LevelUp1;
            case TKAMConfigConst.PARAM_LEVEL_UP_2: return (ushort)LevelUp2;
            case TKAMConfigConst.PARAM_LEVEL_DOWN_1: return (ushort)LevelDown1;
            case TKAMConfigConst.PARAM_LEVEL_DOWN_2: return (ushort)LevelDown2;
            case TKAMConfigConst.PARAM_DELAY_BEGIN_1: return DelayBegin1;
            case TKAMConfigConst.PARAM_DELAY_BEGIN_2: return DelayBegin2;
            case TKAMConfigConst.PARAM_DELAY_END_1: return DelayEnd1;
            case TKAMConfigConst.PARAM_DELAY_END_2: return DelayEnd2;
            // Readings and tags not listed here give 0.
            default: return 0;
         }
      }

      private protected override void SetValue(byte tag, long value)
      {
         switch (tag)
         {
            case TKAMConfigConst.PARAM_OUTPUT_MODE_1:
               // This is the inverse of GetValue: 0x82 gives mode 2 (Hysteresis) with an active
               // output, and 0x05 gives Pump with an inactive output.
               OutputMode1 = (DeviceAngleOutputMode)(value & 0x7F);
               ActiveStateOutput1 = (value & 0x80) != 0;
               break;
            case TKAMConfigConst.PARAM_OUTPUT_MODE_2:
               OutputMode2 = (DeviceAngleOutputMode)(value & 0x7F);
               ActiveStateOutput2 = (value & 0x80) != 0;
               break;
            // The short cast restores the sign of a 2-byte level, so 0xFFFB reads back as -5.
            case TKAMConfigConst.PARAM_LEVEL_UP_1: LevelUp1 = (short)value; break;
            case TKAMConfigConst.PARAM_LEVEL_UP_2: LevelUp2 = (short)value; break;
            case TKAMConfigConst.PARAM_LEVEL_DOWN_1: LevelDown1 = (short)value; break;
            case TKAMConfigConst.PARAM_LEVEL_DOWN_2: LevelDown2 = (short)value; break;
            case TKAMConfigConst.PARAM_DELAY_BEGIN_1: DelayBegin1 = (ushort)value; break;
            case TKAMConfigConst.PARAM_DELAY_BEGIN_2: DelayBegin2 = (ushort)value; break;
            case TKAMConfigConst.PARAM_DELAY_END_1: DelayEnd1 = (ushort)value; break;
            case TKAMConfigConst.PARAM_DELAY_END_2: DelayEnd2 = (ushort)value; break;
            case TKAMConfigConst.PARAM_VIBRATION: Vibration = (short)value; break;
            // Only the low byte is kept, read as signed, so 0xF6 gives -10.
            case TKLSMeasuringConst.TEMPERATURE: Temperature = (sbyte)value; break;
            case TKLSMeasuringConst.ROLL: Roll = (short)value; break;
            case TKLSMeasuringConst.TANGAGE: Tangage = (short)value; break;
            case TKLSMeasuringConst.ANGLE_VERT: AngleVert = (short)value; break;
            case TKLSMeasuringConst.VBAT_MV: VbatMv = (ushort)value; break;
            case TKLSMeasuringConst.STATUS:
               // A STATUS of 0x06 turns on both outputs, and 0x02 turns on only output 1.
               LevelOutput1 = (value & 0x02) != 0;
               LevelOutput2 = (value & 0x04) != 0;
               break;
         }
      }
   }
}
