namespace XamarinLibraryNfc.CoreSt.Reader
{
   public delegate void TagListeningStatusChangedEventHandler(bool isListening);

   public delegate void TagDiscoveredEventHandler(INfcDevice device);

   /// <summary>
   /// The phone's NFC reader as the shared code drives it; each platform implements it and registers it with
   /// the DependencyService.
   /// </summary>
   public interface INfcHandler
   {
      event TagListeningStatusChangedEventHandler OnTagListeningStatusChanged;
      event TagDiscoveredEventHandler OnTagDiscovered;

      /// <summary>
      /// The phone has an NFC reader.
      /// </summary>
      bool IsSupported { get; }

      /// <summary>
      /// The reader exists and the app may use it.
      /// </summary>
      bool IsAvailable { get; }

      /// <summary>
      /// The reader is switched on.
      /// </summary>
      bool IsEnabled { get; }

      /// <summary>
      /// Listens for tags for a while, showing alertMessage meanwhile.
      /// </summary>
      void Start(string alertMessage);

      void Stop();

      void Stop(string message);

      /// <summary>
      /// Opens the settings where the user switches NFC on.
      /// </summary>
      void EnableNfc();
   }
}
