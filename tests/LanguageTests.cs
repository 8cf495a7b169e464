/*
 * Builds small programs in the language's stack form, runs each through PlayerRun, and compares
 * what they print with expected text. Operands come before the opcode that uses them: "Value #7
 * Value #5 Add" prints 12. Group n collects the last n values, and PrintLine prints them joined by
 * commas. Most tests pass source text to PlayerRun.Program, and one also passes a second script of
 * user actions. FilesAndSystem instead writes the program with Asm.Write into a start folder and
 * runs it with PlayerRun.Start, so it can check the files written beside it. Random values,
 * shuffles and clock readings are checked by range rather than by exact text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The language's core opcodes, each job run through the player (April2 opens the file, the Interpreter runs it).</summary>
public class LanguageTests
{
    /// <summary>
    /// Parses with the invariant culture so that "3.5" reads the same on any machine locale; any
    /// field that is not a number throws and fails the test.
    /// </summary>
    static double[] Numbers(string line) =>
        line.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

    [Fact]
    public void VariablesGlobalsLocalsAssignmentAndDestructuring()
    {
        var output = PlayerRun.Program(@"
            Apply 2 Alloc 2
            Value #7 Reference 0 Let                       ; global 0 = 7
            StringValue ""ab"" LocalReference 1 Let          ; local 1 = ab
            Value #1 Value #2 Value #3 Group 3  Reference 1 LocalReference 0 Group 2  Let   ; (g1, l0) = (1, 2, 3)
            Reference 0 Reference 1 LocalReference 0 LocalReference 1 Group 4 PrintLine
            Reference 1 LocalReference 0 Group 2  LocalReference 0 Reference 1 Group 2  Let ; swap: (l0, g1) = (g1, l0)
            Reference 1 LocalReference 0 Group 2 PrintLine
            Reference 0 Resolve  Value #8 Reference 0 Let  Reference 0 StrAdd PrintLine     ; the value before, the value now
            End");
        // Trace: g0=7 and l1=ab; the three values (1,2,3) fill only the two targets, so g1=1, l0=2
        // and the 3 is dropped. The swap prints 2,1, so both sources are read before either target
        // is written. Resolve captures 7 before the Let sets 8, while the plain reference pushed
        // after it reads 8, giving "78".
        Assert.Equal("7,1,2,ab\n2,1\n78\n", output);
    }

    [Fact]
    public void Numbers_ArithmeticRoundingRandomAndAngles()
    {
        var output = PlayerRun.Program(@"
            Value #7 Value #5 Add  Value #7 Value #5 Minus  Value #7 Value #5 Multiply  Value #7 Value #2 Devide
            Value #-7 Value #2 DevideInt  Value #7 Value #3 Modulus  Value #4 Negate  Value #3 Square  Value #16 SquareRoot
            Value #2 Value #10 Power  Value #8 Value #2 Log  Group 11 PrintLine
            Value #-2.5 Floor  Value #2.1 Ceiling  Value #2.5 Round  Value #-6 Absolute  Group 4 PrintLine
            Value #30 Sine  Value #60 Cosine  Value #45 Tangent  Value #0.5 ArcSine  Value #0.5 ArcCosine
            Value #1 Value #-1 ArcTangent2  Value #15 Value #0 Value #10 Clamp  Value #-3 Value #0 Value #10 Clamp  Group 8 PrintLine
            Value #1 Random  Value #1 Random  Value #10 RandomInt  Value #10 RandomInt  Value #10 RandomInt  Group 5 PrintLine
            End");
        var lines = output.Split('\n');
        // DevideInt of -7 by 2 gives -3, not -4, so it truncates toward zero. Log 8 with base 2
        // gives 3.
        Assert.Equal("12,2,35,3.5,-3,1,-4,9,4,1024,3", lines[0]);
        // Round of 2.5 gives 3: halves round away from zero, not to the even neighbour.
        Assert.Equal("-3,3,3,6", lines[1]);
        // Angles are in degrees: Sine 30 gives 0.5 and ArcSine 0.5 gives 30. ArcTangent2 with 1
        // then -1 gives 135, so the first operand is y. Clamp takes value, low, high: 15 gives 10
        // and -3 gives 0.
        Assert.Equal("0.5,0.5,1,30,60,135,10,0", lines[2]);
        var r = Numbers(lines[3]);
        // Random 1 must stay below 1; the bound 0.999999 leaves room for the printed rounding.
        Assert.All(r.Take(2), x => Assert.InRange(x, 0, 0.999999));
        // RandomInt 10 must give whole numbers from 0 to 9.
        Assert.All(r.Skip(2), x => { Assert.InRange(x, 0, 9); Assert.Equal(Math.Floor(x), x); });
    }

    [Fact]
    public void ComparisonAndLogic()
    {
        var output = PlayerRun.Program(@"
            Value #2 Value #2 Equal  Value #1 Value #2 Less  Value #1 Value #2 Greater  Value #2 Value #2 LessEqual
            Value #1 Value #2 GreaterEqual  Value #1 Value #2 NotEqual  Group 6 PrintLine
            Value #1 Value #0 And  Value #1 Value #1 And  Value #0 Value #0 Or  Value #1 Value #0 Or
            Value #0 Not  Value #5 Not  Value #1 Value #1 Xor  Value #1 Value #0 Xor  Group 8 PrintLine
            End");
        // Truth values print as 1 and 0. Not of 5 gives 0, so any nonzero number counts as true.
        Assert.Equal("1,1,0,1,0,1\n0,1,0,1,1,0,0,1\n", output);
    }

    [Fact]
    public void Text()
    {
        var output = PlayerRun.Program(@"
            StringValue ""12.5"" Val Value #2 Multiply  Value #3 Str StringValue ""x"" StrAdd  StringValue ""汉语abc"" StrLen
            StringValue ""ab"" StringValue ""ab"" StrEqual  StringValue ""ab"" StringValue ""ab"" StrNotEqual  Group 5 PrintLine
            StringValue ""hello"" Value #2 StrLeft  StringValue ""hello"" Value #3 StrRight  StringValue ""hello"" Value #1 Value #3 StrSub
            Value #65 StrChar  StringValue ""汉"" StrAsc  Group 5 PrintLine
            StringValue ""AbC"" ToLower  StringValue ""AbC"" ToUpper  StringValue ""hello"" StringValue ""ell"" StrContains
            StringValue ""hello"" StringValue ""l"" StrFind  StringValue ""hello"" StringValue ""l"" StrFindLast
            StringValue ""a-b-c"" StringValue ""-"" StringValue ""+"" StrReplace  Group 6 PrintLine
            StringValue ""x y z"" StringValue "" "" StrSplit GroupCount  StringValue ""x y z"" StringValue "" "" StrSplit StrJoin  Group 2 PrintLine
            StringValue ""AB"" IsUpper  StringValue ""ab"" IsLower  StringValue ""123"" IsDigit  StringValue ""ab1"" IsAlpha
            StringValue ""一二"" IsChinese  StringValue ""a一"" IsChinese  Group 6 PrintLine
            StringValue ""1, 2，3 4"" NGroupParse GroupCount  StringValue ""1, 2，3 4"" NGroupParse Sum  Group 2 PrintLine
            End");
        // StrLen of "汉语abc" is 5, so it counts characters, not bytes. StrSub "hello",1,3 gives
        // "ell", a zero-based start and a length. StrFind and StrFindLast of "l" give 2 and 3.
        // IsChinese of "a一" is 0 because every character must match. NGroupParse splits on a
        // comma, a full-width comma or a space: four numbers with sum 10.
        Assert.Equal("25,3x,5,1,0\nhe,llo,ell,A,27721\nabc,ABC,1,2,3,a+b+c\n3,xyz\n1,1,1,0,1,0\n4,10\n", output);
    }

    [Fact]
    public void Groups()
    {
        var output = PlayerRun.Program(@"
            Apply 1
            Value #3 Value #1 Value #2 Group 3 Reference 0 Let            ; 3,1,2
            Reference 0 Value #5 GroupAdd                                 ; 3,1,2,5
            Reference 0 Value #0 GroupRemoveAt                            ; 1,2,5
            Reference 0 Value #7 Value #8 Group 2 GroupAddRange           ; 1,2,5,7,8
            Reference 0 Value #1 Value #9 GroupInsert                     ; 1,9,2,5,7,8
            Reference 0 Value #0 Value #4 Value #4 Group 2 GroupInsertRange ; 4,4,1,9,2,5,7,8
            Reference 0 Value #2 Value #2 GroupRemoveRange                ; 4,4,2,5,7,8
            Reference 0 PrintLine
            Reference 0 GroupCount  Reference 0 Value #2 GroupItem  Reference 0 Min  Reference 0 Max  Reference 0 Sum  Reference 0 Average
            Group 6 PrintLine
            Value #0.5 Value #0.2 Value #0.9 Value #-1.5 Group 4 Reference 0 Let
            Reference 0 SortUp PrintLine  Reference 0 SortDown PrintLine
            StringValue ""b"" StringValue ""a"" StringValue ""c"" Group 3 SortAlphaUp PrintLine
            StringValue ""b"" StringValue ""a"" StringValue ""c"" Group 3 SortAlphaDown PrintLine
            Value #3 Value #4 Range PrintLine  StringValue ""x"" Value #3 Repeat PrintLine
            Reference 0 GroupClear  Reference 0 GroupCount PrintLine
            Value #1 Value #12 Range Shuffle Reference 0 Let  Reference 0 PrintLine  Reference 0 SortUp PrintLine
            End");
        var lines = output.Split('\n');
        // Trace from 4,4,2,5,7,8: the count is 6, item 2 is 2, min 2, max 8, sum 30, average 5.
        // Range 3 4 gives a start and a count, 3,4,5,6. GroupClear leaves a count of 0.
        Assert.Equal(new[] { "4,4,2,5,7,8", "6,2,2,8,30,5", "-1.5,0.2,0.5,0.9", "0.9,0.5,0.2,-1.5", "a,b,c", "c,b,a",
            "3,4,5,6", "x,x,x", "0" }, lines.Take(9));
        // A shuffle of 1..12 has at least two descents but for a chance of about 1 in 100000.
        var shuffled = Numbers(lines[9]);
        Assert.True(Enumerable.Range(0, 11).Count(i => shuffled[i] > shuffled[i + 1]) >= 2, lines[9]);
        // Sorting the shuffled group gives back exactly 1..12, so the shuffle loses and repeats no
        // item.
        Assert.Equal("1,2,3,4,5,6,7,8,9,10,11,12", lines[10]);
    }

    [Fact]
    public void Vectors()
    {
        var output = PlayerRun.Program(@"
            Apply 1
            Value #1 Value #2 Tuple2 Reference 0 Let
            Reference 0 Value #3 Value #4 Tuple2 V2Add PrintLine  Reference 0 Value #3 Value #4 Tuple2 V2Minus PrintLine
            Reference 0 Value #3 V2MultiplyN PrintLine  Reference 0 Value #2 V2DevideN PrintLine  Reference 0 V2Negate PrintLine
            Value #3 Value #4 Tuple2 V2Length PrintLine  Value #3 Value #4 Tuple2 V2Normalize PrintLine
            Value #1 Value #0 Tuple2 Value #0 Value #1 Tuple2 V2Cross PrintLine  Reference 0 Value #3 Value #4 Tuple2 V2Dot PrintLine
            Reference 0 Value #3 Value #4 Tuple2 V2Complex PrintLine  Value #2 Value #0 Tuple2 Value #60 V2Rotate PrintLine
            Reference 0 Value #1 Value #2 Tuple2 V2Equal  Reference 0 Value #1 Value #2 Tuple2 V2NotEqual  Reference 0 V2X  Reference 0 V2Y
            Group 4 PrintLine
            StringValue ""3, 4"" V2Parse PrintLine
            Value #1 Value #2 Value #2 Tuple3 Value #1 Value #0 Value #0 Tuple3 V3Add PrintLine
            Value #1 Value #2 Value #2 Tuple3 Value #1 Value #0 Value #0 Tuple3 V3Minus PrintLine
            Value #1 Value #2 Value #2 Tuple3 Value #2 V3MultiplyN PrintLine  Value #1 Value #2 Value #2 Tuple3 Value #2 V3DevideN PrintLine
            Value #1 Value #2 Value #2 Tuple3 V3Negate PrintLine  Value #1 Value #2 Value #2 Tuple3 V3Length PrintLine
            Value #1 Value #2 Value #2 Tuple3 V3Normalize PrintLine
            Value #1 Value #0 Value #0 Tuple3 Value #0 Value #1 Value #0 Tuple3 V3Cross PrintLine
            Value #1 Value #2 Value #3 Tuple3 Value #4 Value #5 Value #6 Tuple3 V3Dot PrintLine
            Value #1 Value #2 Value #3 Tuple3 Value #1 Value #2 Value #3 Tuple3 V3Equal
            Value #1 Value #2 Value #3 Tuple3 Value #1 Value #2 Value #4 Tuple3 V3NotEqual
            Value #1 Value #2 Value #3 Tuple3 V3X  Value #1 Value #2 Value #3 Tuple3 V3Y  Value #1 Value #2 Value #3 Tuple3 V3Z  Group 5 PrintLine
            Value #1 Value #0 Value #0 Tuple3 Value #0 Value #0 Value #1 Tuple3 Value #90 V3RotateAxis PrintLine
            StringValue ""1 2"" V3Parse PrintLine
            End");
        // V2Complex multiplies as complex numbers: (1,2)(3,4) = (3−8, 4+6) = (−5,10). Rotating
        // (2,0) by 60 gives (1, 1.732…), printed to 15 significant digits. V3Parse of "1 2" fills
        // the missing z with 0. Rotating (1,0,0) by 90 around z gives (0,1,0). The final empty
        // item adds the trailing newline.
        Assert.Equal(string.Join("\n", "4,6", "-2,-2", "3,6", "0.5,1", "-1,-2", "5", "0.6,0.8", "1", "11", "-5,10",
            "1,1.73205080756888", "1,0,1,2", "3,4", "2,2,2", "0,2,2", "2,4,4", "0.5,1,1", "-1,-2,-2", "3",
            "0.333333333333333,0.666666666666667,0.666666666666667", "0,0,1", "32", "1,1,1,2,3", "0,1,0", "1,2,0", ""), output);
    }

    [Fact]
    public void ControlFlow_BranchesLoopsLabelsSubsFunctionsThreads()
    {
        // If jumps to its label when the condition is false. PushPos marks the return label, then
        // the name and the argument follow, and the call returns to that label. Here show prints
        // the value that sq returns.
        var output = PlayerRun.Program(@"
            Apply 1
            Value #0 Reference 0 Let
            loop:
            Reference 0 Value #3 Less If @done                          ; while x < 3
            PushPos @r1 StringValue ""show"" PushPos @r2 StringValue ""sq"" Reference 0 CallFunction r2: CallSub r1:
            Reference 0 Value #1 Add Reference 0 Let
            Goto @loop
            done:
            GotoStopboard &lab
            StringValue ""skipped"" PrintLine
            lab: Stopboard 0
            StringValue ""label"" PrintLine
            StringValue ""tick"" Value #2 CallSubAsync
            StringValue ""main"" PrintLine  Value #0.1 Delay  StringValue ""main end"" PrintLine
            End
            StringValue ""after end"" PrintLine
            sub:show
            Sub Alloc 1 StringValue ""n*n="" LocalReference 0 StrAdd PrintLine PopGoto 1
            function:sq
            Function Alloc 1 LocalReference 0 LocalReference 0 Multiply PopReturn 1
            sub:tick
            Sub Alloc 1 StringValue ""tick "" LocalReference 0 StrAdd PrintLine  Value #0.05 Delay  StringValue ""tick again"" PrintLine PopGoto 1");
        // "skipped" and "after end" never print. "main" comes before "tick 2", so the started sub
        // does not run ahead of the caller. The caller's 0.1 delay outlasts tick's 0.05 delay, so
        // "tick again" prints before "main end".
        Assert.Equal("n*n=0\nn*n=1\nn*n=4\nlabel\nmain\ntick 2\ntick again\nmain end\n", output);
    }

    [Fact]
    public void OutputAndInput_InputBoxAsksAndTakesTheAnswerOrNothing()
    {
        // The second script answers the input box. The first OK sends "小明 Bob" with its space. The
        // second OK is pressed with nothing typed and yields an empty answer.
        var output = PlayerRun.Program(@"
            Apply 2
            StringValue ""gone"" PrintLine  Value #0.05 Delay  Cls
            StringValue ""a"" Print  StringValue ""b"" PrintLine
            Value #255 Value #0 Value #0 Value #255 Group 4 StringValue ""red"" StringColor PrintLine
            Value #255 Reference 0 Let  Value #0 Reference 0 Value #0 Reference 0 Palette StringValue ""g"" StringColor PrintLine
            Value #30 StringValue ""big"" StringSize PrintLine
            StringValue ""名字?"" Reference 0 Input
            StringValue ""["" Reference 0 StrAdd StringValue ""]"" StrAdd PrintLine
            StringValue ""again?"" Reference 1 Input
            StringValue ""["" Reference 1 StrAdd StringValue ""]"" StrAdd PrintLine
            End", "wait 20\nshow InputTip\ntype InputText 小明 Bob\nclick InputOK\nwait 10\nclick InputOK\nwait 10\nshow PrintText\n");
        // Cls removes "gone" from the screen text but not from standard output. StringColor wraps
        // text in a colour tag with RGBA in hex, so 255,0,0,255 becomes FF0000FF. Palette builds
        // the same form from four values. PrintText shows the screen with its line breaks escaped.
        Assert.Equal("gone\nab\n<color=#FF0000FF>red</color>\n<color=#00FF00FF>g</color>\n<size=30>big</size>\nInputTip: 名字?\n[小明 Bob]\n[]\n" +
            "PrintText: ab\\n<color=#FF0000FF>red</color>\\n<color=#00FF00FF>g</color>\\n<size=30>big</size>\\n[小明 Bob]\\n[]\\n\n", output);
    }

    [Fact]
    public void FilesAndSystem()
    {
        var start = PlayerRun.NewStart();
        // A path outside the program's folder checks that WriteFile and ReadFile also take
        // absolute paths.
        var other = Path.Combine(start, "other", "abs.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(other));
        // Before and after bracket the clock reading that the program prints.
        var before = DateTime.Now;
        var output = PlayerRun.Start(start, Asm.Write(Path.Combine(start, "prog", "f.hpp"), @"
            StringValue ""one"" StringValue ""two"" Value #10 StrChar StrAdd StringValue ""lines\"" StrAdd Group 2
            StringValue ""out.txt"" WriteFile                                                       ; beside the program
            StringValue ""out.txt"" ReadFile GroupCount PrintLine  StringValue ""out.txt"" ReadFile Value #1 GroupItem PrintLine
            StringValue ""x"" Group 1 StringValue """ + other + @""" WriteFile                     ; an absolute path
            StringValue """ + other + @""" ReadFile PrintLine
            RunPath PrintLine  ResourcePath PrintLine
            Year Month Day Hour Minute Second MilliSecond Group 7 PrintLine
            Value #0.5 Delay TimeSinceStart PrintLine
            End"));
        var after = DateTime.Now;
        var lines = output.Split('\n');
        // The second item holds a line break and a trailing backslash, yet ReadFile counts 2
        // items. Item 1 prints back over two output lines, so the item is read back whole.
        // ResourcePath is the start folder joined with a backslash.
        Assert.Equal(new[] { "2", "two", "lines\\", "x", Path.Combine(start, "prog"), start + "\\运行时资源" }, lines.Take(6));
        // In the file the item's line break is stored as a backslash and its backslash is doubled.
        // Carriage returns are removed so that either line ending passes.
        Assert.Equal("one\ntwo\\lines\\\\\n", File.ReadAllText(Path.Combine(start, "prog", "out.txt")).Replace("\r", ""));
        var t = Numbers(lines[6]).Select(x => (int)x).ToArray();
        // The time is rebuilt from whole milliseconds and so drops the ticks below a millisecond;
        // the one-millisecond margin keeps it from falling just before the "before" reading.
        Assert.InRange(new DateTime(t[0], t[1], t[2], t[3], t[4], t[5], t[6]), before.AddMilliseconds(-1), after);
        // The wide upper bound allows for a slow start while still proving the 0.5 delay passed.
        Assert.InRange(Numbers(lines[7])[0], 0.5, 5);
    }

    [Fact]
    public void JumpAndCallArithmetic_RecursionLabelsAndUnknownNames()
    {
        var output = PlayerRun.Program(@"
            Apply 1
            Value #100 PushPos @r StringValue ""fact"" Value #5 CallFunction r: Add PrintLine  ; 100 + 5!
            Value #0 Reference 0 Let
            top: Stopboard 0                                               ; a label jumped to from below
            Reference 0 Value #1 Add Reference 0 Let
            Reference 0 Value #3 Less If @out
            GotoStopboard &top
            out: Stopboard 1
            Reference 0 PrintLine
            PushPos @b StringValue ""outer"" Value #5 CallSub b:
            StringValue ""back"" PrintLine
            End
            function:fact
            Function Alloc 1
            LocalReference 0 Value #1 LessEqual If @more
            Value #1 PopReturn 1
            more:
            LocalReference 0  PushPos @f StringValue ""FACT"" LocalReference 0 Value #1 Minus CallFunction f:  Multiply PopReturn 1
            sub:outer
            Sub Alloc 1
            PushPos @a StringValue ""nosuch"" Value #1 CallSub a:                       ; unknown names leave no frame behind
            LocalReference 0 PrintLine
            StringValue ""kept"" PushPos @c StringValue ""nosuch"" Value #1 CallFunction c: StringValue ""["" StrAdd PrintLine
            StringValue ""nosuch"" Value #1 CallSubAsync PrintLine
            PopGoto 1");
        // 100 + 5! = 220. The recursive call spells the name "FACT", and 220 needs it to reach
        // fact. The label loop stops at 3. Inside outer, the unknown sub returns and 5 still
        // prints. The unknown function leaves an empty value, which StrAdd turns into "[". "kept"
        // stays below it until the PrintLine after the unknown CallSubAsync, which pushes nothing.
        Assert.Equal("220\n3\n5\n[\nkept\nback\n", output);
    }

    [Fact]
    public void ThreadsEnd_SubsFunctionsAndEndInsideACall()
    {
        var output = PlayerRun.Program(@"
            StringValue ""s"" Value #1 CallSubAsync  StringValue ""f"" Value #2 CallSubAsync  StringValue ""e"" Value #3 CallSubAsync
            StringValue ""main ends"" PrintLine
            End
            sub:s
            Sub Alloc 1 StringValue ""s"" PrintLine  Value #0.1 Delay  StringValue ""s again"" PrintLine PopGoto 1
            function:f
            Function Alloc 1 StringValue ""f"" PrintLine LocalReference 0 PopReturn 1
            sub:e
            Sub Alloc 1 PushPos @r StringValue ""e2"" Value #0 CallSub r: StringValue ""not reached"" PrintLine PopGoto 1
            sub:e2
            Sub Alloc 1 StringValue ""e2"" PrintLine End");
        // The main thread's End leaves the started subs running, and "s again" prints after the
        // delay. End inside e2 stops only that thread, so "not reached" never prints.
        Assert.Equal("main ends\ns\nf\ne2\ns again\n", output);
    }

    [Fact]
    public void ReferencesIntoGroups()
    {
        var output = PlayerRun.Program(@"
            Apply 1 Alloc 2
            Value #1 Value #2 Group 2 Value #3 Group 2 Reference 0 Let           ; g = ((1,2),3)
            Reference 0 Value #1 GroupItem                                       ; a reference to g[1], read later
            Value #9 Reference 0 Value #0 GroupItem Value #1 GroupItem Let      ; g[0][1] = 9
            Value #7 Value #8 Group 2  Reference 0 Value #1 GroupItem LocalReference 0 Group 2 Let   ; (g[1], l0) = (7, 8)
            PrintLine  Reference 0 PrintLine  LocalReference 0 PrintLine
            Reference 0 Value #0 GroupItem Value #5 GroupAdd                     ; add to the inner group through g[0]
            Reference 0 Value #0 GroupItem GroupCount  Reference 0 Value #-1 GroupItem  Group 2 PrintLine
            Value #4 Group 1 LocalReference 1 Let  LocalReference 1 Value #6 GroupAdd  LocalReference 1 PrintLine
            Value #1 Value #2 Tuple2 LocalReference 1 Let  Value #6 LocalReference 1 V2X Let  LocalReference 1 PrintLine
            End");
        // The reference to g[1] pushed early is read at PrintLine and shows 7, its value after the
        // assignment. g prints flat as 1,9,7. GroupAdd through g[0] makes the inner group 1,9,5,
        // so its count is 3, and item -1 gives the last item, 7. Assigning to V2X of a local tuple
        // changes its x: 6,2.
        Assert.Equal("7\n1,9,7\n8\n3,7\n4,6\n6,2\n", output);
    }

    [Fact]
    public void ReadFile_ABadFileNameGivesAnEmptyGroup()
    {
        var output = PlayerRun.Program(@"
            StringValue ""no such file.txt"" ReadFile GroupCount  StringValue ""."" ReadFile GroupCount
            StringValue """" ReadFile GroupCount  Group 3 PrintLine
            End");
        // A missing file, a folder (".") and an empty name each read as an empty group.
        Assert.Equal("0,0,0\n", output);
    }
}
