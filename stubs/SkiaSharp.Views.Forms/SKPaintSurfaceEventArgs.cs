// Stands in for SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs of the SkiaSharp.Views.Forms library:
// the surface to draw on and its size, handed to SKCanvasView.PaintSurface.
using System;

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
}
