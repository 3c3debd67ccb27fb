/*
 * Static helpers that inspect and shrink image bytes with SkiaSharp. ImageSize reads pixel
 * dimensions, ImageResize scales an image to fit a box and re-encodes it as JPEG, and IsValidImage
 * checks the leading bytes for a few common formats. ImageSize and ImageResize catch any failure,
 * log it to the console and return a sentinel, (-1, -1) or null, instead of throwing.
 */
using System.Drawing;

using SkiaSharp;

namespace VelnoLio
{
    public class ImageTools
    {
        public static Size ImageSize(byte[] imageArray)
        {
            try
            {
                // Decode returns null for data it cannot read, and the resulting exception on
                // Width lands in the catch, giving (-1, -1).
                using var original = SKBitmap.Decode(imageArray);

                return new Size(original.Width, original.Height);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("<<< ImageSize : Error : " + e.Message + " >>>");
                return new Size(-1, -1);
            }
        }

        public static byte[]? ImageResize(byte[] imageArray, int maxWidth, int maxHeight)
        {
            try
            {
                using var inStream = new SKMemoryStream(imageArray);

                using var original = SKBitmap.Decode(inStream);

                // The smaller ratio makes both sides fit and keeps the aspect ratio; e.g.
                // 2000x1000 into 800x800 gives min(0.4, 0.8) = 0.4, so 800x400. A factor above 1
                // enlarges small images.
                var scaleFactor = Math.Min((float)maxWidth / original.Width, (float)maxHeight / original.Height);
                // The int cast truncates, so a side can come out one pixel short of the exact
                // product.
                var newWidth = (int)(original.Width * scaleFactor);
                var newHeight = (int)(original.Height * scaleFactor);

                using var resizedBitmap = original.Resize(new SKImageInfo(newWidth, newHeight), SKFilterQuality.High);

                if (resizedBitmap == null)
                    return null;

                using var image = SKImage.FromBitmap(resizedBitmap);
                using var encodedData = image.Encode(SKEncodedImageFormat.Jpeg, 92);

                return encodedData.ToArray();
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("<<< ImageResize : Error : " + e.Message + " >>>");
                return null;
            }
        }

        public static bool IsValidImage(byte[] imageArray)
        {
            // Requires four bytes even though only the PNG check reads the fourth.
            if (imageArray == null || imageArray.Length < 4)
                return false;

            if (imageArray[0] == 0xFF && imageArray[1] == 0xD8 && imageArray[2] == 0xFF)
                return true; // JPEG format

            if (imageArray[0] == 0x89 && imageArray[1] == 0x50 && imageArray[2] == 0x4E && imageArray[3] == 0x47)
                return true; // PNG format

            if (imageArray[0] == 0x47 && imageArray[1] == 0x49 && imageArray[2] == 0x46)
                return true; // GIF format

            if (imageArray[0] == 0x42 && imageArray[1] == 0x4D)
                return true; // BMP format

            return false; // Unknown or unsupported image format
        }
    }
}
