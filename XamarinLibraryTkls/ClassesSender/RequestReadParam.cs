using System;
using System.Linq;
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
         return RequestFrame.Frame(0xF5, RequestFrame.Password(_password).Concat(_tags).ToArray());
      }
   }
}
