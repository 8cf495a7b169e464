using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// Runs the editor the way the README does (mono Editor.exe, MONO_IOMAP=all) in a copy of its build folder, feeding the
/// user's actions on standard input; `tree` prints the program area.
/// </summary>
static class EditorRun
{
    /// <summary>A fresh copy of the editor's build folder, without saved programs or clipboard.</summary>
    public static string NewStart() => PlayerRun.NewStart("Editor", f => !f.EndsWith(".hps") && !f.EndsWith("剪贴板.txt"));

    /// <summary>Runs the editor in start (a new copy when null) with the actions, one a line; returns standard output.</summary>
    public static string Run(string actions, string start = null) =>
        PlayerRun.Exec("Editor", start ?? NewStart(), "", string.Join("\n", actions.Split('\n').Select(l => l.Trim())) + "\nquit\n", 60);

    public static string Errors => PlayerRun.Errors;
}

public class EditorTests
{
    // If into Setup, Print and Let into the If's body, a string into Print's slot: the program most jobs start from.
    const string Program = @"click 流程
        drag If Drag2_Setup/Inserts/Insert2
        click 基本
        drag Print Drag3_If/Inserts/Insert4
        drag Let Drag3_If/Inserts/Insert6
        drag StringValue Drag4_Print/Empty0
        type Drag6_StringValue 你好";

    // The tree of Program: gaps and blocks alternate in each list.
    const string Start = "  Drag2_Setup #1 程序开始\n    Insert2\n    Drag3_If #2 如果 那么\n      Empty0\n      Insert4\n      Drag4_Print #3 打印\n" +
        "        Drag6_StringValue 你好\n      Insert6\n      Drag5_Let #4 让 等于\n        Empty0\n        Empty1\n      Insert7\n    Insert5\n  Insert3\n";

    static string[] Trees(string output) => System.Text.RegularExpressions.Regex.Split(output, @"Drag\d+_Subs").Skip(1).ToArray();

    /// <summary>A tree without its gap lines.</summary>
    static string Blocks(string tree) => string.Join("\n", tree.Split('\n').Where(l => !l.TrimStart().StartsWith("Insert")));

    static void NoErrors() => Assert.DoesNotContain("Error", EditorRun.Errors);

    /// <summary>The kinds of the numbered statements in a tree, in order ("Setup,Print,…").</summary>
    static string Order(string tree) =>
        string.Join(",", System.Text.RegularExpressions.Regex.Matches(tree, @"Drag\d+_(\w+) #").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));

    [Fact]
    public void PaletteCategoryShowsItsBlocks()
    {
        var output = EditorRun.Run("show Module1\nclick 流程\nshow Module1\nshow Module0");
        Assert.StartsWith("Module1: (hidden)", output);
        var shown = output.Split(new[] { "Module1: (hidden)" }, StringSplitOptions.None)[1];
        Assert.Contains("C0: 如果", shown);
        Assert.Contains("C0: 跳出循环", shown);
        Assert.Contains("Module0: (hidden)", shown);
        NoErrors();
    }

    [Fact]
    public void DragOutFreeIntoSlotAndIntoList()
    {
        var tree = Trees(EditorRun.Run(Program + "\ndrag Value 800,300\ntree"))[0];
        Assert.Contains(Start + "Drag7_Value 0\n", tree);
        NoErrors();
    }

    [Fact]
    public void NestAndClickEmptySlotForDefault()
    {
        var output = EditorRun.Run(Program + "\nclick Drag3_If/Empty0\nclick 计算\ndrag Add Drag5_Let/Empty1\nclick Drag8_Add/Empty0\n" +
            "click 界面\ndrag CreateButton Drag2_Setup/Inserts/Insert5\nclick Drag10_CreateButton/Empty3\ntree");
        var tree = Trees(output)[0];
        // CreateButton's fourth slot is its caption: a text.
        Assert.Contains("Drag10_CreateButton #5 创建按钮\n      Empty0\n      Empty1\n      Empty2\n      Drag11_StringValue \n      Empty4\n", tree);
        Assert.Contains("Drag3_If #2 如果 那么\n      Drag7_Equal 等于\n        Empty0\n        Empty1\n", tree);
        Assert.Contains("Drag5_Let #4 让 等于\n        Empty0\n        Drag8_Add 加\n          Drag9_Value 0\n          Empty1\n", tree);
        NoErrors();
    }

    [Fact]
    public void InsertAndMoveBetweenFreeSlotsAndLists()
    {
        var output = EditorRun.Run(Program + @"
            drag Drag5_Let Drag3_If/Inserts/Insert4
            drag Drag6_StringValue 800,300
            drag Drag6_StringValue Drag5_Let/Empty1
            drag Drag4_Print Drag2_Setup/Inserts/Insert2
            drag Drag5_Let 800,500
            tree");
        var tree = Trees(output)[0];
        Assert.Contains("    Insert2\n    Drag4_Print #2 打印\n      Empty0\n    Insert", tree);
        Assert.Contains("Drag3_If #3 如果 那么\n      Empty0\n      Insert4\n    Insert", tree);
        Assert.EndsWith("Drag5_Let 让 等于\n  Empty0\n  Drag6_StringValue 你好\n", tree);
        NoErrors();
    }

    [Fact]
    public void DeleteOnPaletteOrToolbar()
    {
        var output = EditorRun.Run(Program + "\ndrag Drag4_Print 100,300\ndrag Drag5_Let NewCom\ntree\nclick UndoCom\nclick UndoCom\ntree");
        var trees = Trees(output);
        Assert.Contains("Drag3_If #2 如果 那么\n      Empty0\n      Insert4\n    Insert", trees[0]);
        Assert.Contains("Drag4_Print #3 打印\n        Drag6_StringValue 你好\n", trees[1]);
        Assert.Contains("Drag5_Let #4 让 等于", trees[1]);
        NoErrors();
    }

    // A band from beside the If's body around Print and Let selects the If's top row (its corner is in the band);
    // InnerBand, starting right of the If's corner, selects Print and Let.
    const string Band = "mouse 320,610\ndown\nmouse 900,450\nup\n", InnerBand = "mouse 340,600\ndown\nmouse 900,450\nup\n";

    [Fact]
    public void DeleteSelectionOnPaletteUndoRedo()
    {
        var trees = Trees(EditorRun.Run(Program + "\n" + InnerBand + "drag Drag4_Print 100,300\ntree\nclick UndoCom\ntree\nclick RedoCom\ntree"));
        Assert.Equal("Setup,If", Order(trees[0]));
        Assert.Equal(Blocks(" 全部程序\n  Insert1\n" + Start), Blocks(trees[1]));
        Assert.Equal(Order(trees[0]), Order(trees[2]));
        NoErrors();
    }

    [Fact]
    public void SelectMoveAndCtrlCopy()
    {
        var output = EditorRun.Run(Program + "\n" + Band + "tree\ndrag Drag4_Print 1000,200\ntree\nclick UndoCom\n" +
            "key LeftControl down\ndrag Drag4_Print 1000,200\nkey LeftControl up\n" + Band + "key LeftControl down\ndrag Drag3_If 1000,400\nkey LeftControl up\ntree\n" +
            // A block holding the selection is copied: neither the copies left in place nor the dragged ones stay selected.
            InnerBand + "tree\nkey LeftControl down\ndrag Drag3_If 700,150\nkey LeftControl up\ntree");
        var trees = Trees(output).Select(Blocks).ToArray();
        Assert.Contains("Drag3_If #2 如果 那么 [selected]\n", trees[0]);
        Assert.Contains("Drag2_Setup #1 程序开始\nDrag7_Multi 移动的语句", trees[1]);
        Assert.Contains("\n  Drag3_If 如果 那么\n", trees[1]);
        // The copies stay in place with the originals' names (no longer selected); the dragged originals are new blocks.
        Assert.Contains("Drag3_If #2 如果 那么\n      Empty0\n      Drag4_Print #3 打印\n        Drag6_StringValue 你好\n      Drag5_Let #4", trees[2]);
        Assert.Contains("\nDrag12_Print 打印\n  Drag13_StringValue 你好\nDrag21_Multi 复制的语句", trees[2]);
        Assert.Contains("\n  Drag14_If 如果 那么\n", trees[2]);
        Assert.Contains("Drag4_Print #3 打印 [selected]\n", trees[3]);
        Assert.Contains("\nDrag22_If 如果 那么\n", trees[4]);
        Assert.DoesNotContain("[selected]", trees[4]);
        NoErrors();
    }

    [Fact]
    public void CtrlCopiedBlockLeavesItsParent()
    {
        // The dragged original leaves the If to its copy: moved again and undone, it goes back to free space, not into the If's slot.
        var tree = Trees(EditorRun.Run(Program + "\nkey LeftControl down\ndrag Drag4_Print 1000,200\nkey LeftControl up\ndrag Drag7_Print 1000,400\nclick UndoCom\ntree"))[0];
        Assert.Contains("Drag3_If #2 如果 那么\n      Empty0\n", tree);
        Assert.EndsWith("\nDrag7_Print 打印\n  Drag8_StringValue 你好\n", tree);
        NoErrors();
    }

    // Print, Let, Cls, Rem and End in Setup; the band selects Let and Cls.
    const string Rows = "click 基本\ndrag Print Drag2_Setup/Inserts/Insert2\ndrag Let Drag2_Setup/Inserts/Insert4\ndrag Cls Drag2_Setup/Inserts/Insert5\n" +
        "drag Rem Drag2_Setup/Inserts/Insert6\ndrag End Drag2_Setup/Inserts/Insert7\nmouse 320,580\ndown\nmouse 900,500\nup\n";

    [Fact]
    public void MoveRowsWithinOneListUndoRedo()
    {
        // Let and Cls go to the end of their own list (the last gap is Insert6 once they are out).
        var trees = Trees(EditorRun.Run(Rows + "down Drag4_Let\nmouse 800,300\npoint Drag2_Setup/Inserts/Insert6\nup\ntree\nclick UndoCom\ntree\nclick RedoCom\ntree"));
        Assert.Equal(new[] { "Setup,Print,Rem,End,Let,Cls", "Setup,Print,Let,Cls,Rem,End", "Setup,Print,Rem,End,Let,Cls" }, trees.Select(Order));
        NoErrors();
    }

    [Fact]
    public void TwoMovedSelectionsUndoApart()
    {
        // Two selections moved out within the same second make two packages; undo takes back only the second.
        var tree = Trees(EditorRun.Run(Rows + "drag Drag4_Let 1000,200\nmouse 320,580\ndown\nmouse 900,400\nup\ndrag Drag6_Rem 1000,500\nclick UndoCom\ntree"))[0];
        Assert.Equal("Setup,Print,Rem,End", Order(tree));
        Assert.Contains("\nDrag8_Multi 移动的语句", tree);
        Assert.DoesNotContain("Drag9_Multi", tree);
        NoErrors();
    }

    [Fact]
    public void ClipboardCopyCutPasteDeleteRefresh()
    {
        var start = EditorRun.NewStart();
        var output = EditorRun.Run(Program + "\n" + Band + "click CutCom\ntree\nclick ClipboardCom\ndrag Drag14_Multi Drag2_Setup/Inserts/Insert2\n" +
            "drag Drag14_Multi 900,300\nclick ExitClipboardCom\ntree\nclick UndoCom\nclick UndoCom\ntree\nclick ClipboardCom\nclick DeleteClip0\nshow ClipboardContent", start);
        var trees = Trees(output).Select(Blocks).ToArray();
        Assert.EndsWith("Drag2_Setup #1 程序开始\n", trees[0]);
        Assert.Contains("Drag2_Setup #1 程序开始\n    Drag16_If #2 如果 那么\n", trees[1]);
        Assert.Contains("Drag18_Print #3 打印\n        Drag19_StringValue 你好\n", trees[1]);
        Assert.Contains("\nDrag23_Multi 剪贴的语句", trees[1]);
        Assert.StartsWith(" 全部程序\n  Drag2_Setup #1 程序开始\nClipboardContent: (no text)", trees[2]);
        var again = EditorRun.Run("click ClipboardCom\nshow ClipboardContent", start);
        Assert.Contains("ClipboardContent: (no text)", again);
        NoErrors();
    }

    [Fact]
    public void UndoRedoMovesAndValues()
    {
        var output = EditorRun.Run(Program + "\ndrag Drag5_Let Drag3_If/Inserts/Insert4\ntype Drag6_StringValue 再见\nclick 界面\ndrag Align 900,300\n" +
            "type Drag7_Align/Dropdown 中\nclick UndoCom\nclick UndoCom\nclick UndoCom\nclick UndoCom\ntree\nclick RedoCom\nclick RedoCom\nclick RedoCom\nclick RedoCom\ntree");
        var trees = Trees(output).Select(Blocks).ToArray();
        Assert.Equal(Blocks(" 全部程序\n  Insert1\n" + Start), trees[0]);
        Assert.EndsWith("Drag5_Let #3 让 等于\n        Empty0\n        Empty1\n      Drag4_Print #4 打印\n        Drag6_StringValue 再见\nDrag7_Align 中\n", trees[1]);
        NoErrors();
    }

    [Fact]
    public void UndoRedoColourSteps()
    {
        // Each closing of the colour editor is one step; a later edit does not change an earlier one. A mistyped value
        // leaves its part of the colour unchanged.
        var output = EditorRun.Run("click 界面\ndrag Palette 900,300\nclick Drag3_Palette/ColorSample\ntype Drag3_Palette/PanelRect/InputG 7\nclick Drag3_Palette/BackRect\n" +
            "click Drag3_Palette/ColorSample\ntype Drag3_Palette/PanelRect/InputB 9\ntype Drag3_Palette/PanelRect/InputR abc\nclick Drag3_Palette/BackRect\n" +
            "tree\nclick UndoCom\nclick UndoCom\nclick RedoCom\ntree");
        Assert.EndsWith("\nDrag3_Palette 255,7,9,255\n", Trees(output)[0]);
        Assert.EndsWith("\nDrag3_Palette 255,7,255,255\n", Trees(output)[1]);
        NoErrors();
    }

    [Fact]
    public void UndoCursorAndDropCategories()
    {
        // Undo with nothing done does nothing; a new step after an undo drops the redo tail.
        var output = EditorRun.Run("click UndoCom\nclick 基本\ndrag Print 900,300\nclick UndoCom\ndrag Cls 900,200\nclick RedoCom\ntree\n" +
            // A statement is not taken by an expression slot, an expression not by a statement list, a Sub only by the world's list.
            "drag Let 900,400\ndrag Drag4_Cls Drag5_Let/Empty1\ndrag Value Drag2_Setup/Inserts/Insert2\nclick 子程序\ndrag Sub Drag2_Setup/Inserts/Insert2\n" +
            "drag Drag7_Sub Drag1_Subs/Inserts/Insert3\ntree");
        var trees = Trees(output);
        Assert.Equal(" 全部程序\n  Insert1\n  Drag2_Setup #1 程序开始\n    Insert2\n  Insert3\nDrag4_Cls 清屏\n", trees[0]);
        Assert.Contains("  Insert3\n  Drag7_Sub #2 子程序 子程序1 参数\n    Empty0\n    Insert", trees[1]);
        Assert.EndsWith("\nDrag5_Let 让 等于\n  Empty0\n  Empty1\nDrag4_Cls 清屏\nDrag6_Value 0\n", trees[1]);
        NoErrors();
    }

    [Fact]
    public void FoldLineNumbersBreakpointAndTips()
    {
        var output = EditorRun.Run(Program + "\npoint CopyCom\nshow TipText\npoint Drag3_If\npoint Drag5_Let\nshow TipText\npoint 流程\nshow TipText\n" +
            "click Drag3_If/Fold(Clone)\ntree\nclick Drag3_If/Fold(Clone)\nclick Drag4_Print right\ntree\n" + Band + "show BreakItem\nmouse 900,200\nclick right\nshow BreakItem\nmouse 1100,400\nclick\nshow BreakItem\n" +
            "mouse 900,200\nclick right\nclick DeleteItem\ntree");
        var trees = Trees(output).Select(Blocks).ToArray();
        Assert.Contains("Drag3_If #2 如果 那么 [folded]\n      Empty0\n", trees[0]);
        Assert.Contains("Drag4_Print #3 打印 [break]\n", trees[1]);
        Assert.Contains("TipText: <size=24>复制</size>", output);
        Assert.Contains("TipText: 给变量赋值", output);
        Assert.Contains("条件、循环、标签和跳转。", output);
        // Hidden, shown by the right click, hidden again by a click on the program area outside the menu.
        Assert.Contains("BreakItem: (hidden)\nText: 断点\nText: 断点\nBreakItem: (hidden)\n", output);
        Assert.Contains("Drag2_Setup #1 程序开始\n", trees[2]);
        Assert.DoesNotContain("Drag4_Print", trees[2]);
        NoErrors();
    }

    [Fact]
    public void FoldedBodyTakesNoDrops()
    {
        // A Value dropped where the folded If's Let has its second slot stays free.
        var tree = Trees(EditorRun.Run(Program + "\nclick Drag3_If/Fold(Clone)\nclick 基本\ndrag Value Drag5_Let/Empty1\nclick Drag3_If/Fold(Clone)\ntree"))[0];
        Assert.Contains("Drag5_Let #4 让 等于\n        Empty0\n        Empty1\n", tree);
        Assert.EndsWith("\nDrag7_Value 0\n", tree);
        NoErrors();
    }

    [Fact]
    public void UndoRedoInsideFoldedBody()
    {
        const string fold = "click Drag3_If/Fold(Clone)\n";
        var trees = Trees(EditorRun.Run(Program + "\ntype Drag6_StringValue 再见\ndrag Drag5_Let Drag3_If/Inserts/Insert4\n" + fold +
            "click UndoCom\nclick UndoCom\n" + fold + "tree\n" + fold + "click RedoCom\nclick RedoCom\n" + fold + "tree"));
        Assert.Equal(Blocks(" 全部程序\n  Insert1\n" + Start), Blocks(trees[0]));
        Assert.Contains("Drag5_Let #3 让 等于\n        Empty0\n        Empty1\n      Insert6\n      Drag4_Print #4 打印\n        Drag6_StringValue 再见\n", trees[1]);
        NoErrors();
    }

    [Fact]
    public void SaveOpenRoundTripAndProjectList()
    {
        var start = EditorRun.NewStart();
        var output = EditorRun.Run(Program + "\nclick 界面\ndrag Palette 900,300\nclick Drag7_Palette/ColorSample\ntype Drag7_Palette/PanelRect/InputG 7\n" +
            "click Drag7_Palette/BackRect\nclick Drag3_If/Fold(Clone)\nclick SaveCom\ntype NameInput 甲\nclick NameOK\nclick NewCom\ntree\nclick ProjectCom\n" +
            "show ProjectContent\nclick 甲\nclick SaveAsCom\ntype NameInput 乙\nclick NameOK\ntree", start);
        var trees = Trees(output);
        Assert.StartsWith(" 全部程序\n  Insert8\n  Drag9_Setup #1 程序开始\n    Insert9\n  Insert10\n", trees[0]);
        Assert.Contains("Text: 甲", output);
        Assert.Contains("Drag3_If #2 如果 那么 [folded]", trees[1]);
        Assert.Contains("\nDrag7_Palette 255,7,255,255\n", trees[1]);
        string a = File.ReadAllText(Path.Combine(start, "我的程序", "甲.hps")), b = File.ReadAllText(Path.Combine(start, "我的程序", "乙.hps"));
        Assert.Equal(a, b);
        Assert.Contains(" f:1", a);
        Assert.Contains("t:Palette", a);
        NoErrors();
    }
}
