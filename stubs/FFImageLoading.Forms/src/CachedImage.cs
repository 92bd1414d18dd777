// Stand-in for FFImageLoading.Forms's CachedImage (Xamarin.FFImageLoading.Forms is not served here): an image
// view whose Source (a file name in the XAML, or an ImageSource in code) is kept for the view to show.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
   public class CachedImage : View
   {
      public static readonly BindableProperty SourceProperty =
         BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);

      [TypeConverter(typeof(ImageSourceConverter))]
      public ImageSource Source
      {
         get => (ImageSource)GetValue(SourceProperty);
         set => SetValue(SourceProperty, value);
      }
   }
}
