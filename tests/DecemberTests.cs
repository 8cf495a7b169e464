/*
 * Fixes the value behaviour of the December runtime types. Number64 is covered for arithmetic,
 * order, rounding, degree-based maths, conversions, parsing and printing. Numbers, strings,
 * colours and empty values must round-trip through Serialize and DragText, and text through
 * Unicode word packing. MColor is covered for packing, HSV and Unity colours, MGroup for indexing
 * and growth, plus the vector operators. DecemberInterpreterTests builds an Interpreter without
 * its constructor and checks reads and writes through group items.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using December;
using UnityEngine;
using Xunit;

public class DecemberTests
{
    /// <summary>
    /// The implicit conversion from double, used to build expected values.
    /// </summary>
    static Number64 N(double d) => d;

    /// <summary>
    /// % keeps the dividend's sign (-7 % 3 is -1), and DevideInt truncates toward zero (-7 \ 2 is
    /// -3).
    /// </summary>
    [Theory]
    [InlineData(1.5, '+', 2.25, 3.75)]
    [InlineData(1.5, '-', 2.25, -0.75)]
    [InlineData(1.5, '*', -4, -6)]
    [InlineData(7, '/', 2, 3.5)]
    [InlineData(7, '%', 3, 1)]
    [InlineData(-7, '%', 3, -1)]
    [InlineData(7, '\\', 2, 3)]
    [InlineData(-7, '\\', 2, -3)]
    public void Arithmetic(double a, char op, double b, double expected)
    {
        Number64 x = a, y = b;
        // Any op character other than the five listed falls through to DevideInt.
        Number64 r = op == '+' ? x + y : op == '-' ? x - y : op == '*' ? x * y : op == '/' ? x / y
            : op == '%' ? x % y : Number64.DevideInt(x, y);
        Assert.Equal(N(expected), r);
    }

    [Theory]
    [InlineData(1, 2)]
    [InlineData(-3.5, -3.25)]
    [InlineData(0, 0.001)]
    public void ComparisonsOrderByValue(double lo, double hi)
    {
        Number64 a = lo, b = hi;
        Assert.True(a < b && b > a && a <= b && b >= a && a != b && !(a == b));
        Assert.True(a <= N(lo) && a >= N(lo) && a == lo);
        Assert.True(a.CompareTo(b) < 0 && b.CompareTo(a) > 0 && a.CompareTo(a) == 0);
        Assert.Equal(a, new[] { b, a, b }.Min());
        Assert.Equal(b, new[] { a, b, a }.Max());
    }

    /// <summary>
    /// Round takes halves away from zero (2.5 to 3, -2.5 to -3). For -2.5, Floor gives -3 and
    /// Ceiling gives -2, and Clamp limits to [0,1].
    /// </summary>
    [Theory]
    [InlineData(0.5, 0.5, 1, 0, 1)]
    [InlineData(-2, 0, -2, -2, -2)]
    [InlineData(3, 1, 3, 3, 3)]
    [InlineData(2.5, 1, 3, 2, 3)]
    [InlineData(-2.5, 0, -3, -3, -2)]
    [InlineData(2.4, 1, 2, 2, 3)]
    public void ClampRoundFloorCeiling(double v, double clamped01, double round, double floor, double ceiling)
    {
        Assert.Equal(N(clamped01), Number64.Clamp(v, 0, 1));
        Assert.Equal(N(round), Number64.Round(v));
        Assert.Equal(N(floor), Number64.Floor(v));
        Assert.Equal(N(ceiling), Number64.Ceiling(v));
    }

    /// <summary>
    /// Angles are in degrees: sin 30 is 0.5 and asin 1 is 90. Pow is called with exponent 4 (3 to
    /// 81), and Log with base 10 (1000 to 3).
    /// </summary>
    [Theory]
    [InlineData("sin", 30, 0.5)]
    [InlineData("sin", 180, 0)]
    [InlineData("cos", 60, 0.5)]
    [InlineData("tan", 45, 1)]
    [InlineData("asin", 1, 90)]
    [InlineData("acos", 0, 90)]
    [InlineData("sqrt", 16, 4)]
    [InlineData("pow", 3, 81)]
    [InlineData("log", 1000, 3)]
    [InlineData("abs", -2, 2)]
    public void MathsUseDegrees(string f, double v, double expected)
    {
        Number64 n = v;
        Number64 r = f == "sin" ? Number64.Sin(n) : f == "cos" ? Number64.Cos(n) : f == "tan" ? Number64.Tan(n)
            : f == "asin" ? Number64.ASin(n) : f == "acos" ? Number64.ACos(n) : f == "sqrt" ? Number64.Sqrt(n)
            : f == "pow" ? Number64.Pow(n, 4) : f == "log" ? Number64.Log(n, 10) : Number64.Abs(n);
        // Results are compared as float to five decimal places.
        Assert.Equal(expected, (float)r, 5);
    }

    [Theory]
    [InlineData("sin", 180)]
    [InlineData("sin", 360)]
    [InlineData("cos", 90)]
    public void RightAnglesPrintExactZero(string f, int deg)
    {
        Assert.Equal("0", (f == "sin" ? Number64.Sin(deg) : Number64.Cos(deg)).AsString);
    }

    [Fact]
    public void ATan2TakesYThenX()
    {
        // y comes first: (1, 0) points at 90 degrees and (1, -1) at 135.
        Assert.Equal(N(90), Number64.ATan2(1, 0));
        Assert.Equal(N(135), Number64.ATan2(1, -1));
    }

    [Fact]
    public void RandomStaysInRange()
    {
        for (int i = 0; i < 200; i++)
        {
            var r = Number64.Rnd(3);
            var k = Number64.RndInt(3);
            // Over 200 draws, Rnd stays in [0,3), and RndInt gives whole numbers 0, 1 or 2.
            Assert.True(r >= 0 && r < 3 && k >= 0 && k < 3 && k == Number64.Floor(k));
        }
    }

    [Theory]
    [InlineData(0L)]
    [InlineData(12345L)]
    [InlineData(-1L)]
    [InlineData(long.MaxValue)]
    public void RawWordSurvivesUnchanged(long raw)
    {
        // The long constructor stores the raw word rather than the value, and AsNumber keeps that
        // word.
        Assert.Equal(raw, new Number64(raw).InternalData);
        Assert.Equal(raw, new Number64(raw).AsNumber.InternalData);
    }

    [Fact]
    public void ZeroIsRawZeroAndOneIsNot()
    {
        Assert.Equal(0, Number64.Zero.InternalData);
        Assert.Equal(N(1), Number64.One);
        // One equals the value 1, but its raw word isn't 1, so raw words and values must not be
        // mixed.
        Assert.NotEqual(1, Number64.One.InternalData);
    }

    [Theory]
    [InlineData(2.7, 2)]
    [InlineData(-2.7, -2)]
    [InlineData(4294967295.0, -1)]
    [InlineData(2147483648.0, int.MinValue)]
    public void IntConversionTruncatesAndWraps(double v, int expected)
    {
        // Casting truncates toward zero and wraps past the int range: 4294967295 becomes -1, and
        // 2147483648 becomes int.MinValue.
        Assert.Equal(expected, (int)N(v));
    }

    [Theory]
    [InlineData(0.1f, "0.1")]
    [InlineData(1280f, "1280")]
    [InlineData(-0.35f, "-0.35")]
    public void FloatConvertsByItsShortestText(float f, string text)
    {
        // A float converts through its shortest text, so 0.1f becomes exactly 0.1 and still
        // converts back to the same float.
        Number64 n = f;
        Assert.Equal(text, n.AsString);
        Assert.Equal(f, (float)n);
    }

    [Fact]
    public void DecimalConvertsByValue()
    {
        Assert.Equal(1.25m, (decimal)N(1.25));
        Assert.Equal(N(0.75), (Number64)0.75m);
    }

    [Theory]
    [InlineData("3", "3")]
    [InlineData("3.0", "3")]
    [InlineData("-2.5", "-2.5")]
    [InlineData("0.1", "0.1")]
    [InlineData(" 42 ", "42")]
    [InlineData("1e3", "1000")]
    [InlineData("123456789012", "123456789012")]
    [InlineData("abc", "0")]
    [InlineData("", "0")]
    public void ParseThenAsString(string text, string printed)
    {
        // Parse trims spaces and accepts exponents. Text that isn't a number, and empty text, give
        // 0. AsString and ToString agree, and parsing the printed text gives back an equal number.
        var n = Number64.Parse(text);
        Assert.Equal(printed, n.AsString);
        Assert.Equal(printed, n.ToString());
        Assert.Equal(n, Number64.Parse(n.AsString));
    }

    [Fact]
    public void WholeResultsPrintWithoutDecimalPoint()
    {
        Assert.Equal("3", (N(6) / 2).AsString);
        // 0.1 + 0.2 prints as 0.3, and negated zero prints "0" with no sign.
        Assert.Equal("0.3", (N(0.1) + N(0.2)).AsString);
        Assert.Equal("0", (-N(0)).AsString);
    }

    // Serialize() gives the word DragText reads after "v:"; it is read back through DragText itself.
    static IMemory ThroughDragText(IMemory v)
    {
        // The word must hold no whitespace, because DragText reads whitespace-free words.
        string word = "v:" + v.Serialize();
        Assert.DoesNotContain(word, c => char.IsWhiteSpace(c));
        return new DragText(new[] { word }).Data;
    }

    [Theory]
    [InlineData(3)]
    [InlineData(-2.5)]
    [InlineData(0.1)]
    [InlineData(1.0 / 3)]
    [InlineData(1e20)]
    [InlineData(-1e-300)]
    public void NumberSerializeRoundTrips(double v)
    {
        Assert.StartsWith("(n)", N(v).Serialize());
        Assert.Equal(N(v), ThroughDragText(N(v)));
        // Deserialize takes the text after the three-character "(n)" prefix.
        Assert.Equal(N(v), Number64.Deserialize(N(v).Serialize().Substring(3)));
    }

    [Fact]
    public void WholeNumberSerializesPlainly()
    {
        Assert.Equal("(n)42", N(42).Serialize());
    }

    [Theory]
    [InlineData("hello")]
    [InlineData("你好 世界")]
    [InlineData("第一行\n第二行\r\n")]
    [InlineData("tab\there　全角")]
    [InlineData("100% %0020")]
    [InlineData("(s)x:y")]
    [InlineData("")]
    public void StringSerializeRoundTrips(string s)
    {
        Assert.StartsWith("(s)", new MString(s).Serialize());
        var back = ThroughDragText(new MString(s));
        Assert.IsType<MString>(back);
        Assert.Equal(s, back.AsString);
    }

    [Fact]
    public void ChineseStaysReadableInTheWord()
    {
        // The space is written as %0020, while the Chinese characters stay as they are.
        Assert.Equal("(s)你好%0020世界", new MString("你好 世界").Serialize());
    }

    [Fact]
    public void ColourSerializeRoundTrips()
    {
        var back = ThroughDragText(new MColor(12, 34, 56, 78)) as MColor;
        Assert.True(back == new MColor(12, 34, 56, 78));
        // Palette writes "v:{Content}", i.e. ToString().
        var fromPalette = new DragText(new[] { "v:" + new MColor(1, 2, 3, 4) }).Data as MColor;
        Assert.True(fromPalette == new MColor(1, 2, 3, 4));
    }

    [Fact]
    public void EmptySerializesToDragTextsDefault()
    {
        Assert.IsType<MEmpty>(ThroughDragText(new MEmpty()));
    }

    [Theory]
    [InlineData("")]
    [InlineData("a")]
    [InlineData("abcd")]
    [InlineData("abcde")]
    [InlineData("汉语言 编程\n第二行")]
    [InlineData("\0末尾\0")]
    [InlineData("😀\\\uffff")]
    public void EncodeUnicodeRoundTrips(string s)
    {
        var words = Number64.EncodeUnicode(s);
        // Words are rebuilt from their raw InternalData alone before decoding.
        var raw = words.Select(w => new Number64(w.InternalData)).ToArray();
        Assert.Equal(s, MString.DecodeUnicode(raw).AsString);
    }

    [Fact]
    public void EncodeUnicodePacksFourUnitsAWord()
    {
        // The five UTF-16 units take two words at four units per word, and one more word makes
        // three.
        Assert.Equal(1 + 2, Number64.EncodeUnicode("你好世界!").Length);
    }

    [Theory]
    [InlineData(255, 0, 128, 64, "FF008040")]
    [InlineData(255, 255, 255, 255, "FFFFFFFF")]
    [InlineData(0, 0, 0, 0, "00000000")]
    public void ColourPacksAsRRGGBBAA(int r, int g, int b, int a, string hex)
    {
        var c = new MColor(r, g, b, a);
        // Read as an int, AsNumber gives 0xRRGGBBAA, and both FromN64 and FromMemory decode it
        // back.
        Assert.Equal(hex, ((int)c.AsNumber).ToString("X8"));
        Assert.True(MColor.FromN64(c.AsNumber) == c);
        Assert.True(MColor.FromMemory(c.AsNumber) == c);
    }

    [Fact]
    public void ColourFromGroupAndToUnity()
    {
        // With three group items, alpha becomes 255. Unity's Color divides each part by 255, so 51
        // becomes 0.2.
        var c = MColor.FromMemory(new MGroup((Number64)255, (Number64)0, (Number64)51));
        Assert.True(c == new MColor(255, 0, 51, 255));
        Color u = c;
        Assert.Equal(new[] { 1f, 0f, 0.2f, 1f }, new[] { u.r, u.g, u.b, u.a });
    }

    [Fact]
    public void CloneIsAnEqualCopy()
    {
        var c = new MColor(1, 2, 3, 4);
        var k = c.Clone() as MColor;
        Assert.True(k == c);
        // The clone is separate: changing its R leaves the original as it was.
        k.R = 9;
        Assert.True(k != c);
    }

    [Theory]
    [InlineData(255, 0, 0, 0, 240, 240)]
    [InlineData(0, 255, 0, 80, 240, 240)]
    [InlineData(0, 0, 255, 160, 240, 240)]
    [InlineData(255, 255, 0, 40, 240, 240)]
    [InlineData(255, 0, 255, 200, 240, 240)]
    [InlineData(0, 0, 0, 0, 0, 0)]
    [InlineData(255, 255, 255, 0, 0, 240)]
    [InlineData(255, 128, 128, 0, 119.53, 240)]
    public void HsvUsesZeroTo240(int r, int g, int b, double h, double s, double v)
    {
        // Hue, saturation and value use a 0–240 scale, with red at 0, green at 80 and blue at 160.
        // For (255,128,128) the saturation is 127/255 × 240 ≈ 119.53. Converting back with alpha
        // 77 must give the exact colour.
        var hsv = new MColor(r, g, b, 77).ToHsv();
        Assert.Equal(new[] { h, s, v }, new[] { hsv[0], hsv[1], hsv[2] }.Select(x => System.Math.Round((double)(decimal)x.AsNumber, 2)));
        var back = MColor.FromHsva(hsv[0].AsNumber, hsv[1].AsNumber, hsv[2].AsNumber, 77);
        Assert.True(back == new MColor(r, g, b, 77));
    }

    [Theory]
    [InlineData(0, "a")]
    [InlineData(2, "c")]
    [InlineData(-1, "c")]
    [InlineData(-3, "a")]
    [InlineData(3, "")]
    [InlineData(-4, "")]
    public void GroupIndexing(int index, string expected)
    {
        var g = new MGroup(new MString("a"), new MString("b"), new MString("c"));
        // Indexes start at 0, and negative ones count from the end (-1 is c, -3 is a). Out of
        // range reads give empty text.
        Assert.Equal(expected, g[index].AsString);
    }

    [Fact]
    public void GroupWritePastEndGrows()
    {
        var g = new MGroup((Number64)1);
        // Writing index 3 into a one-item group fills the gap with MEmpty, printed as "1,,,4".
        g[3] = (Number64)4;
        Assert.Equal("1,,,4", g.AsString);
        Assert.IsType<MEmpty>(g[2]);
    }

    [Fact]
    public void VectorsReadFromGroupsAndBack()
    {
        // A group reads as a vector; 3,4 has length 5. A one-item group pads with zeros to
        // (1,0,0).
        var v = new MGroup((Number64)3, (Number64)4).AsV2;
        Assert.True(v == new Vector2N64(3, 4));
        Assert.Equal(N(5), v.Length());
        Assert.True(v.AsGroup.AsV2 == v);
        Assert.True(new MGroup((Number64)1).AsV3 == new Vector3N64(1, 0, 0));
        Assert.Equal("1,2,3", new Vector3N64(1, 2, 3).AsGroup.AsString);
    }

    [Fact]
    public void VectorOperators()
    {
        var a = new Vector2N64(1, 2);
        var b = new Vector2N64(3, -1);
        // Two Vector2N64 multiply as complex numbers: (1+2i)(3−i) = 5+5i. Cross gives 1·(−1) − 2·3
        // = −7. Mixing in Unity's Vector2 works on either side.
        Assert.True(a * b == new Vector2N64(5, 5));
        Assert.Equal(N(-7), Vector2N64.Cross(a, b));
        Assert.True(a - new Vector2(1, 1) == new Vector2N64(0, 1));
        Assert.True(new Vector2(1, 1) + a == new Vector2N64(2, 3));
        Assert.True(Vector3N64.Cross(Vector3N64.Right, Vector3N64.Up) == Vector3N64.Forward);
        Assert.True(Vector3N64.Right * MatrixN64.RotationAxis(Vector3N64.Up, 90) == Vector3N64.Backward);
    }

    [Fact]
    public void EnumerationValuesCompareByValue()
    {
        var values = new List<IMemory> { (Number64)13, (Number64)32, Vector3N64.Up, Vector3N64.Down };
        // List.IndexOf finds boxed numbers and vectors by value, not by reference.
        Assert.Equal(1, values.IndexOf((Number64)32));
        Assert.Equal(3, values.IndexOf(Vector3N64.Down));
    }

    public static IEnumerable<object[]> Kinds() => new[]
    {
        new object[] { new MEmpty() }, new object[] { new MString("x") }, new object[] { new MGroup() },
        new object[] { new MReference(0) }, new object[] { new MLocalReference(0) },
        new object[] { new MGroupItem(new MGroup(), 5) }, new object[] { new MColor(1, 2, 3, 4) },
        new object[] { Vector2N64.Zero }, new object[] { Vector3N64.Up }, new object[] { Number64.One },
    };

    [Theory]
    [MemberData(nameof(Kinds))]
    public void EveryKindAnswersWithoutThrowing(IMemory m)
    {
        // Every kind must give non-null text and a group, and must convert to number and boolean
        // without throwing.
        Assert.NotNull(m.AsString);
        Assert.NotNull(m.AsGroup);
        var n = m.AsNumber;
        var b = m.AsBoolean;
        Assert.DoesNotContain(m.Serialize(), c => char.IsWhiteSpace(c));
    }

    [Theory]
    [InlineData("12.5", 12.5, true)]
    [InlineData("abc", 0, true)]
    [InlineData("", 0, false)]
    public void StringAsNumberAndBoolean(string s, double n, bool b)
    {
        // Text that isn't a number reads as 0, yet any non-empty text is true.
        Assert.Equal(N(n), new MString(s).AsNumber);
        Assert.Equal(b, new MString(s).AsBoolean);
    }
}

// Group items read and write through the Interpreter (DecemberAccess); its memory is set up directly.
public class DecemberInterpreterTests
{
    static Interpreter Make()
    {
        // The constructor is skipped. Global memory holds one variable {1,{2,3}}, local memory is
        // empty, and the local index list holds 0.
        var it = (Interpreter)FormatterServices.GetUninitializedObject(typeof(Interpreter));
        it.myMemory = new List<IMemory> { new MGroup((Number64)1, new MGroup((Number64)2, (Number64)3)) };
        it.myLocalMemory = new List<IMemory>();
        it.myLocalIndex = new List<int> { 0 };
        return it;
    }

    [Fact]
    public void GroupItemReadsAndWritesTheVariable()
    {
        DecemberAccess it = Make();
        var item = new MGroupItem(new MReference(0), 0);
        Assert.Equal("1", it.ReadValue(item).AsString);
        // ReadReference turns the item into a target, and writing it replaces item 0 of the
        // variable in place.
        it.Write(it.ReadReference(item), new MString("x"));
        Assert.Equal("x,2,3", it.ReadValue(new MReference(0)).AsString);
    }

    [Fact]
    public void NestedGroupItemWritesBackThroughEveryLevel()
    {
        DecemberAccess it = Make();
        // Item -1 of item 1 of variable 0 is the 3 inside {2,3}. Writing 9 there must update the
        // variable itself.
        var inner = new MGroupItem(new MGroupItem(new MReference(0), 1), -1);
        it.Write(inner, (Number64)9);
        Assert.Equal("1,2,9", it.ReadValue(new MReference(0)).AsString);
    }

    [Fact]
    public void GroupTargetDestructures()
    {
        var it = Make();
        it.myMemory.Add(new MEmpty());
        // A group target takes a group value item by item: global 1 gets 5, and local 0 gets "y"
        // though the local list started empty.
        it.Write(new MGroup(new MReference(1), new MLocalReference(0)), new MGroup((Number64)5, new MString("y")));
        Assert.Equal("5", it.myMemory[1].AsString);
        Assert.Equal("y", it.myLocalMemory[0].AsString);
    }
}
