using System;
using System.Globalization;

namespace December
{
    /// <summary>
    /// A script number. The raw word is the bit pattern of an IEEE double: raw 0 is the number 0, and
    /// new Number64(raw) / InternalData carry raw words (program positions, packed text) unchanged.
    /// </summary>
    public struct Number64 : IMemory, IComparable, IComparable<Number64>, IEquatable<Number64>
    {
        private readonly long data;
        private static readonly Random random = new Random();
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        private const double Deg = Math.PI / 180;

        public Number64(long internalData) { data = internalData; }
        private static Number64 N(double v) => new Number64(BitConverter.DoubleToInt64Bits(v));
        private double V => BitConverter.Int64BitsToDouble(data);
        internal double Double => V;

        public long InternalData => data;
        public static Number64 Zero => new Number64(0);
        public static Number64 One => N(1);

        public Number64 AsNumber => this;
        public string AsString => V == 0 ? "0" : V.ToString("G15", inv);
        public MGroup AsGroup => new MGroup(this);
        public bool AsBoolean => V != 0;
        public IMemory Clone() => this;
        /// <summary>"(n)" and the shortest decimal text that reads back to the same double.</summary>
        public string Serialize()
        {
            string s = AsString;
            return "(n)" + (double.Parse(s, inv) == V || double.IsNaN(V) ? s : V.ToString("G17", inv));
        }
        public override string ToString() => AsString;

        /// <summary>Plain decimal text (or what AsString prints); anything else reads as 0.</summary>
        public static Number64 Parse(string s) =>
            double.TryParse(s?.Trim(), NumberStyles.Float, inv, out double d) ? N(d) : Zero;
        public static Number64 Deserialize(string s) => Parse(s);

        /// <summary>Text as words: word 0 holds the length, then four UTF-16 units per word, lowest bits first.</summary>
        public static Number64[] EncodeUnicode(string s)
        {
            var r = new Number64[1 + (s.Length + 3) / 4];
            r[0] = new Number64(s.Length);
            for (int i = 0; i < s.Length; i++)
                r[1 + i / 4] = new Number64(r[1 + i / 4].data | (long)s[i] << (16 * (i % 4)));
            return r;
        }

        public static implicit operator Number64(int v) => N(v);
        public static implicit operator Number64(float v) => N(double.Parse(v.ToString("R", inv), inv));
        public static implicit operator Number64(double v) => N(v);
        public static explicit operator Number64(decimal v) => N((double)v);
        public static explicit operator int(Number64 n) => unchecked((int)(long)n.V);
        public static explicit operator long(Number64 n) => (long)n.V;
        public static explicit operator float(Number64 n) => (float)n.V;
        public static explicit operator decimal(Number64 n) => (decimal)n.V;

        public static Number64 operator +(Number64 a, Number64 b) => N(a.V + b.V);
        public static Number64 operator -(Number64 a, Number64 b) => N(a.V - b.V);
        public static Number64 operator *(Number64 a, Number64 b) => N(a.V * b.V);
        public static Number64 operator /(Number64 a, Number64 b) => N(a.V / b.V);
        public static Number64 operator %(Number64 a, Number64 b) => N(a.V % b.V);
        public static Number64 operator -(Number64 a) => N(-a.V);
        public static bool operator ==(Number64 a, Number64 b) => a.V == b.V;
        public static bool operator !=(Number64 a, Number64 b) => a.V != b.V;
        public static bool operator <(Number64 a, Number64 b) => a.V < b.V;
        public static bool operator >(Number64 a, Number64 b) => a.V > b.V;
        public static bool operator <=(Number64 a, Number64 b) => a.V <= b.V;
        public static bool operator >=(Number64 a, Number64 b) => a.V >= b.V;
        public int CompareTo(Number64 other) => V.CompareTo(other.V);
        public int CompareTo(object obj) => obj is Number64 n ? CompareTo(n) : 1;
        public bool Equals(Number64 other) => V.Equals(other.V);
        public override bool Equals(object obj) => obj is Number64 n && Equals(n);
        public override int GetHashCode() => V == 0 ? 0 : V.GetHashCode();

        public static Number64 Clamp(Number64 v, Number64 min, Number64 max) => v < min ? min : v > max ? max : v;
        /// <summary>Quotient truncated toward zero, so a = DevideInt(a,b)*b + a%b.</summary>
        public static Number64 DevideInt(Number64 a, Number64 b) => N(Math.Truncate(a.V / b.V));
        public static Number64 Sqrt(Number64 n) => N(Math.Sqrt(n.V));
        public static Number64 Pow(Number64 a, Number64 b) => N(Math.Pow(a.V, b.V));
        /// <summary>Logarithm of a in base b.</summary>
        public static Number64 Log(Number64 a, Number64 b) => N(Math.Log(a.V, b.V));
        public static Number64 Floor(Number64 n) => N(Math.Floor(n.V));
        public static Number64 Ceiling(Number64 n) => N(Math.Ceiling(n.V));
        /// <summary>Halves round away from zero (2.5 gives 3).</summary>
        public static Number64 Round(Number64 n) => N(Math.Round(n.V, MidpointRounding.AwayFromZero));
        /// <summary>A random number in [0, n).</summary>
        public static Number64 Rnd(Number64 n) => N(random.NextDouble() * n.V);
        /// <summary>A random whole number in [0, n).</summary>
        public static Number64 RndInt(Number64 n) => N(Math.Floor(random.NextDouble() * n.V));
        public static Number64 Abs(Number64 n) => N(Math.Abs(n.V));
        // Angles are in degrees, as are Unity's rotations; results are rounded to 15 decimals so that
        // Sin(180) is 0.
        public static Number64 Sin(Number64 n) => N(Math.Round(Math.Sin(n.V * Deg), 15));
        public static Number64 Cos(Number64 n) => N(Math.Round(Math.Cos(n.V * Deg), 15));
        public static Number64 Tan(Number64 n) => N(Math.Round(Math.Tan(n.V * Deg), 15));
        public static Number64 ASin(Number64 n) => N(Math.Asin(n.V) / Deg);
        public static Number64 ACos(Number64 n) => N(Math.Acos(n.V) / Deg);
        public static Number64 ATan2(Number64 y, Number64 x) => N(Math.Atan2(y.V, x.V) / Deg);
    }
}
