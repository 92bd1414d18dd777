// Stand-in for SkiaSharp.Views.Forms (not served here; no screen): SKCanvasView paints on InvalidateSurface,
// through OnPaintSurface and PaintSurface, onto a real SkiaSharp raster surface of the view's size in pixels
// (its laid-out size, else its requested size, times the screen scale). A view of no size is not painted.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
   public class SKPaintSurfaceEventArgs : EventArgs
   {
      public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
      {
         Surface = surface;
         Info = info;
      }

      public SKSurface Surface { get; }

      public SKImageInfo Info { get; }
   }

   public class SKCanvasView : View
   {
      public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

      protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

      public void InvalidateSurface()
      {
         double scale = Device.Info?.ScalingFactor ?? 1;
         double width = Width > 0 ? Width : WidthRequest;
         double height = Height > 0 ? Height : HeightRequest;
         int pixelWidth = (int)Math.Round(width * scale);
         int pixelHeight = (int)Math.Round(height * scale);
         if (pixelWidth <= 0 || pixelHeight <= 0)
            return;
         var info = new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
         using (var surface = SKSurface.Create(info))
         {
            OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            surface.Canvas.Flush();
         }
      }
   }
}
