/*
 * Identifies clients and matches by a 32-bit number, either random or folded from a SHA-256 hash
 * of a string. Equality, hashing and both operators compare only that number. Hashed IDs record
 * their source string in a static dictionary that ToString returns instead of the number, and a
 * different string reaching the same number throws.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace AlraRex.CoreLibrary
{
    using System.IO;
    /// <summary>
    /// クライアント、試合の識別番号
    /// </summary>
    public class IDField : IToTextSerialize
    {
        public readonly UInt32 ID;

        /// <summary>
        /// Random is not thread-safe, so calls are serialized by locking it; Next() yields 0 to
        /// int.MaxValue-1, so random IDs never set the top bit.
        /// </summary>
        static Random rand = new Random();
        public IDField()
        {
            lock (rand)
            {
                ID = (uint)rand.Next();
            }
        }

        private IDField(UInt32 id)
        {
            ID = id;
        }

        public IDField(TextReader r)
        {
            ID = SerializeHelper.ReadUInt32(r);
        }

        public void ToTextSerialize(TextWriter w)
        {
            w.WriteLine(ID);
        }

        public static IDField GetStringHashID(string name, string salt)
        {
            // The recorded string is name+salt, so ToString shows the salted text.
            return IDField.GetStringHashID(name + salt);
        }

        public static IDField GetStringHashID(string name)
        {
            using (var sha256Hash = new SHA256Managed())
            {
                var source = Encoding.Unicode.GetBytes(name);
                var hash = sha256Hash.ComputeHash(source);
                uint a = 0;
                for (int i = 0; i < hash.Length; i++)
                {
                    // Byte i is XORed into byte position i%4, so each of the four ID bytes is the
                    // XOR of eight of the 32 hash bytes; for example, hash[0] and hash[4] both
                    // land in the low byte.
                    a ^= ((uint)hash[i]) << (i % 4) * 8;
                }
                var id = new IDField(a);
                id.SetString(name);
                return id;
            }
        }

        static ConcurrentDictionary<IDField, string> dict = new ConcurrentDictionary<IDField, string>();

        private void SetString(string s)
        {
            if (s == null) new ArgumentNullException();
            // Keys compare by ID, so hashing the same name again finds its own string. A different
            // string with an equal ID makes GetOrAdd return the earlier string and triggers the
            // exception.
            if (dict.GetOrAdd(this, s) != s)
            {
                throw new ApplicationException("衝突した");
            }
        }

        public static IDField Parse(string str)
        {
            return new IDField(UInt32.Parse(str));
        }

        public static bool TryParse(string s, out IDField id)
        {
            uint tmp;
            var res = UInt32.TryParse(s, out tmp);
            id = new IDField(tmp);
            return res;
        }

        public override string ToString()
        {
            string s;
            if (dict.TryGetValue(this, out s))
            {
                return s;
            }
            return ID.ToString();
        }

        public override int GetHashCode()
        {
            return (int)ID;
        }

        public bool Equals(IDField other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return this.ID == other.ID;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IDField);
        }

        public static bool operator ==(IDField a, IDField b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(IDField a, IDField b)
        {
            return !(a == b);
        }
    }
}
