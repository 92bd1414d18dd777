// Stand-in for a sensor's event log (part of SimulatedSensor; no sensor is here). The log starts as the
// sensors file gives it ("log", oldest first) and grows as the sensor works: a settings write with the right
// password adds an entry with the changed parameters, a firmware update one with the version (2 release, 3
// beta), a clear leaves one entry for the removal. Frames: 0xFA reads the count ([0]) or a page from a start ([1][start, 4 bytes]); 0xF2
// clears with [password, 8 bytes][serial, 4 bytes]. Answers start with a loader code: 0x80 done, 0x84 start
// past the end, 0x90 wrong password or serial. The hash (0xF1) and the password reset (0xF0) are answered here
// too, with SimulatedSensor.Reset.cs.
using System;
using System.Collections.Generic;

namespace Plugin.BLE.Simulation
{
   public partial class SimulatedSensor
   {
      const byte CMD_CLEAR_LOG = 0xF2, CMD_READ_LOG = 0xFA;
      const int LOG_PAGE = 6;

      bool _fwBeta;

      public List<LogEntry> Log = new List<LogEntry>();

      /// <summary>A log entry: command 2, 3, 22 firmware update (to Version), 242 log removed, 243 tare table
      /// changed, 244 settings changed (Changes: tag and new value).</summary>
      public class LogEntry
      {
         public byte Command;
         public DateTime Time;
         public string Version;
         public List<long[]> Changes;
         internal byte[] Data;
      }

      /// <summary>Adds an entry at the end of the log, with its data as the log sends it.</summary>
      internal void AddLog(byte command, byte[] data)
      {
         Log.Add(new LogEntry { Command = command, Time = DateTime.UtcNow, Data = data });
      }

      List<byte> AnswerLogs(byte[] frame)
      {
         var b = new List<byte>();
         switch (frame[7])
         {
            case CMD_GET_HASH:
               b.AddRange(Hash);
               break;
            case CMD_RESET_PASSWORD:
               b.Add(ResetPassword(frame));
               break;
            case CMD_CLEAR_LOG:
               if (frame.Length == 21 && IsPassword(frame, 8) && BitConverter.ToUInt32(frame, 16) == Serial)
               {
                  Log.Clear();
                  AddLog(CMD_CLEAR_LOG, new byte[0]);
                  b.Add(RSP_SUCCESS);
               }
               else
               {
                  b.Add(RSP_LOCKED);
               }
               break;
            case CMD_READ_LOG:
               if (frame.Length == 10 && frame[8] == 0)
               {
                  b.Add(RSP_SUCCESS);
                  b.Add(0);
                  Put(b, Log.Count, 4);
                  break;
               }
               uint start = frame.Length == 14 ? BitConverter.ToUInt32(frame, 9) : uint.MaxValue;
               if (start >= Log.Count)
               {
                  b.Add(RSP_ADDR_ERR);
                  break;
               }
               int count = Math.Min(LOG_PAGE, Log.Count - (int)start);
               b.Add(RSP_SUCCESS);
               b.Add(1);
               Put(b, start, 4);
               b.Add((byte)count);
               for (int i = (int)start; i < start + count; i++)
               {
                  byte[] data = LogData(Log[i]);
                  b.Add(Log[i].Command);
                  Put(b, new DateTimeOffset(Log[i].Time.ToUniversalTime()).ToUnixTimeSeconds(), 4);
                  b.Add((byte)data.Length);
                  b.AddRange(data);
               }
               break;
         }
         return b;
      }

      /// <summary>The entry's data: the version text, or a block per change [tag][length][value].</summary>
      byte[] LogData(LogEntry entry)
      {
         if (entry.Data == null)
         {
            var b = new List<byte>();
            if (entry.Version != null)
               PutText(b, entry.Version, 16);
            foreach (long[] change in entry.Changes ?? new List<long[]>())
            {
               int size = Math.Max(0, Size((byte)change[0]));
               b.Add((byte)change[0]);
               b.Add((byte)size);
               Put(b, change[1], size);
            }
            entry.Data = b.ToArray();
         }
         return entry.Data;
      }

      /// <summary>Logs the firmware the sensor came back with.</summary>
      void LogFirmware(bool beta)
      {
         var b = new List<byte>();
         PutText(b, Firmware, 16);
         AddLog((byte)(beta ? 3 : 2), b.ToArray());
      }

      /// <summary>Logs a settings write: each block of the frame from 16 to end; a password or PIN without its value.</summary>
      void LogWrite(byte[] frame, int end)
      {
         var b = new List<byte>();
         for (int offset = 16; offset < end; offset += 1 + Size(frame[offset]))
         {
            byte tag = frame[offset];
            int size = tag == 0x12 || tag == 0x2F ? 0 : Size(tag);
            b.Add(tag);
            b.Add((byte)size);
            for (int i = 0; i < size; i++)
               b.Add(frame[offset + 1 + i]);
         }
         AddLog(CMD_WRITE, b.ToArray());
      }
   }
}
