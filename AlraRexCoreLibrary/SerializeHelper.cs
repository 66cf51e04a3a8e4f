/*
 * Extension methods that read one line from a TextReader and parse it as a number, a
 * space-separated list of numbers, a row of 0/1 flags or a date, plus a helper that captures any
 * IToTextSerialize object as a string. Each reader consumes exactly one line, which keeps the
 * line-based formats of the other classes in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlraRex.CoreLibrary
{
    public static class SerializeHelper
    {
        /// <summary>
        /// スペース区切りされた数値を読み出し、返します。
        /// </summary>
        public static IList<int> ReadLineInt32(this TextReader r)
        {
            // Only spaces separate values, and RemoveEmptyEntries drops the empty pieces left by
            // repeated spaces; an empty line gives an empty list.
            string[] l = r.ReadLine().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return l.Select(x => int.Parse(x)).ToArray();
        }
        /// <summary>
        /// 1行読み出し、数値に変換して返します。
        /// </summary>
        public static int ReadInt32(this TextReader r)
        {
            // At the end of input ReadLine returns null, and int.Parse then throws.
            return int.Parse(r.ReadLine());
        }
        public static long ReadInt64(this TextReader r)
        {
            return long.Parse(r.ReadLine());
        }
        /// <summary>
        /// 1行読み出し、32ビット符号なし整数に変換して返します。
        /// </summary>
        public static UInt32 ReadUInt32(this TextReader r)
        {
            return UInt32.Parse(r.ReadLine());
        }
        /// <summary>
        /// 1／0の文字列を読み出し、真偽値の配列に変換して返します。
        /// </summary>
        public static bool[] ReadBooleanArray(this TextReader r)
        {
            string source = r.ReadLine();
            // An empty line yields an empty array; any character other than 0 or 1 throws
            // FormatException.
            bool[] ret = new bool[source.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                switch (source[i])
                {
                    case '0':
                        ret[i] = false;
                        break;
                    case '1':
                        ret[i] = true;
                        break;
                    default:
                        throw new FormatException("パースできない");
                }
            }
            return ret;
        }
        /// <summary>
        /// 1行読み出し、日時に変換して返します。
        /// </summary>
        public static DateTime ReadDateTime(this TextReader r)
        {
            string line = r.ReadLine();
            // Parsed with the current culture, so it reads times that were written under the same
            // culture.
            return DateTime.Parse(line);
        }
        /// <summary>
        /// 指定したインスタンスのテキスト直列化を行い、それを返します。
        /// Flush処理は呼ばれません。
        /// </summary>
        /// <param name="sel">直列化したいインスタンス</param>
        /// <returns>直列化された文字列</returns>
        public static string ToTextSerialize(this IToTextSerialize sel)
        {
            // StringWriter collects the output in memory, so the returned string is complete
            // without a flush.
            var w = new StringWriter();
            sel.ToTextSerialize(w);
            return w.ToString();
        }
    }

}
