using System;
using System.Text;
using TklsConsts;
using TklsConsts.ClassesSender;

namespace XamarinLibraryTkls.ClassesSender
{
   /// <summary>
   /// Reads parameters: the frame of DeviceBaseParam.CheckPass (command 0xF5, the password) with the tags
   /// wanted. The answer holds a block per tag the sensor has, the password tag only for the right password.
   /// </summary>
   internal class RequestReadParam : BaseSender
   {
      readonly string _password;
      readonly byte[] _tags;

      internal RequestReadParam(string password, byte[] tags)
      {
         _password = password ?? string.Empty;
         _tags = tags;
      }

      public override Byte[] WriteParam()
      {
         int length = 17 + _tags.Length;
         byte[] wr = new byte[length];
         wr[0] = (byte)(length & 0xFF);
         wr[1] = (byte)((length >> 8) & 0xFF);
         long time = TKLSConfigConst.GetTimeSpan();
         for (int i = 0; i < 4; i++)
         {
            wr[2 + i] = (byte)((time >> (8 * i)) & 0xFF);
         }
         wr[6] = 0x82;
         wr[7] = 0xF5;
         // A password of other than eight bytes can't be right; it is sent cut or padded with zeros.
         byte[] pass = Encoding.UTF8.GetBytes(_password);
         Array.Copy(pass, 0, wr, 8, Math.Min(8, pass.Length));
         Array.Copy(_tags, 0, wr, 16, _tags.Length);
         wr[length - 1] = TKLSConfigConst.CRC_1wire(wr, 0, length - 1);
         return wr;
      }
   }
}
