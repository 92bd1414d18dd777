using System;
using System.Text;

namespace PrineraConsts
{
   public class PRINERAConfigConst
   {
      /// <summary>
      /// Two upper-case hex digits per byte, no separators.
      /// </summary>
      public static string BytesToHexString(byte[] bytes)
      {
         StringBuilder sb = new StringBuilder(bytes.Length * 2);
         foreach (byte b in bytes)
         {
            sb.Append(b.ToString("X2"));
         }
         return sb.ToString();
      }

      /// <summary>
      /// The bytes of a text of hex digit pairs; null for null, an odd length or a non-hex digit.
      /// </summary>
      public static byte[] HexStringToBytes(string hex)
      {
         if (hex == null || hex.Length % 2 != 0)
         {
            return null;
         }
         try
         {
            return Convert.FromHexString(hex);
         }
         catch (FormatException)
         {
            return null;
         }
      }
   }
}
