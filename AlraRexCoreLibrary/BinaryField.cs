/*
 * Stores a Width x Height grid of bits packed into 32-bit words, one row of RealWidth words after
 * another. Column x is held in word x>>5 at bit 31-(x&31), so the leftmost cell is the most
 * significant bit. Filters are XORed onto the grid word by word: BinaryFieldFilter keeps 32 copies
 * of a pattern pre-shifted by 0 to 31 bits, and Apply picks the copy that fits the target column,
 * so no bit shifting is done at apply time. Padding bits past Width in each row's last word are
 * kept out of counts by LastMask. Fields round-trip through text as width, height and one 0/1 line
 * per row.
 */
using System;
using System.IO;
using System.Linq;

namespace AlraRex.CoreLibrary
{
    public class BinaryField : IEquatable<BinaryField>, IToTextSerialize
    {

        public const int FieldBitCount = 32;
        public UInt32[] map;
        /// <summary>
        /// 表現できない桁のマスク
        /// </summary>
        public readonly uint LastMask;
        public readonly int Height;
        public readonly int Width;
        /// <summary>
        /// Number of 32-bit words per row; it can be one more than Width/32 rounded up when the
        /// field is built with a shift.
        /// </summary>
        public readonly int RealWidth;

        public int NbTotalCell
        {
            get
            {
                return this.Height * this.Width;
            }
        }


        static int getDivIndex(int x)
        {
            return x >> 5;
        }
        static int getModIndex(int x)
        {
            return x & 31;
        }
        int getRealIndex(int x, int y)
        {
            return y * this.RealWidth + x;
        }

        public bool this[int x, int y]
        {
            get
            {
                // Reads the bit of column x from its row word; x=33 lies in word 1 at shift 30.
                return (map[getRealIndex(getDivIndex(x), y)] >> (31 - getModIndex(x)) & 1u) == 1u;
            }
            set
            {
                // Setting ORs the bit in and clearing ANDs with its complement, leaving the other
                // 31 cells of the word untouched.
                var m = 1u << (31 - getModIndex(x));
                if (value)
                {
                    map[getRealIndex(getDivIndex(x), y)] |= m;
                }
                else
                {
                    map[getRealIndex(getDivIndex(x), y)] &= ~m;
                }

            }
        }
        public UInt32 GetRawData(int index)
        {
            return this.map[index];
        }

        /// <summary>
        /// Sets only the sizes; each constructor chaining here allocates map itself.
        /// </summary>
        BinaryField(int width, int height, int diff)
        {
            this.Width = width;
            this.Height = height;
            // Keeps the top Width%32 bits: for Width 10 the shift is 22, giving 0xFFC00000. When
            // Width is a multiple of 32, C# masks the shift count 32 to 0, so the mask is all ones
            // and the whole last word counts.
            this.LastMask = 0xffffffff << (FieldBitCount - Width % FieldBitCount);
            // Words needed for Width cells shifted right by diff bits: Width 10 with diff 25 needs
            // (10+25+31)/32 = 2 words.
            this.RealWidth = (this.Width + diff + FieldBitCount - 1) / FieldBitCount;
        }
        /// <summary>
        /// widthxheightの盤面(配置場所なし)を初期化します。
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public BinaryField(int width, int height)
            : this(width, height, 0)
        {
            map = new uint[Height * RealWidth];
        }
        internal BinaryField(BinaryField field)
        {
            this.Width = field.Width;
            this.Height = field.Height;
            this.LastMask = field.LastMask;
            this.RealWidth = field.RealWidth;
            // ToArray gives the copy its own word array, so changes to the clone do not touch the
            // source.
            this.map = field.map.ToArray();
        }
        internal BinaryField(BinaryField field, int diff)
            : this(field.Width, field.Height, diff)
        {
            map = new uint[Height * RealWidth];
            // Unpacks each row into booleans and repacks it with diff leading zero bits, giving
            // the same pattern moved diff columns to the right.
            bool[] buf = new bool[Width];
            this.Height.TimesRepeat(y =>
            {
                field.getLineData(y, buf);
                this.writeToUInt32(y, buf, diff);
            });
        }
        /// <summary>
        /// TextReaderから(単射される？)フォーマットのままコンストラクトします。
        /// 変換規則はテキストのフォーマットで。
        /// </summary>
        /// <param name="r">入力ストリーム</param>
        public BinaryField(TextReader r)
            : this(r.ReadInt32(), r.ReadInt32(), 0)
        {
            map = new uint[Height * RealWidth];
            for (int j = 0; j < Height; j++)
            {
                var l = r.ReadBooleanArray();
                // Rows must be exactly Width characters; a shorter or longer line throws
                // FormatException.
                if (l.Length != Width)
                {
                    throw new FormatException("パースできない");
                }
                this.writeToUInt32(j, l, 0);
            }
        }

        private void writeToUInt32(int y, bool[] src, int diff)
        {
            int index = 0;
            // The first word starts at bit position diff, so only 32-diff cells go into it and its
            // top diff bits stay zero; with diff 3, src[0] lands on bit 28, which is column 3.
            int bitPos = diff;
            for (int i = 0; i < RealWidth; i++)
            {
                uint word = 0;
                while (bitPos < FieldBitCount)
                {
                    word <<= 1;
                    // Past the end of src, zeros are shifted in, filling padding and any trailing
                    // word.
                    word |= (uint)((index >= src.Length) ? 0 : src[index] ? 1 : 0);
                    bitPos++;
                    index++;
                }
                map[getRealIndex(i, y)] = word;
                // Every later word of the row takes a full 32 cells.
                bitPos = 0;
            }
        }
        private void getLineData(int y, bool[] dst)
        {
            int pos = getRealIndex(0, y);
            for (int i = 0; i < Width; i++)
            {
                dst[i] = (this.map[getDivIndex(i) + pos] >> (31 - getModIndex(i)) & 1u) == 1u;
            }
        }
        /// <summary>
        /// ストリームに書き込みます。
        /// TextReaderのバイナリが読み取れます。
        /// </summary>
        /// <param name="w"></param>
        public void ToTextSerialize(TextWriter w)
        {
            w.WriteLine(Width);
            w.WriteLine(Height);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    w.Write((this[x, y]) ? '1' : '0');
                }
                w.WriteLine();
            }
        }

        /// <summary>
        /// この盤面の違反マスを求めます。
        /// </summary>
        /// <returns>違反マスの数</returns>
        public int CountFalse()
        {
            // Starts from the cell count and subtracts BitCount of each word in every row, so the
            // result is the number of clear cells. The last word is masked with LastMask first, so
            // padding past Width is not counted.
            int nb = NbTotalCell;
            for (int y = 0; y < this.Height; y++)
            {
                for (int i = 0; i < RealWidth - 1; i++)
                {
                    nb -= map[getRealIndex(i, y)].BitCount();
                }
                nb -= (map[getRealIndex(RealWidth - 1, y)] & this.LastMask).BitCount();
            }
            return nb;
        }
        /// <summary>
        /// この盤面と他の盤面の両方で，違反マスとなっているか見えているマスの個数を求めます。
        /// </summary>
        /// <param name="xor">其方</param>
        /// <returns>違反マスの数</returns>
        public int CountFalse(BinaryField xor)
        {
            int nb = NbTotalCell;
            for (int y = 0; y < this.Height; y++)
            {
                for (int i = 0; i < RealWidth - 1; i++)
                {
                    // XOR leaves a bit set where the two fields differ, so the result is the
                    // number of cells where they agree; it equals NbTotalCell only when the fields
                    // match.
                    nb -= (map[getRealIndex(i, y)] ^ xor.map[getRealIndex(i, y)]).BitCount();
                }
                nb -= ((map[getRealIndex(RealWidth - 1, y)] ^ xor.map[getRealIndex(RealWidth - 1, y)]) & this.LastMask).BitCount();
            }
            return nb;
        }
        public void Apply(BinaryField field)
        {
            // Whole-field XOR pairs words by index, so both fields must have the same shape.
            if (Height != field.Height
                || Width != field.Width
                || LastMask != field.LastMask)
            {
                throw new InvalidOperationException("無理");
            }
            map.Length.TimesRepeat(i =>
                map[i] ^= field.map[i]);
        }
        public void Apply(BinaryFieldFilter field, Indexer2D pos)
        {
            Apply(field, pos.X, pos.Y);
        }
        public void Apply(BinaryFieldFilter filter, int left, int top)
        {
            // Rows of the filter above row 0 or below the last row are clipped.
            int stY = Math.Max(0, top);
            int edY = Math.Min(Height, top + filter.Height);
            int filterOffsetX, goalX;
            // filterOffsetX is left mod 32 and goalX is the word index of left rounded down, so
            // Filters[filterOffsetX] lines up word for word with the field from word goalX on;
            // left 40 gives offset 8 and word 1.
            if (left >= 0)
            {
                filterOffsetX = left % FieldBitCount;
                goalX = left / FieldBitCount;
            }
            else
            {
                // For a negative left, a multiple of 32 is added so that % and / work on a
                // non-negative value, then removed again from the word index: left -5 gives offset
                // 32, filterOffsetX 27 and goalX -1, placing filter column 0 at field column -5.
                int offset = (Math.Abs(left) + FieldBitCount) / FieldBitCount * FieldBitCount;
                filterOffsetX = (left + offset) % FieldBitCount;
                goalX = (left + offset) / FieldBitCount - offset / FieldBitCount;
            }
            var fil = filter.Filters[filterOffsetX];

            // Words left of column 0 or past RealWidth are skipped; the filter's starting word
            // moves by stX-goalX to match.
            int stX = Math.Max(0, goalX);
            int edX = Math.Min(RealWidth, goalX + fil.RealWidth);
            int nbWords = edX - stX;
            for (int y = stY; y < edY; y++)
            {
                int myPos = getRealIndex(stX, y);
                int fiPos = fil.getRealIndex(stX - goalX, y - top);
                for (int i = 0; i < nbWords; ++i)
                {
                    // Bits pushed past Width but still inside the last word land in padding, which
                    // the CountFalse methods mask off with LastMask.
                    map[i + myPos] ^= fil.map[i + fiPos];
                }
            }
        }

        /// <summary>
        /// 全く適当に順次ループします。
        /// </summary>
        /// <param name="action">(座標,矩形交換前状態)のアクションデリゲート</param>
        public void Loop(Action<Indexer2D, bool> action)
        {
            // Visits rows top to bottom and each row left to right, passing each cell's
            // coordinates and current value.
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    action(new Indexer2D(x, y), this[x, y]);
                }
            }
        }
        public BinaryField Clone()
        {
            return new BinaryField(this);
        }

        #region Equals and operators
        public override int GetHashCode()
        {
            // Equal fields have the same size, so the size alone gives equal fields equal codes.
            return Width ^ (Height << 16);
        }
        public bool Equals(BinaryField other)
        {
            if (Object.ReferenceEquals(other, null))
            {
                return false;
            }
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }
            if (this.Width != other.Width || this.Height != other.Height)
            {
                return false;
            }
            if (LastMask != other.LastMask)
            {
                return false;
            }
            // Sizes and masks were checked above, so the word-by-word comparison in CountFalse
            // lines up.
            return this.CountFalse(other) == NbTotalCell;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BinaryField);
        }

        public static bool operator ==(BinaryField a, BinaryField b)
        {
            // The same reference, including both null, is equal; a null left side against a
            // non-null right side is unequal; otherwise Equals handles a null right side.
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }
            if (Object.ReferenceEquals(a, null))
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(BinaryField a, BinaryField b)
        {
            return (a == b) == false;
        }
        #endregion
    }
}
