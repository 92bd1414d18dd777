using System;

namespace XamarinLibraryTkls.Events
{
   public class UpdateGetHashEventArgs : EventArgs
   {
      public UpdateGetHashEventArgs(byte[] hash)
      {
         Hash = hash;
      }

      /// <summary>The sensor's 16-byte hash; null when it could not be read.</summary>
      public byte[] Hash { get; }
   }
}
