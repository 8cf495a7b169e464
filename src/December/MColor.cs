using System;
using UnityEngine;

namespace December
{
    /// <summary>
    /// A colour with R, G, B, A in 0-255. As a number it is packed 0xRRGGBBAA; its HSV form uses the
    /// palette's 0-240 scale for hue, saturation and value.
    /// </summary>
    public class MColor : IMemory
    {
        public Number64 R { get; set; }
        public Number64 G { get; set; }
        public Number64 B { get; set; }
        public Number64 A { get; set; }
        public MColor(Number64 r, Number64 g, Number64 b, Number64 a) { R = r; G = g; B = b; A = a; }

        /// <summary>A colour as it is, a group (r,g,b[,a]) or a packed number.</summary>
        public static MColor FromMemory(IMemory m) =>
            m is MColor c ? c : m is MGroup g ? FromGroup(g) : FromN64(m.AsNumber);
        /// <summary>Items r, g, b and optional a (255 when absent).</summary>
        public static MColor FromGroup(MGroup g) =>
            new MColor(g[0].AsNumber, g[1].AsNumber, g[2].AsNumber, g.Count > 3 ? g[3].AsNumber : 255);
        /// <summary>Unpacks 0xRRGGBBAA (the low 32 bits of the whole number).</summary>
        public static MColor FromN64(Number64 n)
        {
            uint u = unchecked((uint)(long)n);
            return new MColor((int)(u >> 24), (int)(u >> 16 & 255), (int)(u >> 8 & 255), (int)(u & 255));
        }
        /// <summary>h, s, v in 0-240, a in 0-255; R, G, B come out as whole numbers.</summary>
        public static MColor FromHsva(Number64 h, Number64 s, Number64 v, Number64 a)
        {
            double hh = h.Double / 40 % 6, ss = s.Double / 240, vv = v.Double / 240 * 255;
            if (hh < 0) hh += 6;
            double c = vv * ss, x = c * (1 - Math.Abs(hh % 2 - 1)), m = vv - c, r, g, b;
            switch ((int)hh)
            {
                case 0: r = c; g = x; b = 0; break;
                case 1: r = x; g = c; b = 0; break;
                case 2: r = 0; g = c; b = x; break;
                case 3: r = 0; g = x; b = c; break;
                case 4: r = x; g = 0; b = c; break;
                default: r = c; g = 0; b = x; break;
            }
            return new MColor(Number64.Round(r + m), Number64.Round(g + m), Number64.Round(b + m), a);
        }
        /// <summary>Group (h, s, v), each in 0-240.</summary>
        public MGroup ToHsv()
        {
            double r = R.Double, g = G.Double, b = B.Double;
            double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min, h = 0;
            if (d > 0)
                h = max == r ? ((g - b) / d + 6) % 6 : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
            return new MGroup((Number64)(h * 40), (Number64)(max > 0 ? d / max * 240 : 0), (Number64)(max / 255 * 240));
        }
        public IMemory Clone() => new MColor(R, G, B, A);

        public Number64 AsNumber => (Number64)(double)(((long)R & 255) << 24 | ((long)G & 255) << 16 | ((long)B & 255) << 8 | ((long)A & 255));
        public string AsString => $"{R},{G},{B},{A}";
        public MGroup AsGroup => new MGroup(R, G, B, A);
        public bool AsBoolean => true;
        public string Serialize() => "(c)" + AsString;
        /// <summary>Reads "r,g,b,a" (alpha 255 when absent).</summary>
        public static MColor Deserialize(string s)
        {
            var p = s.Split(',');
            Number64 At(int i) => i < p.Length ? Number64.Parse(p[i]) : (Number64)(i == 3 ? 255 : 0);
            return new MColor(At(0), At(1), At(2), At(3));
        }
        /// <summary>The word form, so that Palette.Serial's "v:{Content}" writes a word DragText reads.</summary>
        public override string ToString() => Serialize();

        public static implicit operator Color(MColor c) => new Color((float)c.R / 255f, (float)c.G / 255f, (float)c.B / 255f, (float)c.A / 255f);
        // Colours compare by their components (Palette compares its edited colour with a snapshot).
        public static bool operator ==(MColor a, MColor b) => ReferenceEquals(a, b) || !(a is null) && a.Equals(b);
        public static bool operator !=(MColor a, MColor b) => !(a == b);
        public override bool Equals(object obj) => obj is MColor c && c.R == R && c.G == G && c.B == B && c.A == A;
        public override int GetHashCode() => AsNumber.GetHashCode();
    }
}
