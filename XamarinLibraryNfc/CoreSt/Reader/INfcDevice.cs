namespace XamarinLibraryNfc.CoreSt.Reader
{
   /// <summary>
   /// A tag the reader found.
   /// </summary>
   public interface INfcDevice
   {
      /// <summary>
      /// Sends a frame to the tag and returns its answer; throws when the tag is gone or does not answer.
      /// </summary>
      byte[] Transceive(byte[] data);
   }
}
