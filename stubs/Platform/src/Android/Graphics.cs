// Stand-in for Android.Graphics and Android.Graphics.Drawables (Android can't run here): colours,
// typefaces, colour filters and drawables keep what was set on them; text is measured with SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
   public struct Color
   {
      readonly int _argb;

      public Color(int argb)
      {
         _argb = argb;
      }

      public static Color Argb(int a, int r, int g, int b) => new Color(((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF));

      public static Color Transparent => new Color(0);
      public static Color White => new Color(unchecked((int)0xFFFFFFFF));
      public static Color Black => new Color(unchecked((int)0xFF000000));

      public byte A => (byte)(_argb >> 24);
      public byte R => (byte)(_argb >> 16);
      public byte G => (byte)(_argb >> 8);
      public byte B => (byte)_argb;

      public override string ToString() => $"#{(uint)_argb:X8}";
   }

   public enum TypefaceStyle
   {
      Normal = 0
   }

   public class Typeface : Java.Lang.Object
   {
      Typeface(SKTypeface skTypeface, string assetPath)
      {
         SkTypeface = skTypeface;
         AssetPath = assetPath;
      }

      public static Typeface Default { get; } = new Typeface(SKTypeface.Default, null);

      internal SKTypeface SkTypeface { get; }

      /// <summary>
      /// The asset the typeface was loaded from; null for the system font.
      /// </summary>
      public string AssetPath { get; }

      /// <summary>
      /// Loads a font file from the assets; Android throws when there is none.
      /// </summary>
      public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
      {
         string file = System.IO.Path.Combine(mgr.Root, path);
         if (!System.IO.File.Exists(file))
         {
            throw new Java.Lang.RuntimeException("Font asset not found " + path);
         }
         return new Typeface(SKTypeface.FromFile(file) ?? SKTypeface.Default, path);
      }
   }

   public class Paint : Java.Lang.Object
   {
      public float TextSize { get; set; }

      public Typeface Typeface { get; set; } = Typeface.Default;

      /// <summary>
      /// Width of the text in pixels.
      /// </summary>
      public float MeasureText(string text)
      {
         using var paint = new SKPaint { TextSize = TextSize, Typeface = Typeface.SkTypeface };
         // A null text measures as 0 wide in this stub, unlike Android, whose Paint.measureText
         // throws IllegalArgumentException on null.
         return paint.MeasureText(text ?? "");
      }
   }

   /// <summary>
   /// Bitmap has no members in this stub; Android's holds pixel data.
   /// </summary>
   public class Bitmap : Java.Lang.Object
   {
   }

   public class PorterDuff : Java.Lang.Object
   {
      public enum Mode
      {
         Multiply = 4
      }
   }

   public class ColorFilter : Java.Lang.Object
   {
   }

   public class PorterDuffColorFilter : ColorFilter
   {
      public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
      {
         Color = color;
         Mode = mode;
      }

      public Color Color { get; }

      public PorterDuff.Mode Mode { get; }
   }
}

namespace Android.Graphics.Drawables
{
   public class Drawable : Java.Lang.Object
   {
      public ColorFilter ColorFilter { get; private set; }

      public void SetColorFilter(ColorFilter colorFilter)
      {
         ColorFilter = colorFilter;
      }
   }

   public class ColorDrawable : Drawable
   {
      public ColorDrawable(Color color)
      {
         Color = color;
      }

      public Color Color { get; }
   }

   public class GradientDrawable : Drawable
   {
      public int StrokeWidth { get; private set; }

      public Color StrokeColor { get; private set; }

      public float CornerRadius { get; private set; }

      public void SetStroke(int width, Color color)
      {
         StrokeWidth = width;
         StrokeColor = color;
      }

      public void SetCornerRadius(float radius)
      {
         CornerRadius = radius;
      }
   }
}
