/*
 * Maps the level sensor's own tags to their byte sizes and to its configuration and reading
 * fields, in both directions. ParsParam passes a new instance and the payload range to
 * DeviceTagParam.Pars, which relies on the overrides. Size gives each tag's length. SetValue
 * stores a parsed value, splitting multi-field tags into their fields. For writes, GetValue packs
 * the fields into one value for each tag. Bytes builds the 10-byte auto-calibration block itself.
 * SetOnlyAutoTareParam and SetOnlyStateAutotare mark a single tag, so a write carries just that
 * setting.
 */
using System.Collections.Generic;
using TklsConsts;

namespace XamarinLibraryTkls.DevicesParam
{
   /// <summary>
   /// The configuration or the readings of a level sensor (TKLS, AGLS, LSWL), parsed from the sensor's answer,
   /// and a configuration write: each field is sent with its tag (the update code the configuration pages mark
   /// with NeedUpdateAdd) as a block of the tag and its little-endian value.
   /// </summary>
   public class DeviceLlsParam : DeviceTagParam
   {
      /// <summary>
      /// These are the tag codes of the level sensor's own parameters; ReadTags, Size, GetValue and
      /// SetValue each switch on them.
      /// </summary>
      public const byte PARAM_ADDR = 0x00;
      public const byte PARAM_PROTOCOL = 0x01;
      public const byte PARAM_BAUD_RATE = 0x02;
      public const byte PARAM_FULL_TANK = 0x03;
      public const byte PARAM_EMPTY_TANK = 0x04;
      public const byte PARAM_AVERAGING_TIME = 0x05;
      public const byte PARAM_TYPE_AVERAGING = 0x0E;
      public const byte PARAM_FREQ_FULL_TANK = 0x10;
      public const byte PARAM_FREQ_EMPTY_TANK = 0x11;
      public const byte PARAM_OUT_FORMAT = 0x1A;
      public const byte PARAM_OUT_FREQ_MODE = 0x22;
      public const byte PARAM_RANGE_OUT = 0x23;
      /// <summary>Mode, then interval.</summary>
      public const byte PARAM_AUTO_ISSUE = 0x29;
      /// <summary>Minimum level, then maximum level, 2 bytes each.</summary>
      public const byte PARAM_RANGE_OUT_LEVELS = 0x2E;
      public const byte PARAM_ACC_ACTIVATE = 0x3A;
      /// <summary>Auto-calibration settings: tank (2 bytes), points, deviation, period, pump tank (2), pulses per
      /// litre ×100 (3).</summary>
      public const byte PARAM_AUTO_TARE = 0x24;
      public const byte PARAM_STATE_AUTOTARE = 0x25;

      /// <summary>The tags a configuration read asks for.</summary>
      internal static readonly byte[] ReadTags =
      {
         TKLSConfigConst.PARAM_SET_PASS, TKLSConfigConst.PARAM_SERIAL, TKLSConfigConst.PARAM_STATUS, TKLSConfigConst.PARAM_FW,
         TKLSConfigConst.PARAM_DEV_FLAGS, TKLSConfigConst.PARAM_BLUETOOTH_ID, TKLSConfigConst.PARAM_BT_PIN,
         TKLSConfigConst.PARAM_ADVERTISING, TKLSConfigConst.PARAM_STATUS_SENSOR_AIR,
         PARAM_ADDR, PARAM_PROTOCOL, PARAM_BAUD_RATE, PARAM_FULL_TANK, PARAM_EMPTY_TANK, PARAM_AVERAGING_TIME,
         PARAM_TYPE_AVERAGING, PARAM_FREQ_FULL_TANK, PARAM_FREQ_EMPTY_TANK, PARAM_OUT_FORMAT, PARAM_OUT_FREQ_MODE,
         PARAM_RANGE_OUT, PARAM_AUTO_ISSUE, PARAM_RANGE_OUT_LEVELS, PARAM_ACC_ACTIVATE
      };

      // configuration
      public byte addr;
      public byte protocol;
      public uint baudRate;
      public uint fullTank;
      public uint emptyTank;
      /// <summary>
      /// The averaging time is held as an int but goes out as 1 byte: GetValue casts it to byte, so
      /// 300 would be sent as 44.
      /// </summary>
      public int averagingTime;
      public byte typeAveraging;
      /// <summary>
      /// Both frequencies are ints held in 2 bytes; values above 65535 lose their high bits in
      /// GetValue.
      /// </summary>
      public int freqFullTank;
      public int freqEmptyTank;
      public byte outFormat;
      public byte outFreqMode;
      public byte rangeOut;
      /// <summary>
      /// These two share PARAM_AUTO_ISSUE: the mode is the low byte and the interval is the next
      /// byte.
      /// </summary>
      public byte modeAutoIssue;
      public int intervalIssue;
      /// <summary>
      /// These share the 4-byte PARAM_RANGE_OUT_LEVELS: the empty level is bits 0..15 and the full
      /// level is bits 16..31.
      /// </summary>
      public ushort rangeOutEmpty;
      public ushort rangeOutFull;
      public bool AccActivate;
      /// <summary>
      /// This is only written, through Bytes. SetValue has no case for PARAM_AUTO_TARE, so a parsed
      /// answer leaves this object as it was created.
      /// </summary>
      public AutoTareParam autoTareParam = new AutoTareParam();
      public StateAutotareEnum stateAutotareEnum;

      // readings
      public ushort levelTank;
      public ushort rawFreq;
      public ushort outFreq;
      public sbyte temperature;
      public short roll;
      public short tangage;
      public short AngleVert;
      public ushort VbatMv;
      public bool IsStableStatus;
      public sbyte DeviceError;
      /// <summary>
      /// These are bits 0, 1 and 2 of AUTOTARE_FLAGS; a value of 5 sets TaringProcessStarted and
      /// NeedReadFinishedCalibrationTable but not IsPump.
      /// </summary>
      public bool TaringProcessStarted, IsPump, NeedReadFinishedCalibrationTable;
      /// <summary>The flow meter's count, both edges of each pulse.</summary>
      public uint countImp;
      public byte CountPointsPassed;

      /// <summary>
      /// This replaces the whole settings object and marks only its tag. SetOnlyStateAutotare below
      /// does the same for the state.
      /// </summary>
      public void SetOnlyAutoTareParam(AutoTareParam param)
      {
         autoTareParam = param;
         NeedUpdateAdd(PARAM_AUTO_TARE);
      }

      public void SetOnlyStateAutotare(StateAutotareEnum state)
      {
         stateAutotareEnum = state;
         NeedUpdateAdd(PARAM_STATE_AUTOTARE);
      }

      public static DeviceLlsParam ParsParam(IList<byte> buff, int startOffset, int len, bool isConfigRequest)
      {
         return Pars(new DeviceLlsParam(), buff, startOffset, len, isConfigRequest);
      }

      /// <summary>
      /// Sizes here must agree with the packing in GetValue and Bytes. For example,
      /// PARAM_AUTO_ISSUE is 2 because mode and interval take a byte each, and PARAM_AUTO_TARE is
      /// 10 for 7 bytes plus 3.
      /// </summary>
      private protected override int Size(byte tag)
      {
         switch (tag)
         {
            case PARAM_ADDR:
            case PARAM_PROTOCOL:
            case PARAM_AVERAGING_TIME:
            case PARAM_TYPE_AVERAGING:
            case PARAM_OUT_FORMAT:
            case PARAM_OUT_FREQ_MODE:
            case PARAM_RANGE_OUT:
            case PARAM_ACC_ACTIVATE:
            case PARAM_STATE_AUTOTARE:
               return 1;
            case PARAM_FREQ_FULL_TANK:
            case PARAM_FREQ_EMPTY_TANK:
            case PARAM_AUTO_ISSUE:
               return 2;
            case PARAM_BAUD_RATE:
            case PARAM_FULL_TANK:
            case PARAM_EMPTY_TANK:
            case PARAM_RANGE_OUT_LEVELS:
               return 4;
            case PARAM_AUTO_TARE:
               return 10;
            default:
               return TKLSMeasuringConst.Size(tag);
         }
      }

      /// <summary>
      /// Only the auto-calibration block bypasses the base, because its bytes come from several
      /// fields rather than one GetValue.
      /// </summary>
      private protected override byte[] Bytes(byte tag)
      {
         if (tag != PARAM_AUTO_TARE)
         {
            return base.Bytes(tag);
         }
         var bytes = new byte[Size(tag)];
         AutoTareParam p = autoTareParam;
         // Bits 0..15 hold the tank, 16..23 the points, 24..31 the deviation, 32..39 the period
         // and 40..55 the pump tank, written as 7 bytes. The 3-byte pulse count then follows at
         // offset 7, filling the 10 bytes.
         TKLSMeasuringConst.Write(bytes, 0, p.tank | (p.colPoints << 16) | (p.diviation << 24) | ((long)p.timeout << 32) | ((long)p.volume << 40), 7);
         TKLSMeasuringConst.Write(bytes, 7, p.paramVZO, 3);
         return bytes;
      }

      private protected override long GetValue(byte tag)
      {
         switch (tag)
         {
            case PARAM_ADDR: return addr;
            case PARAM_PROTOCOL: return protocol;
            case PARAM_BAUD_RATE: return baudRate;
            case PARAM_FULL_TANK: return fullTank;
            case PARAM_EMPTY_TANK: return emptyTank;
            case PARAM_AVERAGING_TIME: return (byte)averagingTime;
            case PARAM_TYPE_AVERAGING: return typeAveraging;
            case PARAM_FREQ_FULL_TANK: return (ushort)freqFullTank;
            case PARAM_FREQ_EMPTY_TANK: return (ushort)freqEmptyTank;
            case PARAM_OUT_FORMAT: return outFormat;
            case PARAM_OUT_FREQ_MODE: return outFreqMode;
            case PARAM_RANGE_OUT: return rangeOut;
            // Mode 1 with interval 10 gives 0x0A01 (2561), which goes out as the bytes 01 0A.
            case PARAM_AUTO_ISSUE: return modeAutoIssue | ((byte)intervalIssue << 8);
            // The long cast lets the full level move past bit 15; an empty level of 0 with a full
            // level of 1023 gives 0x03FF0000.
            case PARAM_RANGE_OUT_LEVELS: return rangeOutEmpty | ((long)rangeOutFull << 16);
            case PARAM_ACC_ACTIVATE: return AccActivate ? 1 : 0;
            case PARAM_STATE_AUTOTARE: return (byte)stateAutotareEnum;
            default: return 0;
         }
      }

      private protected override void SetValue(byte tag, long value)
      {
         switch (tag)
         {
            case PARAM_ADDR: addr = (byte)value; break;
            case PARAM_PROTOCOL: protocol = (byte)value; break;
            case PARAM_BAUD_RATE: baudRate = (uint)value; break;
            case PARAM_FULL_TANK: fullTank = (uint)value; break;
            case PARAM_EMPTY_TANK: emptyTank = (uint)value; break;
            case PARAM_AVERAGING_TIME: averagingTime = (byte)value; break;
            case PARAM_TYPE_AVERAGING: typeAveraging = (byte)value; break;
            case PARAM_FREQ_FULL_TANK: freqFullTank = (ushort)value; break;
            case PARAM_FREQ_EMPTY_TANK: freqEmptyTank = (ushort)value; break;
            case PARAM_OUT_FORMAT: outFormat = (byte)value; break;
            case PARAM_OUT_FREQ_MODE: outFreqMode = (byte)value; break;
            case PARAM_RANGE_OUT: rangeOut = (byte)value; break;
            // This is the inverse of GetValue: 2561 gives mode 1 and interval 10.
            case PARAM_AUTO_ISSUE: modeAutoIssue = (byte)value; intervalIssue = (byte)(value >> 8); break;
            case PARAM_RANGE_OUT_LEVELS: rangeOutEmpty = (ushort)value; rangeOutFull = (ushort)(value >> 16); break;
            case PARAM_ACC_ACTIVATE: AccActivate = value != 0; break;
            case TKLSMeasuringConst.LEVEL: levelTank = (ushort)value; break;
            case TKLSMeasuringConst.RAW_FREQ: rawFreq = (ushort)value; break;
            case TKLSMeasuringConst.OUT_FREQ: outFreq = (ushort)value; break;
            case TKLSMeasuringConst.TEMPERATURE: temperature = (sbyte)value; break;
            case TKLSMeasuringConst.ROLL: roll = (short)value; break;
            case TKLSMeasuringConst.TANGAGE: tangage = (short)value; break;
            case TKLSMeasuringConst.ANGLE_VERT: AngleVert = (short)value; break;
            case TKLSMeasuringConst.VBAT_MV: VbatMv = (ushort)value; break;
            // For this family only bit 0 of STATUS is read, as the stable-level flag.
            case TKLSMeasuringConst.STATUS: IsStableStatus = (value & 0x01) != 0; break;
            case TKLSMeasuringConst.ERROR: DeviceError = (sbyte)value; break;
            case PARAM_STATE_AUTOTARE: stateAutotareEnum = (StateAutotareEnum)value; break;
            // Bit 0 means taring started, bit 1 means pump and bit 2 means the finished table
            // should be read.
            case TKLSMeasuringConst.AUTOTARE_FLAGS: TaringProcessStarted = (value & 1) != 0; IsPump = (value & 2) != 0; NeedReadFinishedCalibrationTable = (value & 4) != 0; break;
            case TKLSMeasuringConst.COUNT_IMP: countImp = (uint)value; break;
            case TKLSMeasuringConst.POINTS_PASSED: CountPointsPassed = (byte)value; break;
         }
      }
   }
}
