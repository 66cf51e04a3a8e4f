/*
 * Records one filter application as a filter index plus a top-left position, and converts it to
 * and from a single text line "index x y". IsValid checks both values against the position limits
 * in ConstValues and the filters of a GameInfo; Answer calls it for every record it holds.
 * Equality compares the index and the position.
 */
using System;
using System.IO;
using System.Linq;

namespace AlraRex.CoreLibrary
{
    /// <summary>
    /// 1回ぶちこまれた演算を保持する構造体です。
    /// </summary>
    public struct FilterOperation : IEquatable<FilterOperation>, IToTextSerialize
    {
        /// <summary>
        /// 使ったフィルターのID
        /// </summary>
        public readonly int FilterIndex;
        /// <summary>
        /// フィルターの適用位置
        /// 左上を指すべき
        /// </summary>
        public readonly Indexer2D Pos;
        /// <summary>
        /// FilterOperationを初期化します。
        /// </summary>
        /// <param name="filterID">使ったフィルターのID</param>
        /// <param name="pos">フィルターの適用位置</param>
        public FilterOperation(int filterID, Indexer2D pos)
        {
            FilterIndex = filterID;
            Pos = pos;
        }
        public bool IsValid(GameInfo gi)
        {
            // Each coordinate must lie within FilterPosMin to FilterPosMax inclusive, checked
            // separately for X and Y.
            if (Pos.X < ConstValues.FilterPosMin || ConstValues.FilterPosMax < Pos.X)
            {
                return false;
            }
            if (Pos.Y < ConstValues.FilterPosMin || ConstValues.FilterPosMax < Pos.Y)
            {
                return false;
            }
            // The index must address one of the game's filters, from 0 to Count-1.
            if (FilterIndex < 0 || gi.Filters.Count() <= FilterIndex)
            {
                return false;
            }
            return true;
        }
        public FilterOperation(TextReader r)
        {
            var l = r.ReadLineInt32();
            // A line with more or fewer than three numbers throws FormatException; non-numeric
            // text already fails in int.Parse.
            if (l.Count != 3)
            {
                throw new FormatException("パースが失敗しました");
            }
            FilterIndex = l[0];
            Pos = new Indexer2D(l[1], l[2]);
        }
        public void ToTextSerialize(TextWriter w)
        {
            w.Write(FilterIndex);
            w.Write(' ');
            w.Write(Pos.X);
            w.Write(' ');
            w.Write(Pos.Y);
            // Writes the three space-separated numbers on one line, in the order the reading
            // constructor expects.
            w.WriteLine();
        }
        public override int GetHashCode()
        {
            // Combines the index with the position hash by XOR, so operations that compare equal
            // also hash alike.
            return FilterIndex ^ Pos.GetHashCode();
        }
        public override string ToString()
        {
            return String.Format("FilterID:{0} X:{1} Y:{2}",FilterIndex,Pos.X,Pos.Y);
        }
        #region Equals and operators

        public bool Equals(FilterOperation other)
        {
            if (Object.ReferenceEquals(other, null))
            {
                return false;
            }
            // Pos is compared with the Indexer2D == operator, which compares X and Y.
            return FilterIndex == other.FilterIndex
                && Pos == other.Pos;
        }

        public override bool Equals(object obj)
        {
            if ((obj is FilterOperation) == false)
            {
                return false;
            }
            return Equals((FilterOperation)obj);
        }

        public static bool operator ==(FilterOperation a, FilterOperation b)
        {
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }
            if (Object.ReferenceEquals(a, null))
            {
                return false;
            }
            // For this value type, the comparison ends in Equals, which compares index and
            // position.
            return a.Equals(b);
        }

        public static bool operator !=(FilterOperation a, FilterOperation b)
        {
            return (a == b) == false;
        }

        #endregion
    }
}
