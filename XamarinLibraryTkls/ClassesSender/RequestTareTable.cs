using System;
using System.Collections.Generic;
using TklsConsts;
using TklsConsts.ClassesSender;

namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>
   /// The tare-table frames; a point is [litres, float][frequency, 2 bytes][level ADC, 2 bytes], little-endian.
   /// Read (command 0xF8): payload [0] for the count, [1][start, 2 bytes][at most n] for points from start; the
   /// answer [result][0][count, 2 bytes] or [result][1][start, 2 bytes][n][n points]. Write (0xF9): payload
   /// [password, 8 bytes][start, 2 bytes][n][n points], which replace the table from start on; the answer
   /// [result][start, 2 bytes][n]. Auto-calibration readings (0xF7): payload [1 on, 0 off]; the answer [result].
   /// The result is lcOk or an error code of ELoaderCmd.
   /// </summary>
   internal class RequestTareTable : RequestFrame
   {
      internal const byte CMD_AUTO_CALIBRATION = 0xF7;
      internal const byte CMD_READ_TARE = 0xF8;
      internal const byte CMD_WRITE_TARE = 0xF9;
      const int POINT_SIZE = 8;

      RequestTareTable(byte command) : base(command)
      {
      }

      internal static RequestTareTable ReadCount()
      {
         var request = new RequestTareTable(CMD_READ_TARE);
         request._payload.Add(0);
         return request;
      }

      internal static RequestTareTable Read(uint startPoint, byte maxCount)
      {
         var request = new RequestTareTable(CMD_READ_TARE);
         request._payload.Add(1);
         request._payload.AddRange(BitConverter.GetBytes((ushort)startPoint));
         request._payload.Add(maxCount);
         return request;
      }

      internal static RequestTareTable Write(string password, TarePoint[] table, uint startPoint, uint count)
      {
         var request = new RequestTareTable(CMD_WRITE_TARE);
         request._payload.AddRange(Password(password));
         request._payload.AddRange(BitConverter.GetBytes((ushort)startPoint));
         request._payload.Add((byte)count);
         for (uint i = startPoint; i < startPoint + count; i++)
         {
            request._payload.AddRange(BitConverter.GetBytes(table[i].litrs));
            request._payload.AddRange(BitConverter.GetBytes(table[i].freq));
            request._payload.AddRange(BitConverter.GetBytes(table[i].parrets));
         }
         return request;
      }

      internal static RequestTareTable AutoCalibration(bool on)
      {
         var request = new RequestTareTable(CMD_AUTO_CALIBRATION);
         request._payload.Add((byte)(on ? 1 : 0));
         return request;
      }

      /// <summary>The result of an answer to a read or a write; null (none came) gives the code 0.</summary>
      internal TareTableDeviceResult Parse(byte[] answer)
      {
         var result = new TareTableDeviceResult { modeReadWrite = _command };
         if (answer == null || answer.Length < 10)
         {
            return result;
         }
         result.eLoaderCmd = (ELoaderCmd)answer[8];
         if (result.eLoaderCmd != ELoaderCmd.lcOk || answer.Length < 13)
         {
            return result;
         }
         if (_command == CMD_WRITE_TARE)
         {
            result.startPoint = BitConverter.ToUInt16(answer, 9);
            result.countPoint = answer[11];
            return result;
         }
         result.readCountTareTable = answer[9] == 0;
         if (result.readCountTareTable)
         {
            result.countPoint = BitConverter.ToUInt16(answer, 10);
            return result;
         }
         result.startPoint = BitConverter.ToUInt16(answer, 10);
         int count = Math.Min(answer[12], (answer.Length - 14) / POINT_SIZE);
         result.arrayPoint = new TarePoint[count];
         for (int i = 0; i < count; i++)
         {
            int offset = 13 + i * POINT_SIZE;
            result.arrayPoint[i] = new TarePoint
            {
               number = (byte)(result.startPoint + i),
               litrs = BitConverter.ToSingle(answer, offset),
               freq = BitConverter.ToUInt16(answer, offset + 4),
               parrets = BitConverter.ToUInt16(answer, offset + 6),
            };
         }
         result.countPoint = (uint)count;
         return result;
      }
   }
}
