using System.Threading.Tasks;

namespace XamarinLibraryNfc.CoreSt.Reader
{
   /// <summary>
   /// A found tag reached through the platform's reader interface.
   /// </summary>
   public class NfcDeviceBase : INfcDevice
   {
      readonly IReaderInterface _readerInterface;

      protected NfcDeviceBase(IReaderInterface readerInterface)
      {
         _readerInterface = readerInterface;
      }

      /// <summary>
      /// Connects to the tag; faults when the tag has already gone.
      /// </summary>
      public Task InitDeviceAsync()
      {
         return Task.Run(() => _readerInterface.Connect());
      }

      public byte[] Transceive(byte[] data)
      {
         return _readerInterface.Transceive(data);
      }
   }
}
