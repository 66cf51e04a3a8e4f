/*
 * Converts between BinaryField and WPF bitmaps. The writers lock a WriteableBitmap, fill its back
 * buffer row by row at BackBufferStride offsets, mark the whole area dirty and unlock so WPF
 * redraws. The indexed variant copies the field's raw words as one-bit pixels, the other writes
 * one Pbgra32 int per pixel, and reading thresholds each pixel's brightness.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;

namespace AlraRex.CoreLibrary
{
    public static class ExtentionsForWPF
    {
        public static WriteableBitmap ConvertToBitmap(this BinaryField bf)
        {
            var bitmap = new WriteableBitmap(bf.Width, bf.Height, 96, 96, PixelFormats.Pbgra32, null);
            WriteToBitmap(bf, bitmap);
            return bitmap;
        }

        public static WriteableBitmap ConvertToIndexedBitmap(this BinaryField bf, BitmapPalette p)
        {
            var bitmap = new WriteableBitmap(bf.Width, bf.Height, 96, 96, PixelFormats.Indexed1, p);
            bitmap.Lock();
            // The scratch row must hold all RealWidth words written below as well as the full
            // BackBufferStride bytes copied per row, hence the larger of the two.
            var arrlen = Math.Max(bitmap.BackBufferStride, bf.RealWidth * sizeof(int));
            var arr = new byte[arrlen];
            for (int j = 0; j < bf.Height; j++)
            {
                for (int i = 0; i < bf.RealWidth; i++)
                {
                    // Each raw word goes out most significant byte first, so its high bits become
                    // the leftmost pixels in the one-bit row.
                    var word = bf.GetRawData(j * bf.RealWidth + i);
                    arr[i * sizeof(int) + 0] = (byte)(word >> (8 * 3));
                    arr[i * sizeof(int) + 1] = (byte)(word >> (8 * 2));
                    arr[i * sizeof(int) + 2] = (byte)(word >> (8 * 1));
                    arr[i * sizeof(int) + 3] = (byte)(word >> (8 * 0));
                }
                IntPtr pNativeRow = IntPtr.Add(bitmap.BackBuffer, bitmap.BackBufferStride * j);
                Marshal.Copy(arr, 0, pNativeRow, bitmap.BackBufferStride);
            }
            bitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));
            bitmap.Unlock();
            return bitmap;
        }

        public static void WriteToBitmap(this BinaryField bf, WriteableBitmap tar)
        {
            tar.Lock();
            // A single row of ints is reused for every row, and only bf.Width ints are copied per
            // row, so the bitmap must be at least the field's size. Pbgra32 stores the bytes B, G,
            // R, A, which matches the packed A<<24|R<<16|G<<8|B int.
            var arr = new int[bf.Width];
            for (int j = 0; j < bf.Height; j++)
            {
                for (int i = 0; i < bf.Width; i++)
                {
                    arr[i] = Extentions.GetIntColorData(bf[i, j]);
                }
                IntPtr pNativeRow = IntPtr.Add(tar.BackBuffer, tar.BackBufferStride * j);
                Marshal.Copy(arr, 0, pNativeRow, arr.Length);
            }
            tar.AddDirtyRect(new Int32Rect(0, 0, tar.PixelWidth, tar.PixelHeight));
            tar.Unlock();
        }

        public static BinaryField ConvertToBinaryField(this System.Windows.Media.Imaging.BitmapSource image)
        {
            // Bgra32 gives any source one int per pixel with red in bits 16 to 23, and a stride of
            // width*4 leaves no padding, so j*width+i indexes every pixel.
            var bc = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
            int width = image.PixelWidth;
            int height = image.PixelHeight;
            BinaryField res = new BinaryField(width, height);

            int[] pixels = new int[image.PixelWidth * image.PixelHeight];
            bc.CopyPixels(pixels, image.PixelWidth * sizeof(int), 0);

            for (int i = 0; i < res.Width; i++)
            {
                for (int j = 0; j < res.Height; j++)
                {
                    var color = pixels[j * width + i];
                    // Gray 128,128,128 sums to 384 and becomes true, while 129,128,128 sums to 385
                    // and becomes false.
                    res[i, j] = (((color >> 16) & 0xFF) + ((color >> 8) & 0xFF) + (color & 0xFF)) <= 0x100 * 3 / 2;
                }
            }
            return res;
        }
    }
}
