/*
 * Draws a tank image fitted and centered in the canvas and overlays a translucent rectangle whose
 * height grows with the fill percentage. The tank bitmap is decoded once in the constructor; if
 * that fails it stays null and nothing is drawn. SetPercentLevel stores the percentage and
 * requests a repaint when it changes, and OnSizeAllocated repaints on every resize.
 */
using DrameTo.Classes;

using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace DrameTo.SKControls
{
    public class TankControl : SKCanvasView
    {
        /// <summary>
        /// Edges of the fillable area in tank-image pixels relative to the canvas center, scaled
        /// with the image; tbLevel equals bottomOffset minus topOffset (461+395 = 856), so a full
        /// tank fills exactly up to topOffset.
        /// </summary>
        private const int leftOffset = -352;
        private const int topOffset = -395;
        private const int rightOffset = 306;
        private const int bottomOffset = 461;
        private const int tbLevel = 856;

        private const int offsetX = 20;
        private const int offsetY = 20;

        private SKBitmap bitmapTank;

        /// <summary>
        /// Alpha 90 out of 255 keeps the fill translucent so the tank drawing shows through it.
        /// </summary>
        private SKColor colorFuel = new SKColor(255, 204, 0, 90);

        SKRect source;

        int percent = 0;
        /// <summary>
        /// Tracks the last percentage that triggered a repaint, kept apart from percent for change
        /// detection.
        /// </summary>
        int lastPercent = 0;

        public TankControl()
        {
            try
            {
                var assets = new ContentManager();
                using (SKManagedStream skManagedStream = new SKManagedStream(assets.GetTankImage()))
                {
                    bitmapTank = SKBitmap.Decode(skManagedStream);
                    source = new SKRect(0, 0, bitmapTank.Width, bitmapTank.Height);
                }
            }
            catch(System.Exception ex)
            {
                bitmapTank = null;
                App.LoggingService.Error($"{nameof(TankControl)}: {ex.Message}");
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            e.Surface.Canvas.Clear();

            if (bitmapTank!=null)
            {
                float newHeight = e.Info.Height - offsetY * 2;
                float newWidth = e.Info.Width - offsetX * 2;
                float stretchY = newHeight / bitmapTank.Height,
                      stretchX = newWidth / bitmapTank.Width;
                float stretchCoef;
                // Same aspect-preserving fit as the angle control: the smaller scale factor wins,
                // and only the dimension with spare room is shrunk to match it.
                if (stretchY > stretchX)
                {
                    newHeight = bitmapTank.Height * stretchX;
                    stretchCoef=stretchX;
                }
                else
                {
                    newWidth = bitmapTank.Width * stretchY;
                    stretchCoef = stretchY;
                }

                var halfNewHeight = newHeight / 2.0f;
                var halfNewWidth = newWidth / 2.0f;

                var halfCanvasHeight = e.Info.Height / 2.0f;
                var halfCanvasWidth = e.Info.Width / 2.0f;

                var targetTank = new SKRect(
                    halfCanvasWidth - halfNewWidth,
                    halfCanvasHeight - halfNewHeight,
                    halfCanvasWidth + halfNewWidth,
                    halfCanvasHeight + halfNewHeight);

                e.Surface.Canvas.DrawBitmap(bitmapTank, source, targetTank);

                // Values above 100 are clamped to a full tank; zero or negative values give pct <=
                // 0 and no fill is drawn.
                var pct = percent > 100 ? 1.0f : (float)percent / 100;
                if (pct > 0)
                {
                    float bottom = halfCanvasHeight + bottomOffset*stretchCoef;
                    float right = halfCanvasWidth + rightOffset*stretchCoef;
                    float left = halfCanvasWidth+leftOffset*stretchCoef;
                    // The fill grows upward from the fixed bottom edge; for example, factor 0.5
                    // and 50 percent give 856*0.5*0.5 = 214 pixels of fill.
                    var fillHeight = tbLevel*stretchCoef* pct;
                    var top = bottom - fillHeight;

                    var rectLevel = new SKRect(left, top, right, bottom);
                    // The paint is disposed right after the single rectangle is drawn.
                    using (var paint = new SKPaint() { Style = SKPaintStyle.Fill,Color=colorFuel })
                        e.Surface.Canvas.DrawRect(rectLevel, paint);
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            InvalidateSurface();
        }

        /// <summary>
        /// The value is always stored, but the surface is repainted only when it differs from the
        /// last one. Because lastPercent starts at 0, a first call with 0 returns false.
        /// </summary>
        internal bool SetPercentLevel(int percent)
        {
            this.percent = percent;
            if (lastPercent != percent)
            {
                lastPercent = percent;
                InvalidateSurface();
                return true;
            }
            return false;
        }
    }
}
