// Stands in for SkiaSharp.Views.Forms.SKCanvasView of the SkiaSharp.Views.Forms library: a view that
// the app draws on in its PaintSurface handler. InvalidateSurface draws at once, on a SkiaSharp
// surface of the view's size in pixels.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        /// <summary>
        /// The side, in device-independent units, used where the view has neither been laid out
        /// nor been given a size request.
        /// </summary>
        const double UnsizedSide = 100;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            double scale = Device.Info.ScalingFactor;
            int width = (int)Math.Ceiling(Side(Width, WidthRequest) * scale);
            int height = (int)Math.Ceiling(Side(Height, HeightRequest) * scale);
            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        static double Side(double laidOut, double requested)
        {
            if (laidOut > 0)
                return laidOut;
            if (requested > 0)
                return requested;
            return UnsizedSide;
        }
    }
}
