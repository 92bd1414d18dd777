namespace XamarinLibraryNfc.CoreSt.Reader
{
   /// <summary>
   /// The radio link to one tag, as each platform opens it.
   /// </summary>
   public interface IReaderInterface
   {
      void Connect();

      byte[] Transceive(byte[] data);
   }
}
