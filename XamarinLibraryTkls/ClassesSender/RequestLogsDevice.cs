using System;
using System.Collections.Generic;
using TklsConsts;
using TklsConsts.ClassesSender;

namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>
   /// The event-log frames. Read (command 0xFA): payload [0] for the count, [1][start, 4 bytes] for a page of
   /// entries from start; the answer [result][0][count, 4 bytes] or [result][1][start, 4 bytes][n] and n
   /// entries [command][time, 4 bytes, seconds since 1970 UTC][length][data]. Clear (command 0xF2): payload
   /// [password, 8 bytes][serial, 4 bytes]; the answer [result].
   /// </summary>
   internal class RequestLogsDevice : RequestFrame
   {
      internal const byte CMD_READ_LOGS = 0xFA;
      internal const byte CMD_CLEAR_LOGS = 0xF2;

      RequestLogsDevice(byte command) : base(command)
      {
      }

      internal static RequestLogsDevice ReadCount()
      {
         var request = new RequestLogsDevice(CMD_READ_LOGS);
         request._payload.Add(0);
         return request;
      }

      internal static RequestLogsDevice Read(uint startPoint)
      {
         var request = new RequestLogsDevice(CMD_READ_LOGS);
         request._payload.Add(1);
         request._payload.AddRange(BitConverter.GetBytes(startPoint));
         return request;
      }

      internal static RequestLogsDevice Clear(string password, uint serial)
      {
         var request = new RequestLogsDevice(CMD_CLEAR_LOGS);
         request._payload.AddRange(Password(password));
         request._payload.AddRange(BitConverter.GetBytes(serial));
         return request;
      }

      /// <summary>The result of an answer; null (none came) gives NO_ANSWER.</summary>
      internal LogsDeviceResult Parse(byte[] answer)
      {
         var result = new LogsDeviceResult { modeReadWrite = _command };
         if (answer == null || answer.Length < 10)
         {
            return result;
         }
         result.eLoaderCmd = (eLoaderCmds)answer[8];
         if (result.eLoaderCmd != eLoaderCmds.OK || _command != CMD_READ_LOGS || answer.Length < 15)
         {
            return result;
         }
         result.readCountLogs = answer[9] == 0;
         if (result.readCountLogs)
         {
            result.countPoint = BitConverter.ToUInt32(answer, 10);
            return result;
         }
         result.startPoint = BitConverter.ToUInt32(answer, 10);
         var items = new List<LogsDeviceItem>();
         int offset = 15;
         for (int n = 0; n < answer[14] && offset + 6 <= answer.Length - 1; n++)
         {
            int length = Math.Min(answer[offset + 5], answer.Length - 1 - offset - 6);
            byte[] data = new byte[length];
            Array.Copy(answer, offset + 6, data, 0, length);
            DateTime time = DateTimeOffset.FromUnixTimeSeconds(BitConverter.ToUInt32(answer, offset + 1)).LocalDateTime;
            items.Add(new LogsDeviceItem(answer[offset], time, data));
            offset += 6 + length;
         }
         result.arrayLogsDeviceItem = items.ToArray();
         return result;
      }
   }
}
