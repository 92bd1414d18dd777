using System;
using System.Collections.Generic;
using System.Text;
using TklsConsts;
using TklsConsts.ClassesSender;
using XamarinLibraryTkls.DevicesParam;

namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>
   /// The frame every request goes out in: [length, 2 bytes][time, 4 bytes][0x82][command][payload][CRC-8
   /// 1-Wire of all before it], numbers little-endian; as a request, a command and the payload its factories
   /// put together.
   /// </summary>
   internal class RequestFrame : BaseSender
   {
      protected readonly byte _command;
      protected readonly List<byte> _payload = new List<byte>();

      protected RequestFrame(byte command)
      {
         _command = command;
      }

      public override Byte[] WriteParam()
      {
         return Frame(_command, _payload.ToArray());
      }

      internal static byte[] Frame(byte command, byte[] payload)
      {
         int length = 9 + payload.Length;
         byte[] wr = new byte[length];
         TKLSMeasuringConst.Write(wr, 0, length, 2);
         TKLSMeasuringConst.Write(wr, 2, TKLSConfigConst.GetTimeSpan(), 4);
         wr[6] = 0x82;
         wr[7] = command;
         payload.CopyTo(wr, 8);
         wr[length - 1] = TKLSConfigConst.CRC_1wire(wr, 0, length - 1);
         return wr;
      }

      /// <summary>The eight password bytes of a payload.</summary>
      internal static byte[] Password(string password)
      {
         // A password of other than eight bytes can't be right; it is sent cut or padded with zeros.
         byte[] pass = new byte[8];
         byte[] text = Encoding.UTF8.GetBytes(password ?? string.Empty);
         Array.Copy(text, pass, Math.Min(8, text.Length));
         return pass;
      }
   }
}
