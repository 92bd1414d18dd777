using System;
using System.Collections.Generic;
using System.Text;
using TklsConsts;
using XamarinLibraryTkls.DevicesParam;

namespace XamarinLibraryTkls
{
   /// <summary>
   /// One entry of a sensor's event log: what happened (command: 2, 3, 22 a firmware update to a release,
   /// beta or alpha version; 242 the log removed; 243 the tare table changed; 244 settings changed), when, and
   /// its data: the firmware version (text), or for 244 a block per changed parameter [tag][length][value,
   /// little-endian].
   /// </summary>
   public class LogsDeviceItem
   {
      readonly byte[] _data;

      internal LogsDeviceItem(int command, DateTime dtFix, byte[] data)
      {
         this.command = command;
         this.dtFix = dtFix;
         _data = data;
         strCommand = command.ToString();
      }

      public int command { get; }

      /// <summary>The command's text as the list shows it (the page sets it for the commands it knows).</summary>
      public string strCommand { get; set; }

      /// <summary>When it happened, in local time.</summary>
      public DateTime dtFix { get; }

      public string dtStrFix => dtFix.ToString("dd.MM.yy HH:mm");

      /// <summary>The changed parameters of a settings change, each described by its tag and new value.</summary>
      public IEnumerable<LogsDeviceItemParam> ParseParam()
      {
         var list = new List<LogsDeviceItemParam>();
         int offset = 0;
         while (offset + 2 <= _data.Length && offset + 2 + _data[offset + 1] <= _data.Length)
         {
            int type = _data[offset];
            string value = Value(type, offset + 2, _data[offset + 1]);
            list.Add(new LogsDeviceItemParam($"{type}: {value}") { type = type, newValue = value });
            offset += 2 + _data[offset + 1];
         }
         return list;
      }

      /// <summary>The version a firmware update went to.</summary>
      public LogsDeviceItemParamFW ParseFW()
      {
         return new LogsDeviceItemParamFW { verFW = Text(0, _data.Length) };
      }

      string Value(int type, int offset, int length)
      {
         long value = TKLSMeasuringConst.Read(_data, offset, Math.Min(length, 8));
         switch (type)
         {
            // password, Bluetooth identifier, PIN
            case TKLSConfigConst.PARAM_SET_PASS:
            case TKLSConfigConst.PARAM_BLUETOOTH_ID:
            case TKLSConfigConst.PARAM_BT_PIN:
               return Text(offset, length);
            // auto issue: mode, interval
            case DeviceLlsParam.PARAM_AUTO_ISSUE:
               return $"{value & 0xFF}, {value >> 8}";
            // output range: at the empty tank - at the full tank
            case DeviceLlsParam.PARAM_RANGE_OUT_LEVELS:
               return $"{value & 0xFFFF} - {value >> 16}";
            default:
               return value.ToString();
         }
      }

      string Text(int offset, int length)
      {
         return Encoding.UTF8.GetString(_data, offset, length).TrimEnd('\0');
      }
   }
}
