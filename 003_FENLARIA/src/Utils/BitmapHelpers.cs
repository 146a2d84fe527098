using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FENLARIA.Utils
{
    public static class BitmapHelpers
    {
        /// <summary>
        /// Resize some bitmap, so it fits one of the pixelSizes
        /// </summary>
        /// <param name="origin">Bitmap at original size</param>
        /// <param name="size">pixels, to resize to</param>
        /// <returns>Resized bitmap</returns>
        public static BitmapSource ResizeBitmapSource(BitmapSource origin, double size)
        {
            if (origin == null)
            {
                return null;
            }
            else if (origin.PixelWidth <= 0 || origin.PixelHeight <= 0)
            {
                return origin;
            }


            // Width and height scale separately, so the output is always size by size: 64×32 at
            // size 16 scales by 0.25 and 0.5.
            TransformedBitmap transformedBitmap = new TransformedBitmap(origin, new ScaleTransform(size / origin.PixelWidth, size / origin.PixelHeight));
            // A frozen bitmap is immutable and can be used from other threads.
            if (transformedBitmap.CanFreeze)
            {
                transformedBitmap.Freeze();
            }

            return transformedBitmap;
        }
    }
}
