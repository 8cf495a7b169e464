/*
 * Tests the compile path at three levels, from expression text to scripted editor sessions. Rpn
 * compiles one CalcExpress string with Inscription and flattens the node tree into post-order
 * words, so precedence and parse errors can be compared as text. Make and the one-letter helpers
 * build editor block trees directly as GameObjects. Compile sets DragManager.myWorld to the tree,
 * loading the catalog on first use, and Run also writes the program file and returns what
 * PlayerRun prints. The later tests send EditorRun scripted commands against programs that Open
 * writes into the project folder. DragManager.AllDragData, DragManager.myWorld and the ids counter
 * are static and shared by every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using December;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The editor's compile path: the CalcExpress expression language (Grammar) and the compiler.</summary>
public class CompilerTests
{
    /// <summary>The expression's tree walked in post order (the RPN the compiler emits), or "error: …".</summary>
    static string Rpn(string expr)
    {
        var ins = new Inscription();
        string result;
        // A non-empty message from Compile marks a parse error. An exception is reported by its
        // type name, so a crash stays distinct from an expected "error".
        try { result = ins.Compile(expr); }
        catch (Exception e) { return "throws " + e.GetType().Name; }
        if (result.Length > 0) return "error";
        var words = new List<string>();
        // A node with Terms prints nothing itself and only walks its children in list order, so
        // each operator appears as its own entry after its operands. Leaves print their value,
        // text in quotes, or "g" plus the group node's raw number word, as in {1, -2, a} giving
        // g3.
        void Walk(GTreeNode n)
        {
            if (n.Terms != null) foreach (var t in n.Terms) Walk(t);
            else if (n.Operator == Symbol.Value || n.Operator == Symbol.Reference) words.Add(n.Value.AsString);
            else if (n.Operator == Symbol.Text) words.Add("\"" + n.Value.AsString + "\"");
            else if (n.Operator == Symbol.Group) words.Add("g" + n.Value.AsNumber.InternalData);
            else words.Add(n.Operator.ToString());
        }
        // Each top-level node in NodesResult is walked in turn and its words are appended to one
        // sequence.
        foreach (var n in ins.NodesResult.Values) Walk(n);
        return string.Join(" ", words);
    }

    /// <summary>
    /// From the cases: * binds tighter than +, ^ groups left to right, ^ binds tighter than unary
    /// minus, and &amp; binds looser than +. Names quoted with ' or ` become one reference, while
    /// "…" stays text. Unfinished or juxtaposed input, an empty string and a lone minus must report
    /// "error" rather than throw.
    /// </summary>
    [Theory]
    [InlineData("1+2*3", "1 2 3 Multiply Add")]
    [InlineData("(1+2)*3", "1 2 Add 3 Multiply")]
    [InlineData("2^3^2", "2 3 Power 2 Power")]
    [InlineData("-2^2", "2 2 Power Negate")]
    [InlineData("8-2-1", "8 2 Minus 1 Minus")]
    [InlineData("7 % 4 |/| 2 / 1", "7 4 Modulus 2 DevideInt 1 Devide")]
    [InlineData("a & 1 + 2", "a 1 2 Add Concat")]
    [InlineData("'my var' * `b c`", "my var b c Multiply")]
    [InlineData("x1 + 2", "x1 2 Add")]
    [InlineData("1   +   \"a b\" + 2", "1 \"a b\" Add 2 Add")]
    [InlineData("1  +  'a' + 22", "1 a Add 22 Add")]
    [InlineData("{1, -2, a}", "1 2 Negate a g3")]
    [InlineData("{1,2}+{3,4}", "1 2 g2 3 4 g2 Add")]
    [InlineData("{1+2, 3}", "1 2 Add 3 g2")]
    [InlineData("a[-1] * 2", "a 1 Negate GroupItem 2 Multiply")]
    [InlineData("a[i+1]", "a i 1 Add GroupItem")]
    [InlineData("p <+> q <*> 2", "p q 2 MultiplyNV2 AddV2")]
    [InlineData("p </> 2", "p 2 DevideNV2")]
    [InlineData("p (/) 2 (-) (-) q", "p 2 DevideNV3 q NegateV3 MinusV3")]
    [InlineData("<|> p <·> q", "p LengthV2 q DotV2")]
    [InlineData("(_) p (×) q", "p NormalizeV3 q CrossV3")]
    [InlineData("1 +", "error")]
    [InlineData("(1 + 2", "error")]
    [InlineData("1 2 +", "error")]
    [InlineData("", "error")]
    [InlineData("1 + (", "error")]
    [InlineData("a[", "error")]
    [InlineData("{", "error")]
    [InlineData("{1,", "error")]
    [InlineData("-", "error")]
    [InlineData("{-}", "error")]
    public void ExpressionPrecedenceAndErrors(string expr, string rpn)
    {
        Assert.Equal(rpn, Rpn(expr));
    }

    // Block trees built as the editor joins them: statements (DragExecution, DragSub for Sub/Function) with a line
    // number and a body, expressions (DragSolver) with their slots; the world is the Subs root holding Setup.
    static int ids;
    /// <summary>
    /// Token indexes used below that have no TokenEnum field here. StrAdd is the block that joins
    /// two values as text, and Region only gets a catalog name.
    /// </summary>
    const long StrAdd = 130, Region = 500;

    /// <summary>Token names and compile handlers (bound by name, as the catalog binds them) of the blocks used here.</summary>
    static void Catalog()
    {
        // instructset.txt in the test output folder holds one "index|name" entry per line, with
        // lines split on "\r\n" only. A repeated index makes ToDictionary throw.
        var names = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "sets", "instructset.txt"))
            .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('|')).ToDictionary(f => long.Parse(f[0]), f => f[1]);
        // These blocks take their names from the TokenEnum field of the same name, read by
        // reflection, and override any name the file gives for that index.
        foreach (var t in new[] { "ExitSub", "Return", "CalcExpress", "ElseIf", "Else", "For", "ForCount", "ForBasic", "ForRange", "While", "DoWhile",
            "Break", "Continue", "ForEach", "WhileDelay" })
            names[(long)typeof(TokenEnum).GetField(t).GetValue(null)] = t;
        names[Region] = "Region";
        // The catalog is rebuilt from scratch. Each block's OnCompile is bound to the public
        // Compiler method that has the block's name and one DragExpression parameter, and is left
        // null when no such method exists.
        DragManager.AllDragData.Clear();
        foreach (var n in names)
        {
            var mi = typeof(Compiler).GetMethod(n.Value, new[] { typeof(DragExpression) });
            DragManager.AllDragData[n.Key] = new DragData { Index = n.Key, Name = n.Value, Slots = new long[0], Tip = "",
                OnCompile = mi == null ? null : (DragManager.CompileHandler)Delegate.CreateDelegate(typeof(DragManager.CompileHandler), mi) };
        }
    }

    /// <summary>
    /// Builds one block on a new RectTransform object named Drag{id}, with its own input field and
    /// line-number text. The slots become its children, and a non-null body becomes an InsertGroup
    /// whose children are marked isInInsert. With a null body the block gets no InsertSlots.
    /// </summary>
    static T Make<T>(long token, IMemory content, DragExpression[] slots, DragExpression[] body) where T : DragExpression
    {
        var go = new GameObject("Drag" + ++ids, typeof(RectTransform));
        T de = go.AddComponent<T>();
        de.ID = ids;
        de.TokenIndex = token;
        de.Content = content;
        de.ContentInput = new GameObject("In", typeof(RectTransform)).AddComponent<InputField>();
        de.LineNumber = new GameObject("Line", typeof(RectTransform)).AddComponent<Text>();
        de.Slots = slots.ToList();
        foreach (var c in slots) c.Parent = de;
        if (body != null)
        {
            de.InsertSlots = go.AddComponent<InsertGroup>();
            de.InsertSlots.Parent = de;
            de.InsertSlots.Slots = body.ToList();
            foreach (var c in body) { c.Parent = de; c.isInInsert = true; }
        }
        return de;
    }
    /// <summary>
    /// Sub and Function tokens produce DragSub, and every other token produces DragExecution with a
    /// body. A call of just a token and an array, such as S(Else, Of()), binds to the next overload
    /// instead, because C# prefers the normal form over an empty expanded params. That block gets
    /// no insert group.
    /// </summary>
    static DragExpression S(long token, DragExpression[] slots, params DragExpression[] body) =>
        token == TokenEnum.Sub || token == TokenEnum.Function ? Make<DragSub>(token, null, slots, body) : Make<DragExecution>(token, null, slots, body);
    static DragExpression S(long token, params DragExpression[] slots) => Make<DragExecution>(token, null, slots, null);
    static DragExpression E(long token, params DragExpression[] slots) => Make<DragSolver>(token, null, slots, null);
    /// <summary>
    /// The content is a Number64 built from v, given the Value token.
    /// </summary>
    static DragExpression N(double v) => Make<DragSolver>(TokenEnum.Value, new Number64(0) + v, new DragExpression[0], null);
    static DragExpression T(string v) => Make<DragSolver>(TokenEnum.StringValue, new MString(v), new DragExpression[0], null);
    static DragExpression G(string name) => Make<DragSolver>(TokenEnum.Reference, new MString(name), new DragExpression[0], null);
    static DragExpression L(string name) => Make<DragSolver>(TokenEnum.LocalReference, new MString(name), new DragExpression[0], null);
    static DragExpression X(string expr) => Make<DragSolver>(TokenEnum.CalcExpress, new MString(expr), new DragExpression[0], null);
    /// <summary>
    /// The items of a group sit in its insert body, not in its slots.
    /// </summary>
    static DragExpression Grp(params DragExpression[] items) => Make<DragSolver>(TokenEnum.Group, null, new DragExpression[0], items);
    static DragExpression Let(DragExpression target, DragExpression value) => S(TokenEnum.Let, target, value);
    static DragExpression Print(DragExpression value) => S(TokenEnum.PrintLine, value);
    /// <summary>
    /// Sub, label and goto names are carried as MString content, replacing whatever content the
    /// block had.
    /// </summary>
    static DragExpression Named(DragExpression de, string name) { de.Content = new MString(name); return de; }
    static DragExpression[] Of(params DragExpression[] d) => d;

    /// <summary>Compiles the world of Setup (body) and the subs; the messages, or "" when it compiled.</summary>
    static string Compile(DragExpression[] setup, params DragExpression[] subs)
    {
        // The catalog is loaded only while AllDragData is empty, so the first Compile in a run
        // pays for reading the file.
        if (DragManager.AllDragData.Count == 0) Catalog();
        // The root is a Subs block whose inserts are Setup first and then the subs in the given
        // order.
        var world = Make<Subs>(TokenEnum.Subs, null, new DragExpression[0], new[] { S(TokenEnum.Setup, new DragExpression[0], setup) }.Concat(subs).ToArray());
        DragManager.myWorld = world;
        DragManager.UpdateLineNumbers();
        // Compiler.Compile returns true on success, and Compile then returns ""; otherwise it
        // returns the message text.
        return Compiler.Compile(out string result, false) ? "" : result;
    }

    /// <summary>Compiles, writes the program file as 编译导出 does and runs it in the player: its output.</summary>
    static string Run(DragExpression[] setup, params DragExpression[] subs)
    {
        var errors = Compile(setup, subs);
        if (errors.Length > 0) return errors;
        // Each run gets a fresh player folder. The program written from AllProgram and
        // AllProgramEntries is run there, and the player's printed output is returned.
        var start = PlayerRun.NewStart();
        var file = Path.Combine(start, "p.hpp");
        DragManager.WriteRpnFile(file, Compiler.AllProgram, Compiler.AllProgramEntries);
        return PlayerRun.Start(start, file);
    }

    /// <summary>
    /// Expected lines traced: For and ForBasic from 1 to 3 include both ends (123), ForRange 0 to 3
    /// excludes the end (012), and ForCount 3 runs three times. ForEach over an empty group runs no
    /// times. DoWhile starting at 5 runs its body once before testing. Continue inside DoWhile
    /// still reaches the test: i goes 1 to 4 and only odd i print, giving 13. For skips 2 and
    /// breaks at 4, also giving 13. WhileDelay breaks once i exceeds 2, giving 12.
    /// </summary>
    [Fact]
    public void EveryLoopJumpsToItsTestAndOut()
    {
        var s = G("s");
        // Appends v to the global s with the StrAdd block; Reset empties s before each loop.
        DragExpression Acc(DragExpression v) => Let(G("s"), E(StrAdd, G("s"), v));
        DragExpression Reset() => Let(G("s"), T(""));
        var output = Run(Of(
            Reset(), S(TokenEnum.For, Of(G("i"), N(1), E(TokenEnum.LessEqual, G("i"), N(3)), N(1)), Acc(G("i"))), Print(G("s")),
            Reset(), S(TokenEnum.ForBasic, Of(G("i"), N(1), N(3)), Acc(G("i"))), Print(G("s")),
            Reset(), S(TokenEnum.ForRange, Of(G("i"), N(0), N(3)), Acc(G("i"))), Print(G("s")),
            Reset(), S(TokenEnum.ForCount, Of(N(3)), Acc(T("x"))), Print(G("s")),
            Reset(), S(TokenEnum.ForEach, Of(Grp(N(1), N(2), N(3)), G("i")), Acc(G("i"))), Print(G("s")), S(TokenEnum.ForEach, Of(Grp(), G("i"))), Print(T("empty")),
            Reset(), Let(G("i"), N(0)), S(TokenEnum.While, Of(E(TokenEnum.Less, G("i"), N(3))), Acc(G("i")), Let(G("i"), E(TokenEnum.Add, G("i"), N(1)))),
            Print(G("s")),
            Reset(), Let(G("i"), N(5)), S(TokenEnum.DoWhile, Of(E(TokenEnum.Less, G("i"), N(3))), Acc(G("i")), Let(G("i"), E(TokenEnum.Add, G("i"), N(1)))),
            Print(G("s")),
            Reset(), Let(G("i"), N(0)), S(TokenEnum.DoWhile, Of(E(TokenEnum.Less, G("i"), N(4))), Let(G("i"), E(TokenEnum.Add, G("i"), N(1))),
                S(TokenEnum.If, Of(E(TokenEnum.Equal, E(TokenEnum.Modulus, G("i"), N(2)), N(0))), S(TokenEnum.Continue)), Acc(G("i"))), Print(G("s")),
            Reset(), S(TokenEnum.For, Of(G("i"), N(1), E(TokenEnum.LessEqual, G("i"), N(9)), N(1)),
                S(TokenEnum.If, Of(E(TokenEnum.Equal, G("i"), N(2))), S(TokenEnum.Continue)),
                S(TokenEnum.If, Of(E(TokenEnum.Equal, G("i"), N(4))), S(TokenEnum.Break)), Acc(G("i"))), Print(G("s")),
            Reset(), Let(G("i"), N(0)), S(TokenEnum.WhileDelay, Of(N(0)), Let(G("i"), E(TokenEnum.Add, G("i"), N(1))),
                S(TokenEnum.If, Of(E(TokenEnum.Greater, G("i"), N(2))), S(TokenEnum.Break)), Acc(G("i"))), Print(G("s")),
            Print(T("end"))));
        Assert.Equal("123\n123\n012\nxxx\n123\nempty\n012\n5\n13\n13\n12\nend\n", output);
        // Besides the output, the player must log no error.
        Assert.DoesNotContain("Err", PlayerRun.Errors);
    }

    /// <summary>
    /// The parameter is a single slot, so several parameters are passed as one Grp of local
    /// references.
    /// </summary>
    static DragExpression Sub(long token, string name, DragExpression param, params DragExpression[] body) => Named(S(token, Of(param), body), name);
    static DragExpression Label(string name) => Named(S(TokenEnum.Stopboard), name);
    static DragExpression Goto(string name) => Named(S(TokenEnum.GotoStopboard), name);

    [Theory]
    [InlineData(0, "第2行：参数未设置。")]
    [InlineData(1, "声明了重名的全局变量和子程序【a】。\r\n全局变量【a】在第2行出现过。\r\n子程序【a】在第3行出现过。")]
    [InlineData(2, "声明了重名的路牌【l】。\r\n路牌【l】在第2、3行出现过。")]
    [InlineData(3, "第2行：【跳出循环】必须在循环中。\r\n第3行：【继续下一次循环】必须在循环中。")]
    [InlineData(4, "第2行：跳转至未声明的路牌【nowhere】。")]
    [InlineData(5, "第4行：无法跳转至路牌【l】。")]
    [InlineData(6, "第2行：【否则】的前一个语句必须是【如果】或者【否则如果】。\r\n第4行：【否则如果】的前一个语句必须是【如果】或者【否则如果】。")]
    [InlineData(7, "第2行：【让…等于…】的第一个参数必须是变量")]
    [InlineData(8, "第2行：计数循环的第一个参数必须是变量。")]
    [InlineData(9, "第3行：【返回】必须在子程序，而不是函数子程序中。\r\n第5行：【返回结果】必须在函数子程序，而不是子程序中。")]
    [InlineData(10, "第2行：子程序的参数必须只包含局部变量引用。")]
    [InlineData(11, "第2行：表达式有错误：有语法错误。\r\n第3行：表达式有错误：没有变量【nope】。")]
    public void EachErrorIsShownWithItsLine(int kind, string message)
    {
        var programs = new Func<string>[]
        {
            () => Compile(Of(Print(Make<Empty>(0, null, new DragExpression[0], null)))),
            () => Compile(Of(Let(G("a"), N(1))), Sub(TokenEnum.Sub, "A", L("p"))),
            () => Compile(Of(Label("L"), Label("l"))),
            () => Compile(Of(S(TokenEnum.Break), S(TokenEnum.Continue))),
            () => Compile(Of(Goto("nowhere"))),
            () => Compile(Of(S(TokenEnum.While, Of(N(1)), Label("L")), Goto("L"))),
            () => Compile(Of(S(TokenEnum.Else, Of()), Print(N(1)), S(TokenEnum.ElseIf, Of(N(1))))),
            () => Compile(Of(Let(N(1), N(2)))),
            () => Compile(Of(S(TokenEnum.ForBasic, Of(N(1), N(1), N(2))))),
            () => Compile(Of(), Sub(TokenEnum.Function, "f", L("p"), S(TokenEnum.ExitSub)), Sub(TokenEnum.Sub, "g", L("p"), S(TokenEnum.Return, N(1)))),
            () => Compile(Of(), Sub(TokenEnum.Sub, "g", G("p"))),
            () => Compile(Of(Print(X("1 +")), Print(X("nope * 2")))),
        };
        // Both sides are normalised to "\n", and only the start must match, so later messages may
        // follow the expected ones.
        Assert.StartsWith(message.Replace("\r\n", "\n"), programs[kind]().Replace("\r\n", "\n"));
    }

    /// <summary>
    /// Traced: greet prints a joined to b and leaves through ExitSub when b &gt; 1, so only ("cd",
    /// 0) reaches "tail$". sq returns 25 from inside a While loop. Block 409 gives 1,4,9 from
    /// {1,2,3} and "sq". The Goto leaves both nested loops at i=1, j=2, skipping "skipped" and
    /// printing 12.
    /// </summary>
    [Fact]
    public void SubsFunctionsLabelsAndTextsRunAsCompiled()
    {
        var output = Run(Of(
                Print(T("cost$")),
                S(TokenEnum.CallSub, T("greet"), Grp(T("ab"), N(2))),
                S(TokenEnum.CallSub, T("greet"), Grp(T("cd"), N(0))),
                Print(E(TokenEnum.CallFunction, T("sq"), N(5))),
                Print(E(409, Grp(N(1), N(2), N(3)), T("sq"))),
                S(TokenEnum.ForBasic, Of(G("i"), N(1), N(3)),
                    S(TokenEnum.ForBasic, Of(G("j"), N(1), N(3)), S(TokenEnum.If, Of(E(TokenEnum.Equal, G("j"), N(2))), Goto("out")))),
                Print(T("skipped")),
                Label("out"),
                Print(E(StrAdd, G("i"), G("j")))),
            Sub(TokenEnum.Sub, "greet", Grp(L("a"), L("b")),
                Print(E(StrAdd, L("a"), L("b"))),
                S(TokenEnum.If, Of(E(TokenEnum.Greater, L("b"), N(1))), S(TokenEnum.ExitSub)),
                Print(T("tail$"))),
            Sub(TokenEnum.Function, "sq", L("x"),
                S(TokenEnum.While, Of(N(1)), S(TokenEnum.Return, E(TokenEnum.Multiply, L("x"), L("x")))),
                S(TokenEnum.Return, N(0))));
        Assert.Equal("cost$\nab2\ncd0\ntail$\n25\n1,4,9\n12\n", output);
        Assert.DoesNotContain("Err", PlayerRun.Errors);
    }

    // Through the editor start (EditorRun): programs opened from the project list. Each line of a program is
    // "depth place Name [value]" (place r, i or s{n}), written as the editor saves it; roots lie where a new program's does.
    static string Open(string start, string name, string program)
    {
        // Each program line splits into at most four fields (depth, place, name, value), so a
        // value may contain spaces. The d: name numbers blocks from 1 in line order, which is why
        // the scripts can name a block such as Drag13_PrintLine.
        var lines = program.Trim().Split('\n').Select(l => l.Trim().Split(new[] { ' ' }, 4)).Select((p, k) =>
            $"{p[0]} {p[1]} t:{p[2]}{(p.Length > 3 ? " v:" + p[3] : "")} x:300 y:660 d:Drag{k + 1}_{p[2]}");
        Directory.CreateDirectory(Path.Combine(start, "我的程序"));
        File.WriteAllText(Path.Combine(start, "我的程序", name + ".hps"), string.Join("\n", lines) + "\n");
        // Writes the file into 我的程序 as name.hps and returns the editor clicks that open it from
        // the project list.
        return "click ProjectCom\nclick " + name + "\n";
    }

    const string Constructs = @"0 r Subs
        1 i Setup
        2 i Let
        3 s0 Reference (s)n
        3 s1 CalcExpress (s)(1+2)*3-2^2
        2 i If
        3 s0 Greater
        4 s0 Reference (s)n
        4 s1 Value (n)10
        3 i PrintLine
        4 s0 StringValue (s)big
        2 i ElseIf
        3 s0 Greater
        4 s0 Reference (s)n
        4 s1 Value (n)3
        3 i PrintLine
        4 s0 StrAdd
        5 s0 StringValue (s)mid
        5 s1 Reference (s)n
        2 i Else
        3 i PrintLine
        4 s0 StringValue (s)small
        2 i CallSub
        3 s0 StringValue (s)show
        3 s1 Group
        4 i StringValue (s)x=
        4 i CalcExpress (s)n*2
        2 i PrintLine
        3 s0 CallFunction
        4 s0 StringValue (s)sq
        4 s1 Value (n)7
        2 i PrintLine
        3 s0 Palette (c)255,128,0,255
        2 i PrintLine
        3 s0 Align (n)2
        2 i PrintLine
        3 s0 KeyIndex (n)3
        2 i PrintLine
        3 s0 V3Axis (n)2
        2 i PrintLine
        3 s0 CalcExpress (s){1,2}<+>{3,4}
        1 i Sub (s)show
        2 s0 Group
        3 i LocalReference (s)a
        3 i LocalReference (s)b
        2 i PrintLine
        3 s0 StrAdd
        4 s0 LocalReference (s)a
        4 s1 LocalReference (s)b
        1 i Function (s)sq
        2 s0 LocalReference (s)x
        2 i Return
        3 s0 CalcExpress (s)x*x";

    /// <summary>
    /// Traced from Constructs: n = (1+2)*3-2^2 = 5, which is not above 10 but above 3, giving
    /// "mid5". show gets "x=" and 10, and sq(7) is 49. Then follow the palette colour, align 2, the
    /// KeyIndex line, V3Axis 2 as 0,0,1, and {1,2}&lt;+&gt;{3,4} as 4,6.
    /// </summary>
    const string ConstructsOutput = "mid5\nx=10\n49\n255,128,0,255\n2\n9\n0,0,1\n4,6\n";

    [Fact]
    public void EditorRunsExportsAndShowsErrors()
    {
        var start = EditorRun.NewStart();
        // Runs p, stops it and exports it, then opens the broken program and runs it. The run must
        // stop at compile and show both messages in one message box.
        var output = EditorRun.Run(Open(start, "p", Constructs) + "click RunCom\nwait 20\nclick StopCom\nclick CompileCom\n" +
            Open(start, "bad", "0 r Subs\n1 i Setup\n2 i PrintLine\n3 s0 CalcExpress (s)1+\n2 i Break") + "click RunCom\nwait 2", start);
        // Blank lines in the log are collapsed before comparing.
        Assert.Equal(ConstructsOutput + "[MessageBox] 编译导出: 已导出p.hpp\n[MessageBox] 编译: 第2行：表达式有错误：有语法错误。\n" +
            "第3行：【跳出循环】必须在循环中。\n", output.Replace("\n\n", "\n"));
        Assert.DoesNotContain("Error", EditorRun.Errors);
        var folder = Path.Combine(start, "我的程序");
        // Export also writes the program's resource pack and the shared one next to the program
        // file.
        Assert.True(File.Exists(Path.Combine(folder, "p.res")) && File.Exists(Path.Combine(folder, "共享资源.res")));
        // The exported file, run in a fresh player, must print exactly what the editor run
        // printed.
        Assert.Equal(ConstructsOutput, PlayerRun.Start(PlayerRun.NewStart(), Path.Combine(folder, "p.hpp")));
    }

    [Fact]
    public void BreakpointStepValuesAndStop()
    {
        var start = EditorRun.NewStart();
        var output = EditorRun.Run(Open(start, "d", @"0 r Subs
            1 i Setup
            2 i Let
            3 s0 Reference (s)n
            3 s1 Value (n)41
            2 i CallSub
            3 s0 StringValue (s)s
            3 s1 Value (n)5
            2 i PrintLine
            3 s0 Reference (s)n
            1 i Sub (s)s
            2 s0 LocalReference (s)k
            2 i PrintLine
            3 s0 LocalReference (s)k
            2 i PrintLine
            3 s0 StringValue (s)after") + @"click Drag13_PrintLine right
            click RunCom
            wait 5
            show RunningPoint
            tree
            point Drag11_Sub
            point Drag13_PrintLine
            point Drag14_LocalReference
            show TipText
            point Drag3_Let
            point Drag4_Reference
            show TipText
            drag Drag13_PrintLine 900,500
            click DebugRunOneCom
            wait 3
            tree
            click StopCom
            show RunningPoint", start);
        // The marker stands by the paused line: the breakpoint's, then the next one after a step; Stop hides it.
        Assert.StartsWith("RunningPoint: (no text)\nDrag1_Subs", output);
        // "[running]" marks the paused block; after the step only "[break]" stays on Drag13.
        Assert.Contains("Drag13_PrintLine #6 打印一行 [break] [running]\n", output);
        Assert.Contains("TipText: <size=24>局部变量:k</size>\\n5\nTipText: <size=24>全局变量:n</size>\\n41\n5\nDrag1_Subs", output);
        Assert.Contains("Drag13_PrintLine #6 打印一行 [break]\n", output);
        Assert.Contains("Drag15_PrintLine #7 打印一行 [running]\n", output);
        // Stop hides the marker. The last show still reports no text, since the check is on text,
        // not visibility.
        Assert.EndsWith("RunningPoint: (hidden)\nRunningPoint: (no text)\n", output);
        Assert.DoesNotContain("Error", EditorRun.Errors);
    }

    // A stopboard named like a sub: the message gives the stopboard's line in its own sub. A Sub nested in Setup (only a
    // hand-written file can do that; the editor refuses the drop): the debug names still match Setup's globals.
    [Fact]
    public void StopboardSubClashAndNestedSubDebugNames()
    {
        var start = EditorRun.NewStart();
        // Program st declares a stopboard and a sub both named a. Program n puts Sub h inside
        // Setup and pauses on the PrintLine after it, where hovering n must still show the
        // global's value.
        var output = EditorRun.Run(Open(start, "st", "0 r Subs\n1 i Setup\n2 i Stopboard (s)a\n1 i Sub (s)a\n2 s0 LocalReference (s)k") +
            "click RunCom\nwait 2\n" + Open(start, "n", @"0 r Subs
            1 i Setup
            2 i Let
            3 s0 Reference (s)n
            3 s1 Value (n)41
            2 i Sub (s)h
            3 s0 LocalReference (s)q
            2 i PrintLine
            3 s0 Reference (s)n") + "click Drag8_PrintLine right\nclick RunCom\nwait 5\npoint Drag3_Let\npoint Drag9_Reference\nshow TipText\nclick StopCom", start);
        Assert.Equal("[MessageBox] 编译: 声明了重名的路牌和子程序【a】。\n路牌【a】在第2行出现过。\n子程序【a】在第3行出现过。\n" +
            "TipText: <size=24>全局变量:n</size>\\n41\n", output.Replace("\n\n", "\n"));
        Assert.DoesNotContain("Error", EditorRun.Errors);
    }

    // One file of each kind added through the browser (the movie and the model to the shared folder), previewed (the model
    // twice), picked for its block ("?" icons 1x1 while missing, kind icons 2x2), exported and run by the player, which
    // unpacks them; then the picture is deleted.
    [Fact]
    public void ResourcesAddPreviewPickExportAndDelete()
    {
        var start = EditorRun.NewStart();
        // Four files are placed in the start folder for the resource browser to add; the mp4 is a
        // single placeholder byte.
        foreach (var (name, data) in new[] {
            ("red.png", Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAEElEQVR4nGP4z8AAQQxwFgBB0gX7h/C5SAAAAABJRU5ErkJggg==")),
            ("beep.wav", Convert.FromBase64String("UklGRkQAAABXQVZFZm10IBAAAAABAAEAQB8AAIA+AAACABAAZGF0YSAAAAAAAQIDBAUGBwgJCgsMDQ4PEBESExQVFhcYGRobHB0eHw==")),
            ("clip.mp4", new byte[] { 1 }),
            ("box.nvm", System.Text.Encoding.ASCII.GetBytes("8\na:0,0,0\nd:1\nc:255,0,0,255\nu:3\nv:0,0,0,0,0,1,0,0\nv:1,0,0,0,0,1,1,0\nv:0,1,0,0,0,1,0,1\nj:0,1,2\n")) })
            File.WriteAllBytes(Path.Combine(start, name), data);
        // The browser script adds each file, moving to the shared folder before the movie and
        // model, and previews the sound, movie and model, the model twice. It then picks each file
        // through its block's Thumb, compiles, shows the shared folder, and deletes the picture.
        var output = EditorRun.Run(Open(start, "r", @"0 r Subs
            1 i Setup
            2 i CreateImage
            3 s0 StringValue (s)I
            3 s1 Tuple2
            4 s0 Value (n)300
            4 s1 Value (n)100
            3 s2 Tuple2
            4 s0 Value (n)50
            4 s1 Value (n)50
            3 s3 Picture (s)red.png
            2 i CreateSoundPlayer
            3 s0 StringValue (s)s
            3 s1 Sound (s)beep.wav
            3 s2 Value (n)100
            3 s3 Value (n)0
            2 i PrintLine
            3 s0 GetSoundPlayerLength
            4 s0 StringValue (s)s
            2 i PrintLine
            3 s0 Movie (s)clip.mp4
            2 i PrintLine
            3 s0 Model (s)box.nvm") + $@"show Drag11_Picture
            show Drag14_Sound
            click ResCom
            type ResPathInput {start}/red.png
            click AddResCom
            show ResContent
            click SoundResCom
            type ResPathInput {start}/beep.wav
            click AddResCom
            show ResContent
            click Res_beep.wav
            click SharedResCom
            click MovieResCom
            type ResPathInput {start}/clip.mp4
            click AddResCom
            click Res_clip.mp4
            show MoviePreview
            click ModelResCom
            type ResPathInput {start}/box.nvm
            click AddResCom
            click Res_box.nvm
            click Res_box.nvm
            show box
            click ExitResCom
            click Drag23_Model/Thumb
            click Res_box.nvm
            click Drag21_Movie/Thumb
            click Res_clip.mp4
            click Drag14_Sound/Thumb
            click MyResCom
            click Res_beep.wav
            click Drag11_Picture/Thumb
            click Res_red.png
            show Drag11_Picture
            show Drag14_Sound
            show Drag21_Movie
            show Drag23_Model
            click CompileCom
            click ResCom
            click SharedResCom
            show ResFolderText
            click MyResCom
            click Res_red.png/Selector
            click DelResCom
            show ResContent", start);
        // The colour suffix that every picture line in the log ends with.
        const string W = " RGBA(1.000, 1.000, 1.000, 1.000)]\n";
        var folder = Path.Combine(start, "我的程序");
        Assert.Equal("Thumb: [picture 1x1" + W + "NameText: 图片资源\\n未设置\nThumb: [picture 1x1" + W + "NameText: 声音资源\\n未设置\n" +
            "Thumb: [picture 3x2" + W + "FilenameText: 3 * 2\\nred.png\nFilenameText: beep.wav\nMoviePreview: [picture 330x200" + W +
            "box: (no text)\nThumb: [picture 3x2" + W + "NameText: 3*2\\nred.png\nThumb: [picture 2x2" + W + "NameText: 声音资源\\nbeep.wav\n" +
            "Thumb: [picture 2x2" + W + "NameText: 视频资源\\nclip.mp4\nThumb: [picture 2x2" + W + "NameText: 模型资源\\nbox.nvm\n" +
            "[MessageBox] 编译导出: 已导出r.hpp\nResFolderText: 共享资源：" + folder + "\\共享资源\nResContent: (no text)\n", output);
        // Deleting the picture removes it from the program's own resource folder.
        Assert.False(File.Exists(Path.Combine(folder, "r_资源", "red.png")));
        Assert.DoesNotContain("Error", EditorRun.Errors);
        // Reopened by a new editor, the blocks find their picks in the program's own and shared folders.
        Assert.Equal("Thumb: [picture 2x2" + W + "NameText: 声音资源\\nbeep.wav\nThumb: [picture 2x2" + W + "NameText: 模型资源\\nbox.nvm\n",
            EditorRun.Run("click ProjectCom\nclick r\nshow Drag14_Sound\nshow Drag23_Model", start));
        var player = PlayerRun.NewStart();
        // The player prints the sound length and the movie and model names, then shows the image.
        // It must have unpacked own resources into 运行时资源 and shared ones into 运行时共享资源.
        Assert.Equal("0.002\nclip.mp4\nbox.nvm\nI: [picture 3x2" + W, PlayerRun.Start(player, Path.Combine(folder, "r.hpp"), "wait 30\nshow I\n"));
        Assert.True(new[] { "运行时资源/red.png", "运行时资源/beep.wav", "运行时共享资源/clip.mp4", "运行时共享资源/box.nvm" }
            .All(f => File.Exists(Path.Combine(player, f))));
    }
}
