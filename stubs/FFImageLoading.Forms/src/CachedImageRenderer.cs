// Stand-in for FFImageLoading.Forms.Platform's CachedImageRenderer (the Android renderer of CachedImage, which
// can't run here): Init is where the app switches the image loader on; there is nothing to switch on headless.
namespace FFImageLoading.Forms.Platform
{
   public static class CachedImageRenderer
   {
      public static void Init(bool? enableFastRenderer)
      {
      }
   }
}
