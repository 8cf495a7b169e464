/*
 * Runs small screen programs through the player, each in its own process, and compares the text
 * the player reports. Every program is written in the assembler syntax Asm reads. The input script
 * then drives it with waits, clicks, mouse moves, drags, key presses and show lines that print a
 * named object's state. The helpers V, C, Label, Button and Say build source snippets that are
 * pasted into those programs. Check drops carriage returns from the expected text, so the verbatim
 * strings match the player's output whatever line endings this source file has.
 */
using System;
using System.IO;
using Xunit;

/// <summary>The player's screen jobs, each run through the player with the user's actions on its input.</summary>
public class ScreenTests
{
    /// <summary>
    /// Base64 picture bytes, decoded in the first test and written both as loose files and inside
    /// .res packs.
    /// </summary>
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAABGdBTUEAALGPC/xhBQAAAAFzUkdCAK7OHOkAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAABBJREFUCJlj+M/A8J8BGwAALusB/0tddvcAAAAASUVORK5CYII=";
    const string Jpeg = "/9j/4AAQSkZJRgABAQEAYABgAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAAEAAUDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxgRQyoZGhCCNCscEVUtHwJDNicoIJChYXGBkaJSYnKCkqNDU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6g4SFhoeIiYqSk5SVlpeYmZqio6Slpqeoqaqys7S1tre4ubrCw8TFxsfIycrS09TV1tfY2drh4uPk5ebn6Onq8fLz9PX29/j5+v/EAB8BAAMBAQEBAQEBAQEAAAAAAAABAgMEBQYHCAkKC//EALURAAIBAgQEAwQHBQQEAAECdwABAgMRBAUhMQYSQVFhcRMiMoEIFEKRobHBCSMzUvAVYnKC0QoWJDThJfEXGBkaJicoKSo1Njc4OTpDREVGR0hJSlNUVVZXWFlaY2RlZmdoaWpzdHV2d3h5eoKDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uLj5OXm5+jp6vLz9PX29/j5+v/aAAwDAQACEQMRAD8A9/ooooA//9k=";

    /// <summary>A vector literal, and a colour literal with full alpha.</summary>
    static string V(double x, double y) => $"Value #{x} Value #{y} Tuple2";
    /// <summary>
    /// The alpha is fixed at 255, which the player reports as 1.000; for example, C(255, 0, 0)
    /// appears as RGBA(1.000, 0.000, 0.000, 1.000) in the label line.
    /// </summary>
    static string C(int r, int g, int b) => $"Value #{r} Value #{g} Value #{b} Value #255 Palette";

    /// <summary>A sub that prints its text and the control name (or key code) it receives.</summary>
    static string Say(string sub, string text) =>
        $"sub:{sub} Sub Alloc 1 StringValue \"{text} \" LocalReference 0 StrAdd PrintLine PopGoto 1\n";

    /// <summary>
    /// The label is white, and its text equals its name.
    /// </summary>
    static string Label(string name, double x, double y, double w, double h) =>
        $"StringValue \"{name}\" {V(x, y)} {V(w, h)} {C(255, 255, 255)} Value #4 StringValue \"{name}\" CreateLabel\n";

    /// <summary>
    /// Every button is 120x40 and shows its own name as text; an empty picture string leaves it
    /// without a picture.
    /// </summary>
    static string Button(string name, double x, double y, string picture = "") =>
        $"StringValue \"{name}\" {V(x, y)} {V(120, 40)} StringValue \"{name}\" StringValue \"{picture}\" CreateButton\n";

    /// <summary>
    /// Only the expected side is stripped of carriage returns; Exec has already removed them from
    /// the output.
    /// </summary>
    static void Check(string expected, string output) => Assert.Equal(expected.Replace("\r", ""), output);

    [Fact]
    public void ControlsAreCreatedSetAndRead()
    {
        // a.png is in the program's .res (3x2) and, as other bytes, in the shared one (5x4): the own one wins;
        // b.jpg is only in the shared .res; c.jpg (5x4) and d.png (3x2) are found by the path as given.
        var start = PlayerRun.NewStart();
        // The same bytes serve several files, so each picture's source is told apart only by where
        // it is found.
        byte[] png = Convert.FromBase64String(Png), jpeg = Convert.FromBase64String(Jpeg);
        // The program's own pack carries the program's name (t.hpp gives t.res), while 共享资源.res
        // sits in the same prog folder.
        foreach (var (file, data) in new[] { ("prog/t.res", MediaTests.Res(("a.png", png))),
            ("prog/共享资源.res", MediaTests.Res(("a.png", jpeg), ("b.jpg", jpeg))), ("pics/c.jpg", jpeg), ("pics/d.png", png) })
        {
            // Creates prog and pics before writing, because NewStart copies only the build folder.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(start, file)));
            File.WriteAllBytes(Path.Combine(start, file), data);
        }
        // Both are absolute paths, passed to CreateHScroll and UpdateImagePicture as they are.
        string c = Path.Combine(start, "pics", "c.jpg"), d = Path.Combine(start, "pics", "d.png");
        // Worked values: the position is set to (10,20) and moved by (5,5), giving 15,25. The
        // rotation is 30 plus 15, giving 45. A size of 100x40 scaled by 2 gives 200,80. The first
        // round of shows comes before the one-second Delay, the second round after the hide,
        // delete and hide-then-show steps.
        var output = PlayerRun.Start(start, Asm.Write(Path.Combine(start, "prog", "t.hpp"), $@"
            StringValue ""L"" {V(100, 50)} {V(200, 40)} {C(255, 0, 0)} Value #4 StringValue ""hello"" CreateLabel
            {Button("B", 100, 100, "a.png")}
            StringValue ""I"" {V(300, 100)} {V(50, 50)} StringValue """" CreateImage
            StringValue ""H"" {V(100, 300)} {V(200, 30)} {V(20, 30)} StringValue ""{c}"" CreateHScroll
            StringValue ""V"" {V(400, 300)} {V(30, 200)} {V(30, 20)} StringValue """" CreateVScroll
            StringValue ""L"" {V(10, 20)} SetControlPosition StringValue ""L"" {V(5, 5)} MoveControl
            StringValue ""L"" GetControlPosition PrintLine
            StringValue ""L"" Value #30 SetControlRotation StringValue ""L"" Value #15 RotateControl
            StringValue ""L"" GetControlRotation Round PrintLine
            StringValue ""L"" {V(100, 40)} SetControlSize StringValue ""L"" Value #2 ScaleControl
            StringValue ""L"" GetControlSize PrintLine
            StringValue ""H"" Value #0.25 SetControlValue StringValue ""H"" GetControlValue PrintLine
            StringValue ""V"" Value #0.75 SetControlValue StringValue ""V"" GetControlValue PrintLine
            StringValue ""L"" StringValue ""hi"" SetLabelText
            StringValue ""I"" {C(0, 0, 255)} SetImageColor
            StringValue ""I"" StringValue ""b.jpg"" SetImagePicture
            StringValue ""V"" StringValue ""{d}"" UpdateImagePicture
            Value #1 Delay
            StringValue ""L"" ControlHide StringValue ""I"" DeleteControl StringValue ""V"" ControlHide StringValue ""V"" ControlShow
            End"), "wait 30\nshow L\nshow B\nshow I\nshow H\nshow V\nwait 90\nshow L\nshow I\nshow V\n");
        Check(@"15,25
45
200,80
0.25
0.75
L: [picture none RGBA(1.000, 0.000, 0.000, 1.000)]
Text: hi
B: [picture 3x2 RGBA(1.000, 1.000, 1.000, 1.000)]
Text: B
I: [picture 5x4 RGBA(0.000, 0.000, 1.000, 1.000)]
Handle: [picture 5x4 RGBA(1.000, 1.000, 1.000, 1.000)]
Handle: [picture 3x2 RGBA(1.000, 1.000, 1.000, 1.000)]
L: (hidden)
L: [picture none RGBA(1.000, 0.000, 0.000, 1.000)]
Text: hi
[action] no object I
Handle: [picture 3x2 RGBA(1.000, 1.000, 1.000, 1.000)]
", output);
    }

    [Fact]
    public void ControlEventsRunTheirSubsWithTheControlName()
    {
        // B2 lies over part of B1; bringing B1 to the front makes it take the press, taking it to the back gives it back.
        // V's handle, dragged 60 px up from 0.5, moves it up (the vertical scrollbar runs bottom to top).
        var output = PlayerRun.Program($@"
            {Button("B1", 100, 100)}{Button("B2", 160, 110)}
            StringValue ""B1"" StringValue ""OnDown"" HandleMouseDown StringValue ""B2"" StringValue ""OnDown"" HandleMouseDown
            StringValue ""B2"" StringValue ""onup"" HandleMouseUp StringValue ""B2"" StringValue ""onenter"" HandleMouseEnter
            StringValue ""B2"" StringValue ""onexit"" HandleMouseExit
            StringValue ""H"" {V(100, 300)} {V(200, 30)} {V(20, 30)} StringValue """" CreateHScroll
            StringValue ""H"" StringValue ""onscroll"" HandleScroll
            StringValue ""V"" {V(400, 300)} {V(30, 200)} {V(30, 20)} StringValue """" CreateVScroll
            StringValue ""V"" Value #0.5 SetControlValue StringValue ""V"" StringValue ""onscroll"" HandleScroll
            Value #1 Delay StringValue ""B1"" ControlBringToFront
            Value #1 Delay StringValue ""B1"" ControlTakeToBack StringValue ""B2"" StringValue ""ondown"" CancelMouseDown
            StringValue ""H"" StringValue ""onup"" CancelMouseUp
            End
            {Say("ondown", "down")}{Say("onup", "up")}{Say("onenter", "enter")}{Say("onexit", "exit")}
            sub:onscroll Sub Alloc 1 StringValue ""scroll "" LocalReference 0 StrAdd StringValue "" "" StrAdd
            LocalReference 0 GetControlValue Str StrAdd PrintLine PopGoto 1",
            "wait 30\nmouse 190,595\nclick\nwait 60\nmouse 191,595\nclick\nwait 60\nmouse 190,595\nclick\nclick H\nwait 5\ndrag V/SlidingArea/Handle 415,380\nwait 5\n");
        // The drag arrives as several scroll events; V rises from 0.5 in steps of about 0.0556.
        Check(@"enter B2
down B2
up B2
exit B2
down B1
enter B2
up B2
exit B2
scroll H 0.2
scroll V 0.5694445
scroll V 0.62500006
scroll V 0.6805556
scroll V 0.736111164
scroll V 0.7916667
", output);
        Assert.DoesNotContain("Err:", PlayerRun.Errors); // H, which never had a mouse event, cancels one
    }

    [Fact]
    public void KeysAndMouseRaiseEventsAndAnswerPolls()
    {
        // The B handler is cancelled after a second: the second B runs nothing (it ran twice).
        var output = PlayerRun.Program($@"
            {Label("L", 100, 100, 200, 40)}
            Value #97 StringValue ""onA"" HandleKeyDown Value #97 StringValue ""onAup"" HandleKeyUp
            Value #98 StringValue ""onB"" HandleKeyDown
            Value #1 Delay Value #98 StringValue ""onB"" CancelKeyDown
            loop:
            Value #99 KeyUnderPress If @n1 StringValue ""C held"" PrintLine
            n1: MouseLeftUnderPress If @n2 MousePosition PrintLine StringValue ""L"" MouseHoverOn PrintLine
            n2: MouseRightUnderPress If @n3 StringValue ""right held"" PrintLine
            n3: MouseMiddleUnderPress If @n4 StringValue ""middle held"" PrintLine
            n4: Value #0 Delay Goto @loop
            {Say("ona", "A down")}{Say("onaup", "A up")}{Say("onb", "B down")}",
            "wait 30\nkey A\nkey B\nwait 60\nkey B\nkey C\nmouse 120,600\ndown\nup\nmouse 500,100\ndown\nup\ndown right\nup right\n" +
            "down middle\nup middle\nquit\n");
        Check(@"A down 97
A up 97
B down 98
C held
120,120
1
500,620
0
right held
middle held
", output);
    }

    [Fact]
    public void CanvasSizesAndTheGridReadOut()
    {
        // The canvas is 1280x720, and the rates are percentages: 50 of the width gives 640, 10 of
        // the height gives 72, and 25,50 gives 320,360.
        var output = PlayerRun.Program($@"
            CanvasSize PrintLine CanvasHalf PrintLine CanvasWidth PrintLine CanvasHeight PrintLine
            CanvasHalfWidth PrintLine CanvasHalfHeight PrintLine
            Value #50 CanvasWidthRate PrintLine Value #10 CanvasHeightRate PrintLine Value #25 Value #50 CanvasRate PrintLine
            {Label("L", 100, 100, 200, 100)}
            ShowGrid Value #1 Delay HideGrid End",
            "wait 30\nmouse 150,570\nshow GridText\nwait 60\nmouse 600,300\nshow GridText\n");
        // The percentages are the values over the canvas size: 100/1280 is 7.8%, 100/720 is 13.9%,
        // and mouse 150,570 becomes y 150, which is 20.8%. After HideGrid the text is reported
        // hidden and keeps the last values, even though the mouse has since moved to 600,300.
        Check(@"1280,720
640,360
1280
720
640
360
640
72
320,360
GridText: L 参考点:(100.0, 100.0) 位置:(100.0, 100.0)(7.8%,13.9%)  尺寸:(200.0, 100.0)(15.6%,13.9%) 旋转:0°\n当前 鼠标位置 x:150(11.7%) y:150(20.8%)\n
GridText: (hidden)
GridText: L 参考点:(100.0, 100.0) 位置:(100.0, 100.0)(7.8%,13.9%)  尺寸:(200.0, 100.0)(15.6%,13.9%) 旋转:0°\n当前 鼠标位置 x:150(11.7%) y:150(20.8%)\n
", output);
    }

    [Fact]
    public void DrawingRecordsEachPrimitiveUntilUndoneOrCleared()
    {
        // Group 3 bundles the three vectors before it into one argument. DrawUndo 5 removes the
        // last five of the seven primitives, leaving the point and the line; DrawClear then
        // empties the drawing.
        var output = PlayerRun.Program($@"
            {V(10, 20)} Value #3 {C(255, 0, 0)} DrawPoint
            {V(0, 0)} {V(100, 50)} Value #2 {C(0, 255, 0)} DrawLine
            {V(0, 0)} {V(100, 0)} Value #1 {C(0, 0, 255)} DrawArrow
            {V(50, 50)} Value #30 Value #12 Value #1 {C(0, 0, 0)} DrawCircle
            {V(10, 10)} {V(40, 30)} Value #1 {C(0, 0, 0)} DrawRectangle
            {V(0, 0)} {V(10, 0)} {V(10, 10)} Group 3 Value #1 {C(0, 0, 0)} DrawPolygon
            {V(0, 0)} {V(10, 0)} {V(10, 10)} Group 3 Value #1 {C(0, 0, 0)} DrawLines
            Value #1 Delay Value #5 DrawUndo Value #1 Delay DrawClear End",
            "wait 30\nshow Drawing2D\nwait 70\nshow Drawing2D\nwait 70\nshow Drawing2D\n");
        Check(@"Drawing2D: Point (10,20) RGBA(1,0,0,1) 3
Drawing2D: Line (0,0)-(100,50) RGBA(0,1,0,1) 2
Drawing2D: Arrow (0,0)-(100,0) RGBA(0,0,1,1) 1 tip=4x4
Drawing2D: Circle (50,50) r=30 s=12 RGBA(0,0,0,1) 1
Drawing2D: Rect (10,10) 40x30 RGBA(0,0,0,1) 1
Drawing2D: Polygon (0,0)-(10,0)-(10,10) RGBA(0,0,0,1) 1
Drawing2D: Lines (0,0)-(10,0)-(10,10) RGBA(0,0,0,1) 1
Drawing2D: Point (10,20) RGBA(1,0,0,1) 3
Drawing2D: Line (0,0)-(100,50) RGBA(0,1,0,1) 2
Drawing2D: (nothing)
", output);
    }

    [Fact]
    public void ToolbarPausesResumesStopsAndRestarts()
    {
        // Apply 1 reserves one variable, which the loop adds 1 to, prints and delays by a second
        // each pass. The pause spans the 120 waits, so only 2 follows the first 1. After the stop,
        // the restart begins from a fresh 1 rather than continuing the count.
        var output = PlayerRun.Program(@"
            Apply 1 Value #0 Reference 0 Let
            loop: Reference 0 Value #1 Add Reference 0 Let Reference 0 Str PrintLine Value #1 Delay Goto @loop",
            "wait 30\nclick PauseCom\nshow PauseComImage\nwait 120\nclick PauseCom\nshow PauseComImage\nwait 60\nclick StopCom\n" +
            "wait 30\nclick RestartCom\nwait 30\nclick StopCom\n");
        Check(@"1
PauseComImage: [sprite Pause]
PauseComImage: [sprite Run]
2
1
", output);
    }

    [Fact]
    public void ProjectBrowserListsFoldersAndOpensAProgram()
    {
        // The _资源 and 共享资源 folders are not listed. b.res holds three small files, so the progress dialog stays up for
        // the frames they take to unpack. A long folder name shows its first 8 and last 16 characters.
        var start = PlayerRun.NewStart();
        // The t_资源 and 共享资源 folders are created empty; they must still be hidden from the listing.
        var prog = Path.Combine(start, "prog");
        var t = Asm.Write(Path.Combine(prog, "t.hpp"), @"StringValue ""t runs"" PrintLine End");
        Asm.Write(Path.Combine(prog, "sub", "b.hpp"), @"StringValue ""b runs"" PrintLine End");
        Directory.CreateDirectory(Path.Combine(prog, "t_资源"));
        Directory.CreateDirectory(Path.Combine(prog, "共享资源"));
        // Written with BinaryWriter: an int count of 3, then per entry a length-prefixed name, 16
        // zero bytes and the long 1, then three trailing bytes.
        using (var w = new BinaryWriter(File.Create(Path.Combine(prog, "sub", "b.res"))))
        {
            w.Write(3);
            for (var i = 0; i < 3; i++) { w.Write($"f{i}.txt"); w.Write(new byte[16]); w.Write(1L); }
            w.Write(new byte[] { 1, 2, 3 });
        }
        // Three clicks land on the first folder entry: into sub, back out through the up entry (so
        // the folder text shows prog), and into sub again, after which b is opened.
        var output = PlayerRun.Start(start, t, "wait 30\nshow ProjectView\nclick ProjectCom\nshow ProjectView\n" +
            "click SrcProjectFolder(Clone)\nshow ProjectView\nclick SrcProjectFolder(Clone)\nshow ProjectFolderText\n" +
            "click SrcProjectFolder(Clone)\nclick SrcProjectItem(Clone)\nshow ProgressDialog\nshow ProjectView\nwait 10\n" +
            "show ProgressDialog\nclick ProjectCom\nclick ExitProjectCom\nshow ProjectView\n");
        // Computes the expected folder text by the same rule: paths shorter than 40 characters are
        // shown whole.
        var shown = prog.Length < 40 ? prog : prog.Substring(0, 8) + "..." + prog.Substring(prog.Length - 16);
        Check($@"t runs
ProjectView: (off screen)
ProjectView: (no text)
Text: 【sub】
Text: t
Text: 【返回上级文件夹】
Text: b
ProjectFolderText: {shown}
DialogText: 正在打开图形化程序文件b.hpp
Text: 取消
ProjectView: (off screen)
Text: 【返回上级文件夹】
Text: b
b runs
ProgressDialog: (hidden)
DialogText: 正在打开图形化程序文件b.hpp
Text: 取消
ProjectView: (off screen)
Text: 【sub】
Text: t
", output);
    }

    [Fact]
    public void JumpOpensTheNextProgramOnYesAndReportsAMissingOne()
    {
        var start = PlayerRun.NewStart();
        // Each program prints, waits a tenth of a second and then jumps. The y on the input
        // answers the question so next starts, while the jump to the missing nothere is reported
        // without asking.
        var t = Asm.Write(Path.Combine(start, "prog", "t.hpp"),
            @"StringValue ""t runs"" PrintLine Value #0.1 Delay StringValue ""next"" Jump");
        Asm.Write(Path.Combine(start, "prog", "next.hpp"),
            @"StringValue ""next runs"" PrintLine Value #0.1 Delay StringValue ""nothere"" Jump");
        var output = PlayerRun.Start(start, t, "wait 60\ny\nwait 60\n");
        Check(@"t runs
[MessageBox] 汉语言图形化编程工具: 程序请求跳转至下一个程序next。
你是否想要跳转至下一个程序？ (y/n)
[MessageBox] Yes
next runs
[MessageBox] 汉语言图形化编程工具: 程序请求跳转至下一个程序nothere，但是这个程序不存在。
", output);
    }

    [Fact]
    public void ToolbarTipsShowAndHide()
    {
        // Pointing at RunPanel moves the tip off screen but leaves its last text in place.
        var output = PlayerRun.Program(@"End", "wait 30\nshow ToolTip\npoint RestartCom\nshow TipText\npoint StopCom\nshow ToolTip\n" +
            "point RunPanel\nshow ToolTip\n");
        Check(@"ToolTip: (off screen)
ToolTip: 
TipText: 
TipText: <size=24>重新开始</size>\n重新开始运行当前的程序。
ToolTip: <size=24>停止</size>\n停止并关闭当前的程序。
TipText: <size=24>停止</size>\n停止并关闭当前的程序。
ToolTip: (off screen)
ToolTip: <size=24>停止</size>\n停止并关闭当前的程序。
TipText: <size=24>停止</size>\n停止并关闭当前的程序。
", output);
    }

    [Fact]
    public void AnEventWhoseHandlerStillRunsIsNotQueuedAgain()
    {
        // The second click comes while the first run is still inside its half-second Delay, so it
        // is dropped. The third click, after wait 40, runs the handler again, giving exactly two
        // down and done pairs.
        var output = PlayerRun.Program($@"
            {Button("B", 100, 100)} StringValue ""B"" StringValue ""ondown"" HandleMouseDown End
            sub:ondown Sub Alloc 1 StringValue ""down"" PrintLine Value #0.5 Delay StringValue ""done"" PrintLine PopGoto 1",
            "wait 30\nclick B\nclick B\nwait 40\nclick B\nwait 40\n");
        Check("down\ndone\ndown\ndone\n", output);
    }

    [Fact]
    public void AMissingControlNameChangesNothingAndReadsAsZero()
    {
        // Every getter pushes one zero of its kind (the rotation was a vector); setters and bindings do nothing.
        var output = PlayerRun.Program($@"
            StringValue ""x"" {V(1, 1)} SetControlPosition StringValue ""x"" StringValue ""s"" HandleMouseDown
            StringValue ""x"" ControlHide StringValue ""x"" DeleteControl StringValue ""x"" StringValue ""t"" SetLabelText
            StringValue ""x"" GetControlPosition PrintLine StringValue ""x"" GetControlRotation PrintLine
            StringValue ""x"" GetControlSize PrintLine StringValue ""x"" GetControlValue PrintLine
            StringValue ""x"" MouseHoverOn PrintLine End");
        Check("0,0\n0\n0,0\n0\n0\n", output);
    }

    [Fact]
    public void PivotsMoveTheReferencePointAndKeepTheRectangle()
    {
        // L and L2 (100..300 x 100..200) keep their rectangle while the pivot moves to (150,125): by SetControlPivot
        // (the y was flipped) and by MoveControlPivot (it jumped to the offset). L3's pivot goes to its
        // lower-right corner, so its rectangle now ends at its position. Each line: is the mouse over L, L2, L3.
        var output = PlayerRun.Program($@"
            {Label("L", 100, 100, 200, 100)}{Label("L2", 100, 100, 200, 100)}{Label("L3", 100, 100, 100, 100)}
            StringValue ""L"" {V(150, 125)} SetControlPivot StringValue ""L2"" {V(50, 25)} MoveControlPivot
            StringValue ""L3"" Value #8 SetControlPivot2
            StringValue ""L"" GetControlPosition PrintLine StringValue ""L2"" GetControlPosition PrintLine
            loop: Value #1 Delay
            StringValue ""L"" MouseHoverOn Str StringValue ""L2"" MouseHoverOn Str StrAdd StringValue ""L3"" MouseHoverOn Str StrAdd
            PrintLine Goto @loop",
            "mouse 110,615\nwait 90\nmouse 290,525\nwait 60\nmouse 50,670\nwait 60\nquit\n");
        Check("150,125\n150,125\n110\n110\n001\n", output);
    }
}
