/*
 * Parses dotted version text into integers for ordering, equality and network-compatibility
 * checks, and serializes only the raw string. Parts are recomputed from the string on every use,
 * and missing trailing parts count as zero, so "1.2" and "1.2.0" compare equal, test equal and
 * hash alike.
 */
using System;
using System.Runtime.Serialization;

namespace rpg
{
    [DataContract]
    public class GameVersion : IComparable<GameVersion>
    {
        [DataMember]
        string m_version;

        public GameVersion(string version)
        {
            m_version = version;
        }

        int[] parts
        {
            // A part that is not a whole number reads as 0, so "1.2b.3" gives [1, 0, 3]; null or
            // empty text gives no parts.
            get
            {
                if (string.IsNullOrEmpty(m_version))
                {
                    return new int[0];
                }
                return Array.ConvertAll(m_version.Split('.'), s =>
                {
                    int n;
                    return int.TryParse(s, out n) ? n : 0;
                });
            }
        }

        public bool IsNetCompatible(GameVersion other)
        {
            var a = parts;
            var b = (object)other == null ? new int[0] : other.parts;
            // Needs at least two parts on both sides, with the first two matching: "1.4.9" and
            // "1.4" pass, "1" and "1.0" do not.
            return a.Length >= 2 && b.Length >= 2 && a[0] == b[0] && a[1] == b[1];
        }

        public int CompareTo(GameVersion other)
        {
            var a = parts;
            var b = (object)other == null ? new int[0] : other.parts;
            // Compares over the longer length with absent parts as 0, so "1.10" beats "1.9" (10 >
            // 9); a null other counts as having no parts.
            for (int i = 0; i < Math.Max(a.Length, b.Length); ++i)
            {
                var d = (i < a.Length ? a[i] : 0).CompareTo(i < b.Length ? b[i] : 0);
                if (d != 0)
                {
                    return d;
                }
            }
            return 0;
        }

        static int Compare(GameVersion a, GameVersion b)
        {
            // A null left side sorts below any version and equals another null.
            return (object)a == null ? ((object)b == null ? 0 : -1) : a.CompareTo(b);
        }

        public static bool operator <(GameVersion a, GameVersion b) { return Compare(a, b) < 0; }
        public static bool operator >(GameVersion a, GameVersion b) { return Compare(a, b) > 0; }
        public static bool operator <=(GameVersion a, GameVersion b) { return Compare(a, b) <= 0; }
        public static bool operator >=(GameVersion a, GameVersion b) { return Compare(a, b) >= 0; }

        public static bool operator ==(GameVersion a, GameVersion b)
        {
            return (object)a == null || (object)b == null ? (object)a == (object)b : a.CompareTo(b) == 0;
        }

        public static bool operator !=(GameVersion a, GameVersion b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return this == obj as GameVersion;
        }

        public override int GetHashCode()
        {
            var a = parts;
            var n = a.Length;
            // Drops trailing zeros so versions equal under == also hash alike: [1, 2, 0] hashes as
            // "1.2".
            while (n > 0 && a[n - 1] == 0)
            {
                --n;
            }
            return string.Join(".", new ArraySegment<int>(a, 0, n)).GetHashCode();
        }

        public override string ToString()
        {
            return m_version;
        }
    }
}
