/*
 * Draws a fitted, centered angle image and, over it, a spot bitmap whose position follows the
 * current roll and tangage. Both bitmaps are decoded from ContentManager streams: the spot image
 * once in the constructor, the angle image in Init, which can be called again with another
 * firmware prefix. SetAngle stores new values and requests a repaint only when they change, and
 * OnSizeAllocated repaints on every resize. If the angle image failed to load, nothing is drawn at
 * all, not even the spot.
 */
using DrameTo.Classes;

using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace DrameTo.SKControls
{
    public class AngleControl : SKCanvasView
    {
        /// <summary>
        /// Margin in pixels kept free on each side of the canvas before the angle image is fitted
        /// into the rest.
        /// </summary>
        private const int offsetX = 30;
        private const int offsetY = 30;

        private SKBitmap bitmapAngle;
        private SKBitmap bitmapSpot;
        SKRect sourceAngle;
        SKRect sourceSpot;

        int currentRoll;
        int currentTangage;

        private const int offsetCenterX = 0;
        private const int offsetCenterY = 0;

        /// <summary>
        /// Edges of the spot's travel box, in angle-image pixels relative to the canvas center;
        /// they are scaled by the same factor as the image, so the box stays aligned with it at any
        /// canvas size.
        /// </summary>
        private const int leftOffset = -250;
        private const int topOffset = -250;
        private const int rightOffset = 250;
        private const int bottomOffset = 250;


        public AngleControl()
        {
            // Loads the image for TKLS. Init can be called again later with another prefix to
            // replace it.
            Init(TklsConsts.TypePrefixFw.TKLS);

            try
            {
                var assets = new ContentManager();
                using (SKManagedStream skManagedStream = new SKManagedStream(assets.GetSpotImage()))
                {
                    bitmapSpot = SKBitmap.Decode(skManagedStream);
                    sourceSpot = new SKRect(0, 0, bitmapSpot.Width, bitmapSpot.Height);
                }
            }
            catch (System.Exception ex)
            {
                bitmapSpot = null;
                App.LoggingService.Error($"{nameof(AngleControl)}: {ex.Message}");
            }
        }

        internal void Init(TklsConsts.TypePrefixFw prefixFw)
        {
            try
            {
                // The previous angle bitmap is disposed before it is replaced, so repeated Init
                // calls do not keep the old native bitmap alive.
                bitmapAngle?.Dispose();
                var assets = new ContentManager();
                using (SKManagedStream skManagedStream = new SKManagedStream(assets.GetAngleImage(prefixFw)))
                {
                    bitmapAngle = SKBitmap.Decode(skManagedStream);
                    sourceAngle = new SKRect(0, 0, bitmapAngle.Width, bitmapAngle.Height);
                }
            }
            catch (System.Exception ex)
            {
                // Null here makes OnPaintSurface skip all drawing, so the bitmap already disposed
                // above is never drawn.
                bitmapAngle = null;
                App.LoggingService.Error($"{nameof(AngleControl)}: {ex.Message}");
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            e.Surface.Canvas.Clear();

            if (bitmapAngle != null)
            {
                // Fits the image inside the canvas minus margins while keeping its aspect ratio;
                // for example, a 560x460 canvas and a 500x500 image give 400 and 500 available,
                // stretchY 0.8 and stretchX 1.0, so the else branch picks 0.8 and draws a 400x400
                // image.
                float newHeight = e.Info.Height - offsetY * 2;
                float newWidth = e.Info.Width - offsetX * 2;
                float stretchY = newHeight / bitmapAngle.Height,
                      stretchX = newWidth / bitmapAngle.Width;
                float stretchCoef;
                // The smaller of the two factors is chosen so the image fits in both directions;
                // only the dimension with spare room is recomputed.
                if(stretchY>stretchX)
                {
                    newHeight = bitmapAngle.Height * stretchX;
                    stretchCoef = stretchX;
                }
                else
                {
                    newWidth = bitmapAngle.Width * stretchY;
                    stretchCoef = stretchY;
                }


                var halfNewHeight = newHeight / 2.0f;
                var halfNewWidth = newWidth / 2.0f;

                var halfCanvasHeight = e.Info.Height / 2.0f;
                var halfCanvasWidth = e.Info.Width / 2.0f;

                var targetAngle = new SKRect(
                    halfCanvasWidth - halfNewWidth,
                    halfCanvasHeight - halfNewHeight,
                    halfCanvasWidth + halfNewWidth,
                    halfCanvasHeight + halfNewHeight);

                e.Surface.Canvas.DrawBitmap(bitmapAngle, sourceAngle, targetAngle);

                // The spot is drawn only while both angles lie in -90..90; outside that range it
                // is hidden rather than clamped to the edge.
                if (bitmapSpot != null && currentRoll >= -90 && currentRoll <= 90 && currentTangage>=-90 && currentTangage<=90)
                {
                    float halfSpotHeight = bitmapSpot.Height * stretchCoef / 2f;
                    float halfSpotWidth = bitmapSpot.Width * stretchCoef / 2f;

                    float right= rightOffset * stretchCoef + halfCanvasWidth;
                    float left = leftOffset * stretchCoef + halfCanvasWidth;
                    float top = topOffset * stretchCoef + halfCanvasHeight;
                    float bottom = bottomOffset * stretchCoef + halfCanvasHeight;

                    // Maps -90..90 linearly onto the travel box; with factor 0.8 and canvas center
                    // x 280 the box spans 80..480, so roll 45 puts the spot at 400*45/180+280 =
                    // 380. Because top-bottom is negative, a positive tangage moves the spot up.
                    float spotX = (right - left) * currentRoll / 180f + (right + left) / 2f;
                    float spotY = (top - bottom) * currentTangage / 180f + (top + bottom) / 2f;

                    targetAngle = new SKRect(spotX - halfSpotWidth, spotY - halfSpotHeight, spotX + halfSpotWidth, spotY + halfSpotHeight);
                    e.Surface.Canvas.DrawBitmap(bitmapSpot, sourceSpot, targetAngle);
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            InvalidateSurface();
        }

        /// <summary>
        /// Returns true only when either angle changed and a repaint was requested; repeating the
        /// same pair does nothing.
        /// </summary>
        internal bool SetAngle(int roll,int tangage)
        {
            if (currentRoll != roll || currentTangage != tangage)
            {
                currentRoll = roll;
                currentTangage = tangage;
                InvalidateSurface();
                return true;
            }
            return false;
        }
    }
}
