/*
 * Moves pixels between BinaryField and System.Drawing bitmaps by locking the raster data in 32-bit
 * premultiplied ARGB and copying whole buffers with Marshal.Copy. Writing packs the field with the
 * shared ARGB helpers, and reading turns each pixel into true when its colour is dark enough.
 */
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;

namespace AlraRex.CoreLibrary
{
    public static class ExtentionsForDrawing
    {
        public static void WriteToDrawingBitmap(this BinaryField bf, Bitmap tar)
        {
            // The locked bitmap sets the array's height and stride, but the field's own width and
            // height drive the fill, so the bitmap must be at least the field's size.
            var rasterData = tar.LockBits(new Rectangle(0, 0, tar.Width, tar.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            var arr = bf.ConvertToArrayData(rasterData.Height, rasterData.Stride);
            Marshal.Copy(arr, 0, rasterData.Scan0, arr.Length);
            tar.UnlockBits(rasterData);
        }

        public static Bitmap ConvertToDrawingBitmap(this BinaryField bf)
        {
            Bitmap image = new Bitmap(bf.Width, bf.Height, PixelFormat.Format32bppPArgb);
            WriteToDrawingBitmap(bf, image);
            return image;
        }

        public static BinaryField ConvertToBinaryFieldFromBitmap(this System.Drawing.Bitmap image)
        {
            // Requesting Format32bppPArgb makes every source format arrive as one int per pixel,
            // and the loop below indexes rows width ints apart.
            BitmapData rasterData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            int[] pixels = new int[rasterData.Height * rasterData.Stride / sizeof(int)];

            Marshal.Copy(rasterData.Scan0, pixels, 0, pixels.Length);
            image.UnlockBits(rasterData);
            int width = image.Width;
            int height = image.Height;
            BinaryField res = new BinaryField(width, height);

            for (int i = 0; i < res.Width; i++)
            {
                for (int j = 0; j < res.Height; j++)
                {
                    var color = pixels[j * width + i];
                    // A pixel becomes true when its red, green and blue bytes (bits 16, 8 and 0)
                    // sum to at most 384 (0x100 * 3 / 2).
                    res[i, j] = (((color >> 16) & 0xFF) + ((color >> 8) & 0xFF) + (color & 0xFF)) <= 0x100 * 3 / 2;
                }
            }
            return res;
        }
    }
}
