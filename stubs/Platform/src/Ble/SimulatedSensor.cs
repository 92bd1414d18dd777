// Stand-in for one Bluetooth sensor (a TKLS, AGLS or LSWL fuel-level sensor or an AMWL angle sensor; none is
// here). Its state comes from the sensors file and then lives in memory: it advertises its readings, moves
// them a little over time, and answers the frames it receives byte by byte with its own small code.
// A frame is [length lo, hi][time, 4 bytes][0x82][command][payload][CRC-8 1-Wire of all before it]; the answer
// has the same layout with the command echoed and the parameter blocks (tag, then the value, little-endian) as
// payload. Command 0xF5 reads the tags its payload lists, 0xF4 writes the blocks of its payload; both carry
// the password in bytes 8..15, and only with the right one a write is applied and the answer holds the
// password block. While connected the sensor sends its readings as command 0xF6 every second.
// The other features add their commands as cases of Answer.
using System;
using System.Collections.Generic;
using System.Text;

namespace Plugin.BLE.Simulation
{
   public partial class SimulatedSensor
   {
      const byte CMD_WRITE = 0xF4, CMD_READ = 0xF5, CMD_MEASURING = 0xF6;
      const int NOTIFY_SIZE = 20;

      // identity and Bluetooth settings
      public string Name;
      public string Family = "TKLS";
      public string Firmware = "TKLS-01.60";
      public uint Serial;
      public string Password = "testtest";
      public string Pin = "";
      public bool PinEnabled;
      public bool OldAdvertising;
      public string BtId = "";
      public bool Connectable = true;
      public int Rssi = -60;
      public byte Mode = 4;
      public sbyte Error;
      public bool Stabilization = true;
      // level sensor configuration
      public byte Addr = 1, Protocol, TypeAveraging, AveragingTime = 10, OutFormat, OutFreqMode, RangeOut;
      public byte ModeAutoIssue, IntervalIssue = 10;
      public uint BaudRate = 19200, FullTank = 9000, EmptyTank = 30000;
      public ushort FreqFullTank = 1500, FreqEmptyTank = 500, RangeOutEmpty, RangeOutFull = 4095;
      public bool AccActivate;
      // the probe: its raw frequency in an empty and in a full tank, and how full the tank is (0..1)
      public uint ProbeEmpty = 30000, ProbeFull = 9000;
      public double Fill = 0.5;
      // angle sensor configuration, one entry per output
      public byte[] OutputMode = new byte[2];
      public bool[] ActiveState = new bool[2];
      public short[] LevelUp = new short[2], LevelDown = new short[2];
      public ushort[] DelayBegin = new ushort[2], DelayEnd = new ushort[2];
      // readings (angles in degrees, vibration in its own units)
      public double Temperature = 20, Roll, Tangage;
      public int VbatMv = 3600, Vibration;

      readonly object _lock = new object();
      readonly List<byte> _rx = new List<byte>();
      Random _random;
      double _lastFill, _fill0, _temperature0, _roll0, _tangage0, _vbat0, _zeroRoll, _zeroTangage;
      int _restTicks;
      int _vibration;
      Action<byte[]> _notify;
      Action _lost;

      internal bool IsAngle => Family == "AMWL";

      internal bool IsConnected => _notify != null;

      internal void Start()
      {
         _random = new Random((int)Serial);
         _lastFill = _fill0 = Fill;
         _temperature0 = Temperature;
         _roll0 = Roll;
         _tangage0 = Tangage;
         _vbat0 = VbatMv;
         _vibration = Vibration;
      }

      /// <summary>Moves the readings a little, as a quarter of a second would.</summary>
      internal void Tick()
      {
         lock (_lock)
         {
            _lastFill = Fill;
            // now and then the level moves for a second or so, then rests one to two minutes, its raw frequency
            // steady to a hertz or two
            if (_restTicks > 0)
               _restTicks--;
            else if (_random.NextDouble() < 0.25)
               _restTicks = 240 + _random.Next(240);
            Fill = Math.Clamp(Drift(Fill, _fill0, _restTicks == 0 ? 0.01 : 0.00001, 0.05), 0, 1);
            Temperature = Drift(Temperature, _temperature0, 0.1, 2);
            Roll = Drift(Roll, _roll0, 0.2, 2);
            Tangage = Drift(Tangage, _tangage0, 0.2, 2);
            VbatMv = (int)Math.Round(Drift(VbatMv, _vbat0, 6, 5));
            _vibration = Math.Max(0, Vibration + _random.Next(-5, 6));
            TickAutoTare();
         }
      }

      double Drift(double value, double origin, double step, double span) =>
         Math.Clamp(value + (_random.NextDouble() - 0.5) * step, origin - span, origin + span);

      // ---- readings ----

      int NumberFw
      {
         get
         {
            string[] parts = Firmware.Substring(Firmware.IndexOf('-') + 1).Split('.');
            return int.Parse(parts[0]) * 100 + int.Parse(parts[1]);
         }
      }

      int FamilyCode => Family == "LSWL" ? 1 : Family == "AGLS" ? 2 : IsAngle ? 3 : 0;

      double RawFreq => ProbeEmpty + Fill * ((double)ProbeFull - ProbeEmpty);

      /// <summary>How full the tank is by the sensor's calibration (0..1).</summary>
      double Fraction => FullTank == EmptyTank ? 0 : Math.Clamp((RawFreq - EmptyTank) / ((double)FullTank - EmptyTank), 0, 1);

      int Level
      {
         get
         {
            int min = RangeOutEmpty, max = RangeOutFull;
            if (min == max)
            {
               min = 0;
               max = RangeOut == 1 ? 1023 : 4095;
            }
            return (int)Math.Round(min + Fraction * (max - min));
         }
      }

      int OutFreq => (int)Math.Round(FreqEmptyTank + Fraction * (FreqFullTank - FreqEmptyTank));

      bool IsStable => Math.Abs(Fill - _lastFill) < 0.001;

      int RollNow => (int)Math.Round(Roll - _zeroRoll);

      int TangageNow => (int)Math.Round(Tangage - _zeroTangage);

      int AngleVert => (int)Math.Round(Math.Sqrt(RollNow * RollNow + TangageNow * TangageNow));

      /// <summary>An output is on when the value its mode watches passes the upper threshold (or, out of range,
      /// leaves the two thresholds); a low active state inverts it.</summary>
      bool Output(int i)
      {
         int value = OutputMode[i] == 6 ? _vibration : OutputMode[i] == 7 ? (int)Temperature
            : OutputMode[i] == 8 ? Math.Abs(RollNow) : OutputMode[i] == 9 ? Math.Abs(TangageNow) : AngleVert;
         bool on = value > LevelUp[i] || (OutputMode[i] == 1 && value < LevelDown[i]);
         return on == ActiveState[i];
      }

      /// <summary>Manufacturer data: no company (0xFFFF), family, flags (connectable, stabilization on, level
      /// stable), error, serial, firmware number, then level and frequency (TKLS, AGLS), level and battery mV
      /// (LSWL) or angle and battery mV (AMWL).</summary>
      internal byte[] Advertisement()
      {
         lock (_lock)
         {
            var b = new List<byte> { 0xFF, 0xFF, (byte)FamilyCode };
            b.Add((byte)((Connectable ? 1 : 0) | (Stabilization ? 2 : 0) | (IsStable ? 4 : 0)));
            b.Add((byte)Error);
            Put(b, Serial, 4);
            Put(b, NumberFw, 2);
            Put(b, IsAngle ? AngleVert : Level, 2);
            Put(b, Family == "TKLS" || Family == "AGLS" ? (long)Math.Round(RawFreq) : VbatMv, 2);
            return b.ToArray();
         }
      }

      internal void SendReadings()
      {
         lock (_lock)
         {
            if (!IsConnected)
               return;
            var b = new List<byte>();
            if (!IsAngle)
            {
               Put(b, 0x50, Level, 2);
               Put(b, 0x51, (long)Math.Round(RawFreq), 2);
               Put(b, 0x52, OutFreq, 2);
            }
            else
            {
               Put(b, 0x1D, _vibration, 2);
            }
            Put(b, 0x53, (long)Math.Round(Temperature), 1);
            Put(b, 0x54, RollNow, 2);
            Put(b, 0x55, TangageNow, 2);
            Put(b, 0x56, AngleVert, 2);
            Put(b, 0x57, VbatMv, 2);
            Put(b, 0x58, (IsStable ? 1 : 0) | (IsAngle && Output(0) ? 2 : 0) | (IsAngle && Output(1) ? 4 : 0), 1);
            Put(b, 0x59, Error, 1);
            if (!IsAngle)
               PutAutoTareReadings(b);
            Send(Frame(CMD_MEASURING, b));
         }
      }

      // ---- the link ----

      internal void Connect(Action<byte[]> notify, Action lost)
      {
         lock (_lock)
         {
            _rx.Clear();
            _notify = notify;
            _lost = lost;
         }
      }

      internal void Disconnect()
      {
         lock (_lock)
            _notify = null;
      }

      /// <summary>The sensor drops the link itself (as a reset does); the phone sees it lost.</summary>
      internal void DropLink()
      {
         Action lost = _lost;
         Disconnect();
         lost?.Invoke();
      }

      /// <summary>Takes what the phone wrote, byte by byte; a whole frame with a right checksum is answered.</summary>
      internal void Receive(byte[] data)
      {
         lock (_lock)
         {
            foreach (byte b in data)
            {
               _rx.Add(b);
               if (_rx.Count < 2)
                  continue;
               int length = _rx[0] | (_rx[1] << 8);
               if (length < 9)
               {
                  _rx.Clear();
               }
               else if (_rx.Count == length)
               {
                  byte[] frame = _rx.ToArray();
                  _rx.Clear();
                  if (Crc(frame, length - 1) == frame[length - 1])
                  {
                     byte[] answer = Answer(frame);
                     if (answer != null)
                        Send(answer);
                  }
               }
            }
         }
      }

      void Send(byte[] frame)
      {
         for (int offset = 0; offset < frame.Length && _notify != null; offset += NOTIFY_SIZE)
         {
            byte[] chunk = new byte[Math.Min(NOTIFY_SIZE, frame.Length - offset)];
            Array.Copy(frame, offset, chunk, 0, chunk.Length);
            _notify(chunk);
         }
      }

      /// <summary>The answer to a whole frame, or null for a command this sensor does not know.</summary>
      byte[] Answer(byte[] frame)
      {
         switch (frame[7])
         {
            case CMD_FW_RELEASE:
            case CMD_FW_BETA:
               return Frame(frame[7], AnnounceFw(frame));
            case CMD_FW_PIECE:
               return Frame(CMD_FW_PIECE, PieceFw(frame));
            case CMD_RESET_DEVICE:
               ResetDevice();
               return null;
            case CMD_AUTO_CALIBRATION: case CMD_READ_TARE: case CMD_WRITE_TARE:
               return IsAngle ? null : Frame(frame[7], Tare(frame));
            case CMD_READ:
               return Frame(CMD_READ, Read(frame));
            case CMD_WRITE:
               return Frame(CMD_WRITE, Write(frame));
            case CMD_READ_LOG: case CMD_CLEAR_LOG: case CMD_GET_HASH: case CMD_RESET_PASSWORD:
               return Frame(frame[7], AnswerLogs(frame));
            default:
               return null;
         }
      }

      bool IsPassword(byte[] frame, int offset)
      {
         byte[] password = Encoding.UTF8.GetBytes(Password);
         for (int i = 0; i < 8; i++)
         {
            if (i >= password.Length || frame[offset + i] != password[i])
               return false;
         }
         return true;
      }

      List<byte> Read(byte[] frame)
      {
         var answer = new List<byte>();
         bool passwordOk = IsPassword(frame, 8);
         for (int i = 16; i < frame.Length - 1; i++)
         {
            if (frame[i] != 0x12 || passwordOk)
               Get(frame[i], answer);
         }
         return answer;
      }

      /// <summary>Applies the blocks up to the first tag it does not know, then answers the password block and
      /// what it stored for each tag written.</summary>
      List<byte> Write(byte[] frame)
      {
         var answer = new List<byte>();
         if (!IsPassword(frame, 8))
            return answer;
         var written = new List<byte>();
         int offset = 16;
         while (offset < frame.Length - 1)
         {
            int size = Set(frame[offset], frame, offset + 1);
            if (size < 0)
               break;
            written.Add(frame[offset]);
            offset += 1 + size;
         }
         if (written.Count > 0)
            LogWrite(frame, offset);
         Get(0x12, answer);
         foreach (byte tag in written)
         {
            if (tag != 0x12)
               Get(tag, answer);
         }
         return answer;
      }

      // ---- parameters ----

      /// <summary>Bytes of a tag's value, -1 for a tag this sensor does not have.</summary>
      int Size(byte tag)
      {
         switch (tag)
         {
            case 0x06: case 0x07: case 0x09: return 4;
            case 0x08: return 16;
            case 0x12: return 8;
            case 0x2C: return 7;
            case 0x2F: return 4;
            case 0x30: case 0x35: return 1;
         }
         if (IsAngle)
         {
            if (tag == 0x0E || tag == 0x20 || tag == 0x21)
               return 1;
            return tag >= 0x22 && tag <= 0x29 ? 2 : -1;
         }
         switch (tag)
         {
            case 0x00: case 0x01: case 0x05: case 0x0E: case 0x1A: case 0x22: case 0x23: case 0x3A: return 1;
            case 0x10: case 0x11: case 0x29: return 2;
            case 0x02: case 0x03: case 0x04: case 0x2E: return 4;
            case 0x24: return 10;
            case 0x25: return 1;
            default: return -1;
         }
      }

      void Get(byte tag, List<byte> b)
      {
         int size = Size(tag);
         if (size < 0)
            return;
         b.Add(tag);
         switch (tag)
         {
            case 0x08: PutText(b, Firmware, size); return;
            case 0x12: PutText(b, Password, size); return;
            case 0x2C: PutText(b, BtId, size); return;
            case 0x2F: PutText(b, Pin, size); return;
            case 0x24 when !IsAngle: b.AddRange(_autoTare); return;
         }
         Put(b, Value(tag), size);
      }

      long Value(byte tag)
      {
         switch (tag)
         {
            case 0x06: return Serial;
            case 0x30: return (PinEnabled ? 1 : 0) | (OldAdvertising ? 2 : 0);
            case 0x35: return Mode;
         }
         if (IsAngle)
         {
            int i = (tag - 0x20) % 2;
            switch (tag)
            {
               case 0x20: case 0x21: return OutputMode[i] | (ActiveState[i] ? 0x80 : 0);
               case 0x22: case 0x23: return LevelUp[i];
               case 0x24: case 0x25: return LevelDown[i];
               case 0x26: case 0x27: return DelayBegin[i];
               case 0x28: case 0x29: return DelayEnd[i];
               default: return 0;
            }
         }
         switch (tag)
         {
            case 0x00: return Addr;
            case 0x01: return Protocol;
            case 0x02: return BaudRate;
            case 0x03: return FullTank;
            case 0x04: return EmptyTank;
            case 0x05: return AveragingTime;
            case 0x0E: return TypeAveraging;
            case 0x10: return FreqFullTank;
            case 0x11: return FreqEmptyTank;
            case 0x1A: return OutFormat;
            case 0x22: return OutFreqMode;
            case 0x23: return RangeOut;
            case 0x29: return ModeAutoIssue | (IntervalIssue << 8);
            case 0x2E: return RangeOutEmpty | ((long)RangeOutFull << 16);
            case 0x3A: return AccActivate ? 1 : 0;
            case 0x25: return _autoState;
            default: return 0;
         }
      }

      /// <summary>Stores a tag's value from the frame; returns its size, -1 for a tag this sensor does not
      /// have (or cannot write).</summary>
      int Set(byte tag, byte[] f, int offset)
      {
         int size = Size(tag);
         if (size < 0 || tag == 0x06 || tag == 0x07 || tag == 0x08 || tag == 0x09)
            return -1;
         long v = 0;
         for (int i = size - 1; i >= 0 && size <= 4; i--)
            v = (v << 8) | f[offset + i];
         switch (tag)
         {
            case 0x12: Password = Text(f, offset, size); return size;
            case 0x2C: BtId = Text(f, offset, size); return size;
            case 0x2F: Pin = Text(f, offset, size); return size;
            case 0x30: PinEnabled = (v & 1) != 0; OldAdvertising = (v & 2) != 0; return size;
            case 0x35: Mode = (byte)v; return size;
            case 0x24 when !IsAngle: Array.Copy(f, offset, _autoTare, 0, size); return size;
         }
         if (IsAngle)
         {
            int i = (tag - 0x20) % 2;
            switch (tag)
            {
               case 0x0E: _zeroRoll = Roll; _zeroTangage = Tangage; break;
               case 0x20: case 0x21: OutputMode[i] = (byte)(v & 0x7F); ActiveState[i] = (v & 0x80) != 0; break;
               case 0x22: case 0x23: LevelUp[i] = (short)v; break;
               case 0x24: case 0x25: LevelDown[i] = (short)v; break;
               case 0x26: case 0x27: DelayBegin[i] = (ushort)v; break;
               case 0x28: case 0x29: DelayEnd[i] = (ushort)v; break;
            }
            return size;
         }
         switch (tag)
         {
            case 0x00: Addr = (byte)v; break;
            case 0x01: Protocol = (byte)v; break;
            case 0x02: BaudRate = (uint)v; break;
            case 0x03: FullTank = (uint)v; break;
            case 0x04: EmptyTank = (uint)v; break;
            case 0x05: AveragingTime = (byte)v; break;
            case 0x0E: TypeAveraging = (byte)v; break;
            case 0x10: FreqFullTank = (ushort)v; break;
            case 0x11: FreqEmptyTank = (ushort)v; break;
            case 0x1A: OutFormat = (byte)v; break;
            case 0x22: OutFreqMode = (byte)v; break;
            case 0x23: RangeOut = (byte)v; break;
            case 0x29: ModeAutoIssue = (byte)v; IntervalIssue = (byte)(v >> 8); break;
            case 0x2E: RangeOutEmpty = (ushort)v; RangeOutFull = (ushort)(v >> 16); break;
            case 0x3A: AccActivate = v != 0; break;
            case 0x25: SetAutoState((byte)v); break;
         }
         return size;
      }

      // ---- bytes ----

      static void Put(List<byte> b, long value, int size)
      {
         for (int i = 0; i < size; i++)
            b.Add((byte)(value >> (8 * i)));
      }

      static void Put(List<byte> b, byte tag, long value, int size)
      {
         b.Add(tag);
         Put(b, value, size);
      }

      static void PutText(List<byte> b, string text, int size)
      {
         byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
         for (int i = 0; i < size; i++)
            b.Add(i < bytes.Length ? bytes[i] : (byte)0);
      }

      static string Text(byte[] f, int offset, int size)
      {
         int length = 0;
         while (length < size && f[offset + length] != 0)
            length++;
         return Encoding.UTF8.GetString(f, offset, length);
      }

      static byte[] Frame(byte command, List<byte> payload)
      {
         int length = 9 + payload.Count;
         var frame = new byte[length];
         frame[0] = (byte)length;
         frame[1] = (byte)(length >> 8);
         long time = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
         for (int i = 0; i < 4; i++)
            frame[2 + i] = (byte)(time >> (8 * i));
         frame[6] = 0x82;
         frame[7] = command;
         payload.CopyTo(frame, 8);
         frame[length - 1] = Crc(frame, length - 1);
         return frame;
      }

      /// <summary>CRC-8 of the 1-Wire bus (polynomial x^8+x^5+x^4+1, reflected) over the first count bytes.</summary>
      static byte Crc(byte[] data, int count)
      {
         byte crc = 0;
         for (int i = 0; i < count; i++)
         {
            crc ^= data[i];
            for (int bit = 0; bit < 8; bit++)
               crc = (byte)((crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
         }
         return crc;
      }
   }
}
