/*
 * An immutable integer X/Y pair used for board positions, with vector addition and subtraction and
 * component-wise equality.
 */
using System;

namespace AlraRex.CoreLibrary
{
    public struct Indexer2D
    {
        public readonly int X;
        public readonly int Y;
        public Indexer2D(int x, int y)
            : this()
        {
            this.X = x;
            this.Y = y;
        }
        public static Indexer2D operator +(Indexer2D pt, Indexer2D offset)
        {
            return Indexer2D.Add(pt, offset);
        }

        public static Indexer2D operator -(Indexer2D pt, Indexer2D offset)
        {
            return Indexer2D.Subtract(pt, offset);
        }

        public static bool operator ==(Indexer2D left, Indexer2D right)
        {
            // Equality compares X and Y only.
            return left.Equals(right);
        }

        public static bool operator !=(Indexer2D left, Indexer2D right)
        {
            return !(left == right);
        }

        public static Indexer2D Add(Indexer2D pt, Indexer2D offset)
        {
            return new Indexer2D(pt.X + offset.X, pt.Y + offset.Y);
        }

        public static Indexer2D Subtract(Indexer2D pt, Indexer2D offset)
        {
            return new Indexer2D(pt.X - offset.X, pt.Y - offset.Y);
        }

        public bool Equals(Indexer2D obj)
        {
            return this.X == obj.X && this.Y == obj.Y;
        }

        public override bool Equals(object obj)
        {
            // Any other type, including null, is unequal.
            if ((obj is Indexer2D) == false)
            {
                return false;
            }
            Indexer2D at = (Indexer2D)obj;
            return Equals(at);
        }

        public override int GetHashCode()
        {
            // XOR of the coordinates: (1,2) and (2,1) both hash to 3, while equal values always
            // hash the same.
            return this.X ^ this.Y;
        }
        public override string ToString()
        {
            // Formats as {X=1,Y=2}.
            return "{" +
                "X=" + X + "," +
                "Y=" + Y + '}';
        }
    }
}
