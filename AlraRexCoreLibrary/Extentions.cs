/*
 * General extension helpers for iteration and repetition callbacks, millisecond-to-TimeSpan
 * conversion and bit counting. They also pack a BinaryField into 32-bit ARGB integers, black for
 * true and white for false, in rows spaced by a caller-given byte stride, which the bitmap writers
 * build on.
 */
using System;
using System.Collections.Generic;

namespace AlraRex.CoreLibrary
{
    public static class Extentions
    {
        public static void ForEach<T>(this IEnumerable<T> elem, Action<T> action)
        {
            foreach (var item in elem)
            {
                action(item);
            }
        }

        public static TimeSpan ToTimeSpan(this int milliseconds)
        {
            return new TimeSpan(0, 0, 0, 0, milliseconds);
        }

        public static void TimesRepeat(this int nbRepeat, Action<int> action)
        {
            // Calls action with each index from 0 to nbRepeat-1 in order; zero or a negative count
            // never calls it.
            for (int i = 0; i < nbRepeat; i++)
            {
                action(i);
            }
        }

        public static int GetIntARGBColor(this System.Windows.Media.Color c)
        {
            return c.A << 24 | c.R << 16 | c.G << 8 | c.B;
        }

        public static int BitCount(this uint i)
        {
            // Parallel bit count: first each pair, then each nibble, then each byte holds its own
            // count, and the last shifts sum them. For 11 (1011) the first step gives 0110, pair
            // counts 1 and 2, and the next step gives 3.
            i = i - ((i >> 1) & 0x55555555);
            i = (i & 0x33333333) + ((i >> 2) & 0x33333333);
            i = (i + (i >> 4)) & 0x0f0f0f0f;
            i = i + (i >> 8);
            i = i + (i >> 16);
            return (int)(i & 0x3f);
        }

        public static readonly int whiteIntData = System.Windows.Media.Colors.White.GetIntARGBColor();
        public static readonly int blackIntData = System.Windows.Media.Colors.Black.GetIntARGBColor();
        public static int GetIntColorData(bool b)
        {
            if (!b) return whiteIntData;
            return blackIntData;
        }

        public static int[] ConvertToArrayData(this BinaryField bf, int height, int stride)
        {
            var arr = new int[height * stride / 4];
            bf.ConvertToArrayData(arr, height, stride);
            return arr;
        }

        public static void ConvertToArrayData(this BinaryField bf, int[] arr, int height, int stride)
        {
            // Rows start every stride/4 ints, so with Width 3 and stride 16, pixel (2,1) lands at
            // index 6; padding ints past Width stay untouched.
            var intStride = stride / sizeof(int);
            for (int j = 0; j < bf.Height; j++)
            {
                for (int i = 0; i < bf.Width; i++)
                {
                    arr[j * intStride + i] = Extentions.GetIntColorData(bf[i, j]);
                }
            }
        }
    }
}
