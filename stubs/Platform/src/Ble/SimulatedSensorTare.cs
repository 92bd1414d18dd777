// Stand-in for a level sensor's tare table and automatic calibration (no sensor here), part of SimulatedSensor.
// The table (TareTable in the sensors file) is read with command 0xF8: payload [0] for the count, answered
// [result][0][count, 2 bytes], or [1][start, 2 bytes][at most n], answered [result][1][start][n][points], at
// most ten at once; a point is [litres, float][frequency, 2 bytes][level, 2 bytes]. Command 0xF9 writes:
// [password, 8 bytes][start, 2 bytes][n][points] replace the table from start on (at most 100 points), answered
// [result][start][n]. The result is 0x80 for success, else 0x81 wrong length, 0x84 start past the end, 0x90
// wrong password.
// Automatic calibration: tag 0x24 holds its settings (tank litres, 2 bytes; points; deviation; measuring
// period, s; pump tank litres, 2 bytes; flow-meter pulses per litre x100, 3 bytes), tag 0x25 its state (0 stop,
// 1 pause, 2 start). Pause written to a stopped sensor whose frequency output is in auto-calibration mode
// (OutFreqMode 3) opens a calibration: the tank is taken as emptied and the table cleared. Start runs the pump:
// PumpFlow litres a second pour into the tank through the flow meter, whose count takes both edges of each
// pulse, and the level rises with the litres over the tank's. Each time the litres pass the next step (tank /
// points) the pump stops for the measuring period, then the point (litres, output frequency, level) is
// recorded; after the last point the state is stop and the finished table waits to be read. Pause stops the
// pump, Stop ends the calibration. Its readings go with the others: tag 0x5A (bit 0 open, bit 1 pump, bit 2
// finished table), and after command 0xF7 [1] (until [0]) the state (0x25), the count (0x5B, 4 bytes) and the
// points recorded (0x5C).
using System;
using System.Collections.Generic;

namespace Plugin.BLE.Simulation
{
   public class SimulatedTarePoint
   {
      public float Litres;
      public ushort Freq, Level;
   }

   public partial class SimulatedSensor
   {
      const byte CMD_AUTO_CALIBRATION = 0xF7, CMD_READ_TARE = 0xF8, CMD_WRITE_TARE = 0xF9;
      const int TARE_MAX_POINTS = 100, TARE_CHUNK = 10, TARE_POINT_SIZE = 8;
      const byte AUTO_STOP = 0, AUTO_PAUSE = 1, AUTO_START = 2;

      public List<SimulatedTarePoint> TareTable = new List<SimulatedTarePoint>();
      /// <summary>Litres a second the calibration pump pours.</summary>
      public double PumpFlow = 1;

      // tank 100 l, 10 points, deviation 5, 5 s, no pump tank, 100 pulses per litre
      readonly byte[] _autoTare = { 100, 0, 10, 5, 5, 0, 0, 0x10, 0x27, 0 };
      byte _autoState;
      bool _autoReadings, _pump, _finished;
      double _poured;
      int _measureTicks;

      bool AutoOpen => _autoState == AUTO_PAUSE || _autoState == AUTO_START;

      int AutoTank => _autoTare[0] | (_autoTare[1] << 8);

      double PulsesPerLitre => (_autoTare[7] | (_autoTare[8] << 8) | (_autoTare[9] << 16)) / 100.0;

      List<byte> Tare(byte[] frame)
      {
         switch (frame[7])
         {
            case CMD_AUTO_CALIBRATION:
               _autoReadings = frame[8] != 0;
               return new List<byte> { RSP_SUCCESS };
            case CMD_READ_TARE:
               return ReadTare(frame);
            default:
               return WriteTare(frame);
         }
      }

      List<byte> ReadTare(byte[] f)
      {
         var b = new List<byte> { RSP_SUCCESS, f[8] };
         if (f[8] == 0)
         {
            Put(b, TareTable.Count, 2);
            return b;
         }
         int start = f[9] | (f[10] << 8);
         if (start > TareTable.Count)
            return new List<byte> { RSP_ADDR_ERR };
         int n = Math.Min(Math.Min((int)f[11], TARE_CHUNK), TareTable.Count - start);
         Put(b, start, 2);
         b.Add((byte)n);
         for (int i = start; i < start + n; i++)
         {
            b.AddRange(BitConverter.GetBytes(TareTable[i].Litres));
            Put(b, TareTable[i].Freq, 2);
            Put(b, TareTable[i].Level, 2);
         }
         return b;
      }

      List<byte> WriteTare(byte[] f)
      {
         if (!IsPassword(f, 8))
            return new List<byte> { RSP_LOCKED };
         int start = f[16] | (f[17] << 8), n = f[18];
         if (start > TareTable.Count)
            return new List<byte> { RSP_ADDR_ERR };
         if (start + n > TARE_MAX_POINTS || f.Length != 20 + n * TARE_POINT_SIZE)
            return new List<byte> { RSP_LEN_ERR };
         TareTable.RemoveRange(start, TareTable.Count - start);
         for (int offset = 19; offset < f.Length - 1; offset += TARE_POINT_SIZE)
         {
            TareTable.Add(new SimulatedTarePoint
            {
               Litres = BitConverter.ToSingle(f, offset),
               Freq = BitConverter.ToUInt16(f, offset + 4),
               Level = BitConverter.ToUInt16(f, offset + 6),
            });
         }
         _finished = false;
         var b = new List<byte> { RSP_SUCCESS };
         Put(b, start, 2);
         b.Add((byte)n);
         return b;
      }

      /// <summary>A state written (tag 0x25); one that does not follow from the present one is refused, so
      /// the answer keeps the present state.</summary>
      void SetAutoState(byte state)
      {
         if (state == AUTO_PAUSE && !AutoOpen)
         {
            if (OutFreqMode != 3)
               return;
            TareTable.Clear();
            _poured = 0;
            _measureTicks = 0;
            _finished = false;
         }
         else if (state == AUTO_STOP)
         {
            _finished |= AutoOpen && TareTable.Count > 0;
         }
         else if (state != AUTO_PAUSE && !(state == AUTO_START && AutoOpen))
         {
            return;
         }
         _autoState = state;
         _pump = state == AUTO_START && _measureTicks == 0;
      }

      /// <summary>A quarter of a second of an open calibration: the pump pours, or a point is measured.</summary>
      void TickAutoTare()
      {
         if (_autoState == AUTO_START && _pump)
         {
            _poured += PumpFlow / 4;
            if (_poured >= (TareTable.Count + 1) * (double)AutoTank / _autoTare[2])
            {
               _pump = false;
               _measureTicks = Math.Max(1, _autoTare[4] * 4);
            }
         }
         else if (_autoState == AUTO_START && --_measureTicks == 0)
         {
            TareTable.Add(new SimulatedTarePoint { Litres = (float)_poured, Freq = (ushort)OutFreq, Level = (ushort)Level });
            _pump = TareTable.Count < _autoTare[2];
            _finished = !_pump;
            _autoState = _pump ? AUTO_START : AUTO_STOP;
         }
         if (AutoOpen)
            Fill = _fill0 = Math.Min(1, _poured / AutoTank);
      }

      void PutAutoTareReadings(List<byte> b)
      {
         Put(b, 0x5A, (AutoOpen ? 1 : 0) | (_pump ? 2 : 0) | (_finished ? 4 : 0), 1);
         if (!_autoReadings)
            return;
         Put(b, 0x25, _autoState, 1);
         Put(b, 0x5B, (long)Math.Round(_poured * PulsesPerLitre * 2), 4);
         Put(b, 0x5C, TareTable.Count, 1);
      }
   }
}
