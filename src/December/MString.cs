using System.Text;

namespace December
{
    public class MString : IMemory
    {
        private readonly string text;
        public MString(string s) { text = s ?? ""; }

        public Number64 AsNumber => Number64.Parse(text);
        public string AsString => text;
        public MGroup AsGroup => new MGroup(this);
        public bool AsBoolean => text.Length > 0;
        public IMemory Clone() => this;
        /// <summary>"(s)" and the text with whitespace, control characters and '%' written as %XXXX (UTF-16 unit in hex).</summary>
        public string Serialize()
        {
            var sb = new StringBuilder("(s)");
            foreach (char c in text)
            {
                if (char.IsWhiteSpace(c) || char.IsControl(c) || c == '%') sb.Append('%').Append(((int)c).ToString("X4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }
        public static MString Deserialize(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '%' && i + 4 < s.Length) { sb.Append((char)System.Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 4; }
                else sb.Append(s[i]);
            }
            return new MString(sb.ToString());
        }
        /// <summary>Reads the words Number64.EncodeUnicode wrote.</summary>
        public static MString DecodeUnicode(Number64[] data)
        {
            if (data.Length == 0) return new MString("");
            var chars = new char[System.Math.Min((int)data[0].InternalData, (data.Length - 1) * 4)];
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(data[1 + i / 4].InternalData >> (16 * (i % 4)));
            return new MString(new string(chars));
        }
        public override string ToString() => text;
    }

    /// <summary>No value: what unset slots hold and what Pop gives on an empty stack.</summary>
    public class MEmpty : IMemory
    {
        public Number64 AsNumber => Number64.Zero;
        public string AsString => "";
        public MGroup AsGroup => new MGroup();
        public bool AsBoolean => false;
        public IMemory Clone() => new MEmpty();
        /// <summary>A kind DragText does not read, so the loaded block keeps its default MEmpty.</summary>
        public string Serialize() => "(e)";
        public override string ToString() => "";
    }
}
