/*
 * Re-encodes image bytes as JPEG at a smaller size through four ResizeImage overloads. They take
 * fixed target dimensions, a percentage of the original size, a percentage plus JPEG quality, or a
 * cap on the longer side plus quality. Each decodes the bytes with BitmapFactory, scales with
 * CreateScaledBitmap without filtering, and compresses the result into a new JPEG byte array.
 */
using Android.Graphics;
using QuadaFen.PlatformServices;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(QuadaFen.Droid.PlatformServices.ImpCompressImage))]
namespace QuadaFen.Droid.PlatformServices
{
    public class ImpCompressImage : ICompressImage
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Width and height are truncated to whole pixels, and the aspect ratio is not
            // preserved.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);

            using (MemoryStream ms = new MemoryStream())
            {
                // Quality 100 keeps JPEG loss lowest, so the size saving comes only from the
                // smaller dimensions.
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }

        public byte[] ResizeImage(byte[] imageData, float compressRatio)
        {
            // Load the bitmap
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // compressRatio is a percentage: 50 on a 4000x3000 image gives 2000x1500, truncated
            // toward zero. A ratio small enough to make a side 0 makes the scaling call fail.
            int height = (int)(originalImage.Height * compressRatio/100f);
            int width = (int)(originalImage.Width * compressRatio / 100f);
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, width, height, false);

            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }

        public byte[] ResizeImage(byte[] imageData, float compressRatio, int compressQuality)
        {
            // Load the bitmap
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            int height = (int)(originalImage.Height * compressRatio / 100f);
            int width = (int)(originalImage.Width * compressRatio / 100f);
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, width, height, false);

            using (MemoryStream ms = new MemoryStream())
            {
                // compressQuality is the JPEG quality passed to Compress, from 0 to 100.
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, compressQuality, ms);
                return ms.ToArray();
            }
        }

        public byte[] ResizeImage(byte[] imageData, int resizeTo,int compressQuality)
        {
            // Load the bitmap
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            int originalHeight = originalImage.Height;
            int originalWidth = originalImage.Width;
            int finalWidth = originalImage.Width;
            int finalHeight = originalImage.Height;
            // Only the longer side is compared with resizeTo, and a square image takes the width
            // branch.
            if (originalHeight > originalWidth)
            {
                if (originalHeight > resizeTo)
                {
                    // we need to resize down
                    finalHeight = resizeTo;
                    // Integer math keeps the aspect ratio: 3000x4000 with resizeTo 1000 gives
                    // 750x1000.
                    finalWidth = (originalWidth * resizeTo) / originalHeight;
                }
            }
            else
            {
                if (originalWidth > resizeTo)
                {
                    // resize
                    finalWidth = resizeTo;
                    // For example, 4000x3000 with resizeTo 1000 gives 1000x750.
                    finalHeight = (originalHeight * resizeTo) / originalWidth;
                }
            }
            // Images already within resizeTo keep their size but are still re-encoded at
            // compressQuality.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, finalWidth, finalHeight, false);

            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, compressQuality, ms);
                return ms.ToArray();
            }
        }
    }

}
