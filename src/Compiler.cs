/*
 * Compiles a tree of DragExpression blocks rooted at DragManager.myWorld into one flat list of
 * 64-bit words, each opcode followed by its operands, for an interpreter to run. Compile first
 * calls SyntaxTest, which walks the whole tree, fills case-insensitive name tables for global
 * references, per-sub local references, stopboards and subs, and records naming and placement
 * errors; only a tree without such errors is then compiled. Compiling the root calls into the
 * per-block methods here, which return word lists that enclosing blocks concatenate, recording
 * further errors as they go. Subs and functions are compiled into a side table and appended after
 * the main code, and stopboard ids are then replaced by absolute positions. All state is static
 * and shared between these steps, so the tables SyntaxTest builds must stay as they are during
 * emission, apart from hidden loop slots added to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using December;
using UnityEngine;

public static class Compiler
{
    #region 成员
    public static int CurrentSubId = 0;
    //保存所有的引用（全局和局部）和路牌。
    private static SortedList<string, string> AllReferences = new SortedList<string, string>(StringComparer.Ordinal);
    private static SortedList<string, SortedList<string, string>> AllLocalReferences = new SortedList<string, SortedList<string, string>>();
    /// <summary>
    /// Keyed by sub path, "ú" and lowercase name, so equal names in different subs are separate
    /// entries. The value holds the first spelling, the cycle path of the block, and the declaring
    /// block of its sub, used to narrow error searches; the key's sorted position serves as the
    /// stopboard id in emitted code.
    /// </summary>
    private static SortedList<string, ValueTuple<string, string, DragExpression>> AllStopboards = new SortedList<string, ValueTuple<string, string, DragExpression>>();
    /// <summary>
    /// Maps each lowercase sub or function name to its first spelling and declaring block; the
    /// Setup block is stored under "þSetup". Subs and functions share this one name space, and
    /// ExitSub and Return use a sub's sorted position here as their placeholder operand.
    /// </summary>
    private static SortedList<string, ValueTuple<string, DragExpression>> AllSubs = new SortedList<string, ValueTuple<string, DragExpression>>();

    /// <summary>
    /// 当前产生的程序段
    /// </summary>
    public static List<long> AllProgram = new List<long>();
    /// <summary>
    /// 子程序和函数子程序的程序段，编译后追加在主程序段之后
    /// </summary>
    private static SortedDictionary<string, List<long>> AllSubPrograms = new SortedDictionary<string, List<long>>();
    /// <summary>
    /// 子程序入口记录表
    /// 键值为全小写子程序名，值为子程序在程序段中的起始位置。
    /// </summary>
    public static SortedDictionary<string, int> AllProgramEntries = new SortedDictionary<string, int>();
    /// <summary>
    /// stopboard入口记录表
    /// </summary>
    private static Dictionary<long, long> AllStopboardEntries = new Dictionary<long, long>();
    public static List<int> AllBreakpoints = new List<int>();
    /// <summary>
    /// Each entry is (kind, name, locator). For line-based kinds the locator is the block's line as
    /// text; for name clashes it is a key into AllStopboards or AllSubs, or "", which ErrorString
    /// uses to find where to search.
    /// </summary>
    public static List<ValueTuple<CompileErrorEnum, string, string>> AllErrors = new List<ValueTuple<CompileErrorEnum, string, string>>();
    public static string AllErrorsInfo = null;
    #endregion
    /// <summary>
    /// Returns true only when both the syntax check and emission recorded no errors; Result holds
    /// the error text, empty on success.
    /// </summary>
    public static bool Compile(out string Result, bool IsDebug = false)
    {
        // Set before any emission because Setup, Sub and Function read it to decide whether to
        // emit name tables for the debugger.
        DragManager.UseDebug = IsDebug;
        // SyntaxTest clears and refills all name tables; emission below resolves every reference
        // through them.
        Result = SyntaxTest();
        if (AllErrors.Count > 0)
        {
            return false;
        }
        //重置静态变量，准备编译
        AllProgram.Clear();
        AllProgramEntries.Clear();
        AllSubPrograms.Clear();
        // Debug name tables restart from index 0, so the indices that Setup, Sub and Function
        // store in BaseData and PureData words match positions in AllReferenceInfo.
        if (DragManager.UseDebug)
            DragManager.AllReferenceInfo.Clear();
        //开始编译
        AllProgram.AddRange(DragManager.myWorld.Compile());
        DragManager.UpdateBreaks();
        //追加所有子程序
        foreach (var item in AllSubPrograms)
        {
            // Finds where the Sub or Function header word sits in the fragment, stepping by Width
            // so operand and text words are never read as opcodes. For fragments made by Sub and
            // Function the header is the first word, so headerPos stays 0.
            List<long> fragment = item.Value;
            int headerPos = 0;
            for (int j = 0; j < fragment.Count; j++)
            {
                if (fragment[j] == TokenEnum.Sub || fragment[j] == TokenEnum.Function)
                {
                    headerPos = j;
                    break;
                }
                j += Width(fragment, j) - 1;
            }
            // The entry is the header's absolute position: with a 120-word main program the first
            // fragment in key order is entered at 120, and if it is 40 words long the next one is
            // entered at 160.
            AllProgramEntries.Add(item.Key, AllProgram.Count + headerPos);
            AllProgram.AddRange(item.Value);
            //清除已经编译过的子程序
            AllSubPrograms[item.Key].Clear();
        }
        AllSubPrograms.Clear();
        //宣告路牌入口
        for (int i = 0; i < AllProgram.Count; i++)
        {
            if (AllProgram[i] == TokenEnum.StopBoard)
            {
                AllStopboardEntries[AllProgram[i + 1]] = i;
            }
            i += Width(AllProgram, i) - 1;
        }

        // Second pass: each GotoStopBoard operand, emitted as a stopboard id, is replaced by the
        // absolute position found above. These operands are absolute, while Goto and JumpUnless
        // operands elsewhere are relative.
        for (int i = 0; i < AllProgram.Count; i++)
        {
            if (AllProgram[i] == TokenEnum.GotoStopBoard)
            {
                AllProgram[i + 1] = AllStopboardEntries[AllProgram[i + 1]];
            }
            i += Width(AllProgram, i) - 1;
        }
        // Rebuilt because the block compilers add errors during emission, for example Let, the For
        // variants, Break, ElseIf and expressions.
        Result = ErrorString();
        return AllErrors.Count == 0;
    }
    /// <summary>
    /// Depth-first pre-order walk: a block comes before its Slots, which come before the blocks in
    /// its InsertSlots. Being pre-order, it lets SyntaxTest register a sub before it meets the
    /// stopboards inside it.
    /// </summary>
    private static IEnumerable<DragExpression> OverRun(DragExpression src)
    {
        yield return src;

        if (src.Slots != null)
        {
            foreach (var item in src.Slots)
            {
                foreach (var i in OverRun(item))
                    yield return i;
            }
        }
        if (src.InsertSlots != null)
        {
            foreach (var item in src.InsertSlots.Slots)
            {
                foreach (var i in OverRun(item))
                    yield return i;
            }
        }
    }

    /// <summary>
    /// Same order, but yields only blocks whose TokenIndex equals ti; it still descends into every
    /// block, so matches nested under non-matching blocks are found.
    /// </summary>
    private static IEnumerable<DragExpression> OverRun(DragExpression src, long ti)
    {
        if (src.TokenIndex == ti)
            yield return src;

        if (src.Slots != null)
        {
            foreach (var item in src.Slots)
            {
                foreach (var i in OverRun(item, ti))
                    yield return i;
            }
        }
        if (src.InsertSlots != null)
        {
            foreach (var item in src.InsertSlots.Slots)
            {
                foreach (var i in OverRun(item, ti))
                    yield return i;
            }
        }
    }
    /// <summary>
    /// Variant matching either of two token kinds, used to find Sub and Function declarations
    /// together.
    /// </summary>
    private static IEnumerable<DragExpression> OverRun(DragExpression src, long ti, long ti2)
    {
        if (src.TokenIndex == ti || src.TokenIndex == ti2)
            yield return src;

        if (src.Slots != null)
        {
            foreach (var item in src.Slots)
            {
                foreach (var i in OverRun(item, ti, ti2))
                    yield return i;
            }
        }
        if (src.InsertSlots != null)
        {
            foreach (var item in src.InsertSlots.Slots)
            {
                foreach (var i in OverRun(item, ti, ti2))
                    yield return i;
            }
        }
    }


    /// <summary>
    /// Turns each recorded error into one or more message lines, in recording order. Line-based
    /// kinds print Item3 as the line; clash kinds use Item3 to look up the sub, through
    /// AllStopboards or AllSubs, whose blocks the Find methods search, and kinds recorded with an
    /// empty Item3 are searched over the whole tree. A kind with no case here adds no text.
    /// </summary>
    private static string ErrorString()
    {
        StringBuilder str = new StringBuilder();
        foreach (var error in AllErrors)
        {
            switch (error.Item1)
            {
                case CompileErrorEnum.EmptySlot:
                    str.AppendLine("第" + error.Item3 + "行：参数未设置。");
                    break;
                case CompileErrorEnum.Undeclared_Sub:
                    str.AppendLine("第" + error.Item3 + "行：调用了未声明的子程序【" + error.Item2 + "】。");
                    break;
                case CompileErrorEnum.Undeclared_Stop:
                    str.AppendLine("第" + error.Item3 + "行：跳转至未声明的路牌【" + error.Item2 + "】。");
                    break;
                case CompileErrorEnum.Namesake_Stop_Stop:
                    str.AppendLine("声明了重名的路牌【" + error.Item2 + "】。");
                    // Item3 is the stopboard's full key, and the third field of that entry is its
                    // sub's declaring block, so only that sub is searched.
                    str.AppendLine(FindStopboardName(error.Item2, AllStopboards[error.Item3].Item3));
                    break;
                case CompileErrorEnum.Namesake_Sub_Sub:
                    str.AppendLine("声明了重名的子程序【" + error.Item2 + "】。");
                    str.AppendLine(FindSubName(error.Item2));
                    break;
                case CompileErrorEnum.Namesake_Stop_Ref:
                    str.AppendLine("声明了重名的路牌和全局变量【" + error.Item2 + "】。");
                    str.AppendLine(FindStopboardName(error.Item2, AllStopboards[error.Item3].Item3));
                    str.AppendLine(FindReferenceName(error.Item2));
                    break;
                case CompileErrorEnum.Namesake_Stop_LocalRef:
                    str.AppendLine("声明了重名的路牌和局部变量【" + error.Item2 + "】。");
                    // Here Item3 is a local-reference path, taken as a key of AllSubs to get the
                    // sub block to search.
                    str.AppendLine(FindStopboardName(error.Item2, AllSubs[error.Item3].Item2));
                    str.AppendLine(FindLocalReferenceName(error.Item2, AllSubs[error.Item3].Item2));
                    break;
                case CompileErrorEnum.Namesake_Stop_Sub:
                    str.AppendLine("声明了重名的路牌和子程序【" + error.Item2 + "】。");
                    str.AppendLine(FindStopboardName(error.Item2, AllStopboards[error.Item3].Item3));
                    str.AppendLine(FindSubName(error.Item2));
                    break;
                case CompileErrorEnum.Namesake_Ref_LocalRef:
                    str.AppendLine("声明了重名的全局变量和局部变量【" + error.Item2 + "】。");
                    str.AppendLine(FindReferenceName(error.Item2));
                    str.AppendLine(FindLocalReferenceName(error.Item2, AllSubs[error.Item3].Item2));
                    break;
                case CompileErrorEnum.Namesake_Ref_Sub:
                    str.AppendLine("声明了重名的全局变量和子程序【" + error.Item2 + "】。");
                    str.AppendLine(FindReferenceName(error.Item2));
                    str.AppendLine(FindSubName(error.Item2));
                    break;
                case CompileErrorEnum.Namesake_LocalRef_Sub:
                    str.AppendLine("声明了重名的局部变量和子程序【" + error.Item2 + "】。");
                    str.AppendLine(FindLocalReferenceName(error.Item2, AllSubs[error.Item3].Item2));
                    str.AppendLine(FindSubName(error.Item2));
                    break;
                case CompileErrorEnum.Unexpected_Break:
                    str.AppendLine("第" + error.Item3 + "行：【跳出循环】必须在循环中。");
                    break;
                case CompileErrorEnum.Unexpected_Continue:
                    str.AppendLine("第" + error.Item3 + "行：【继续下一次循环】必须在循环中。");
                    break;
                case CompileErrorEnum.Unexpected_Exitsub:
                    str.AppendLine("第" + error.Item3 + "行：【返回】必须在子程序，而不是函数子程序中。");
                    break;
                case CompileErrorEnum.Unexpected_Return:
                    str.AppendLine("第" + error.Item3 + "行：【返回结果】必须在函数子程序，而不是子程序中。");
                    break;
                case CompileErrorEnum.Unreachable_Goto:
                    str.AppendLine("第" + error.Item3 + "行：无法跳转至路牌【" + error.Item2 + "】。");
                    str.AppendLine("【跳转至路牌】只能跳转至同一子程序中，位于同一循环体或外层循环体的路牌。");
                    str.AppendLine("【跳转至路牌】不能跳转至不同子程序，也不能跳转至内层循环体，或其他循环体中的路牌。");
                    break;
                case CompileErrorEnum.Let_Requires_Ref:
                    str.AppendLine("第" + error.Item3 + "行：【让…等于…】的第一个参数必须是变量，或者包含变量的集合。");
                    break;
                case CompileErrorEnum.ElseIf_Requires_If_ElseIf:
                    str.AppendLine("第" + error.Item3 + "行：【否则如果】的前一个语句必须是【如果】或者【否则如果】。");
                    break;
                case CompileErrorEnum.Else_Requires_If_ElseIf:
                    str.AppendLine("第" + error.Item3 + "行：【否则】的前一个语句必须是【如果】或者【否则如果】。");
                    break;
                case CompileErrorEnum.For_Requires_Ref:
                    str.AppendLine("第" + error.Item3 + "行：计数循环的第一个参数必须是变量。");
                    break;
                case CompileErrorEnum.Action_Requires_Sub:
                    str.AppendLine("第" + error.Item3 + "行：必须调用一个子程序。");
                    break;
                case CompileErrorEnum.Func_Requires_Function:
                    str.AppendLine("第" + error.Item3 + "行：必须调用一个函数子程序。");
                    break;
                case CompileErrorEnum.Local_Network_Address_NotReady:
                    str.AppendLine("第" + error.Item3 + "行：请稍等再运行程序，正在获取网络地址。");
                    break;
                case CompileErrorEnum.Param_Requires_RegularLocalRef:
                    str.AppendLine("第" + error.Item3 + "行：子程序的参数必须只包含局部变量引用。");
                    break;
                case CompileErrorEnum.Express_Error:
                    str.AppendLine("第" + error.Item3 + "行：表达式有错误：" + error.Item2);
                    break;
            }
        }

        return str.ToString();
    }
    /// <summary>
    /// Rebuilds all name tables from the tree and returns the error text, leaving the errors in
    /// AllErrors. The first pass registers names in tree order and rewrites each name block to its
    /// first spelling; the second checks each jump against the stopboards; the final loops compare
    /// the name spaces so that no name is used by two of stopboards, globals, locals and subs.
    /// </summary>
    internal static string SyntaxTest()
    {
        if (AllErrors == null) AllErrors = new List<ValueTuple<CompileErrorEnum, string, string>>();
        AllErrors.Clear();
        if (AllReferences == null) AllReferences = new SortedList<string, string>(StringComparer.Ordinal);
        AllReferences.Clear();
        AllLocalReferences.Clear();
        AllStopboards.Clear();
        AllSubs.Clear();
        AllSubPrograms.Clear();
        AllStopboardEntries.Clear();
        // Runs one full enumeration of the tree and drops the result, before the pass that edits
        // blocks.
        OverRun(DragManager.myWorld).ToList();
        // True only while the first pass writes names back into blocks and their input fields;
        // reset before the jump checks.
        DragExpression.AmSilence = true;
        foreach (var de in OverRun(DragManager.myWorld))
        {
            // A Header block left in the tree is reported as an unset parameter on its line.
            if (de.TokenIndex == TokenEnum.Header)
            {
                AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.EmptySlot, "", de.Line.ToString()));
            }
            if (de.TokenIndex == TokenEnum.Setup)
            {
                // The key is fixed, so Add throws if a second Setup block is found.
                AllSubs.Add("þSetup", new ValueTuple<string, DragExpression>("þSetup", de));
            }
            if (de.TokenIndex == TokenEnum.Reference)
            {
                // The first spelling seen wins: if "Score" is met before "SCORE", both blocks are
                // rewritten to show "Score" and share the key "score".
                string raw = de.Content.AsString;
                string key = raw.ToLower();
                if (!AllReferences.ContainsKey(key))
                {
                    AllReferences.Add(key, raw);
                }
                de.Content = new MString(AllReferences[key]);
                de.ContentInput.text = AllReferences[key];
            }
            if (de.TokenIndex == TokenEnum.RefLocal)
            {
                // Locals are folded the same way but per sub, so two subs may each have a local of
                // the same name without a clash.
                string path = de.SubPath();
                string raw = de.Content.AsString;
                string key = raw.ToLower();
                if (!AllLocalReferences.ContainsKey(path))
                {
                    AllLocalReferences.Add(path, new SortedList<string, string>(StringComparer.Ordinal));
                }
                if (!AllLocalReferences[path].ContainsKey(key))
                {
                    AllLocalReferences[path].Add(key, raw);
                }
                de.Content = new MString(AllLocalReferences[path][key]);
                de.ContentInput.text = AllLocalReferences[path][key];
            }
            if (de.TokenIndex == TokenEnum.StopBoard)
            {
                string path = de.SubPath();
                // raw是路牌原来的名字
                string raw = de.Content != null ? de.Content.AsString : "";
                string key = raw.ToLower();
                // The cycle path is stored with the stopboard for the reachability test in the
                // second pass.
                string cyc = de.CyclePath();

                // AllSubs[path] must already hold the enclosing sub, which the pre-order walk
                // provides for stopboards inside a registered sub. A duplicate in the same sub
                // keeps the first entry and records the full key so ErrorString can find that sub.
                string path_key = path + "ú" + key;
                if (!AllStopboards.ContainsKey(path_key)) AllStopboards.Add(path_key, new ValueTuple<string, string, DragExpression>(raw, cyc, AllSubs[path].Item2));
                else AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Namesake_Stop_Stop, key, path_key));

                de.Content = new MString(AllStopboards[path_key].Item1);
                de.ContentInput.text = AllStopboards[path_key].Item1;
            }
            // ExitSub belongs in subs and ReturnValue in functions; either one in the wrong kind
            // is an error on its line.
            if (de.TokenIndex == TokenEnum.ExitSub && de.WithinFunc())
            {
                AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Unexpected_Exitsub, "", de.Line.ToString()));
            }
            if (de.TokenIndex == TokenEnum.ReturnValue && de.WithinSub())
            {
                AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Unexpected_Return, "", de.Line.ToString()));
            }
            // Subs and functions share keys, so a sub and a function of the same name clash; the
            // duplicate carries an empty locator, making FindSubName search the whole tree.
            if (de.TokenIndex == TokenEnum.Sub || de.TokenIndex == TokenEnum.Function)
            {
                string raw = de.Content.AsString;
                string key = raw.ToLower();
                if (!AllSubs.ContainsKey(key)) AllSubs.Add(key, new ValueTuple<string, DragExpression>(raw, de));
                else AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Namesake_Sub_Sub, key, ""));

                de.Content = new MString(AllSubs[key].Item1);
                de.ContentInput.text = AllSubs[key].Item1;
            }
            // AddressLocal blocks are errors while DragManager.AddressIsReady is false, so the
            // same tree may pass on a later compile.
            if (de.TokenIndex == TokenEnum.AddressLocal && !DragManager.AddressIsReady)
            {
                AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Local_Network_Address_NotReady, "", de.Line.ToString()));
            }
        }
        DragExpression.AmSilence = false;
        foreach (DragExpression de in OverRun(DragManager.myWorld))
        {
            // Redirect and GotoStopBoard blocks are checked the same way. The name match runs over
            // stopboards of every sub, lowercasing both sides.
            if (de.TokenIndex == TokenEnum.Redirect || de.TokenIndex == TokenEnum.GotoStopBoard)
            {
                string cyc = de.CyclePath();
                string sm = de.Content.AsString.ToLower();
                bool anystop = false;
                // The Where lambda sets anystop as a side effect whenever any name matches. It
                // runs lazily inside Any, which stops at the first reachable match. A goto is
                // reachable only when its cycle path (innermost loop first) ends with the
                // stopboard's cycle path, meaning the same or an outer loop. When nothing is reachable, anystop tells
                // "undeclared" apart from "unreachable".
                if (!AllStopboards.Values.Where(v => { bool same = v.Item1.ToLower() == sm; if (same) anystop = true; return same; })
                    .Any(v => { return cyc.EndsWith(v.Item2); }))
                {
                    if (!anystop) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Undeclared_Stop, sm, de.Line.ToString()));
                    else if (anystop) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Unreachable_Goto, sm, de.Line.ToString()));
                }
            }
        }
        // Cross-checks stopboard names. Clashes with globals and subs record the stopboard key as
        // locator; clashes with locals record the local table's path instead, which is what
        // ErrorString expects for each kind. The local check covers the tables of every sub.
        foreach (var sl in AllStopboards)
        {
            string key = sl.Value.Item1.ToLower();
            if (AllReferences.ContainsKey(key)) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Namesake_Stop_Ref, key, sl.Key));
            foreach (string path in AllLocalReferences.Keys)
            {
                if (AllLocalReferences[path].ContainsKey(key)) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Namesake_Stop_LocalRef, key, path));
            }
            if (AllSubs.ContainsKey(key)) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Namesake_Stop_Sub, key, sl.Key));
        }
        // Each global name is compared with each sub's locals and with sub names.
        foreach (var rk in AllReferences.Keys)
        {
            foreach (string path in AllLocalReferences.Keys)
            {
                if (AllLocalReferences[path].ContainsKey(rk)) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Namesake_Ref_LocalRef, rk, path));
            }
            if (AllSubs.ContainsKey(rk)) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Namesake_Ref_Sub, rk, ""));
        }
        // Sub names against every sub's locals; with the loops above, each of the six pairs among
        // the four name spaces is checked.
        foreach (string subKey in AllSubs.Keys)
        {
            foreach (string path in AllLocalReferences.Keys)
            {
                if (AllLocalReferences[path].ContainsKey(subKey)) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Namesake_LocalRef_Sub, subKey, path));
            }
        }
        return ErrorString();
    }

    #region 错误查询
    public static string FindReferenceName(string rn)
    {
        var str = new StringBuilder();
        str.Append("全局变量【" + rn + "】在第");
        int lastLine = -1;
        int listed = 0;
        foreach (DragExpression sl in OverRun(DragManager.myWorld, TokenEnum.Reference))
        {
            if (sl.Line != lastLine && sl.Content.AsString.ToLower() == rn)
            {
                // At most six line numbers are listed, then "等" is added. Repeated entries on the
                // same line are counted once, through the check against lastLine.
                if (listed > 5)
                {
                    str.Append("等");
                    break;
                }
                if (listed > 0) str.Append("、");
                str.Append(sl.Line);
                lastLine = sl.Line;
                listed++;
            }
        }
        if (listed > 0)
        {
            str.Append("行出现过。");
            return str.ToString();
        }
        return "";
    }
    /// <summary>
    /// Same listing for local reference blocks, searching only the blocks under subde.
    /// </summary>
    public static string FindLocalReferenceName(string rn, DragExpression subde)
    {
        var str = new StringBuilder();
        str.Append("局部变量【" + rn + "】在第");
        int lastLine = -1;
        int listed = 0;
        foreach (DragExpression sl in OverRun(subde, TokenEnum.RefLocal))
        {
            if (sl.Line != lastLine && sl.Content.AsString.ToLower() == rn)
            {
                if (listed > 5)
                {
                    str.Append("等");
                    break;
                }
                if (listed > 0) str.Append("、");
                str.Append(sl.Line);
                lastLine = sl.Line;
                listed++;
            }
        }
        if (listed > 0)
        {
            str.Append("行出现过。");
            return str.ToString();
        }
        return "";
    }
    /// <summary>
    /// Same listing for stopboards under subde.
    /// </summary>
    public static string FindStopboardName(string rn, DragExpression subde)
    {
        var str = new StringBuilder();
        str.Append("路牌【" + rn + "】在第");
        int lastLine = -1;
        int listed = 0;
        foreach (DragExpression sl in OverRun(subde, TokenEnum.StopBoard))
        {
            if (sl.Line != lastLine && sl.Content.AsString.ToLower() == rn)
            {
                if (listed > 5)
                {
                    str.Append("等");
                    break;
                }
                if (listed > 0) str.Append("、");
                str.Append(sl.Line);
                lastLine = sl.Line;
                listed++;
            }
        }
        if (listed > 0)
        {
            str.Append("行出现过。");
            return str.ToString();
        }
        return "";
    }
    /// <summary>
    /// Same listing for Sub and Function declarations over the whole tree.
    /// </summary>
    public static string FindSubName(string rn)
    {
        var str = new StringBuilder();
        str.Append("子程序【" + rn + "】在第");
        int lastLine = -1;
        int listed = 0;
        foreach (DragExpression sl in OverRun(DragManager.myWorld, TokenEnum.Sub, TokenEnum.Function))
        {
            if (sl.Line != lastLine && sl.Content.AsString.ToLower() == rn)
            {
                if (listed > 5)
                {
                    str.Append("等");
                    break;
                }
                if (listed > 0) str.Append("、");
                str.Append(sl.Line);
                lastLine = sl.Line;
                listed++;
            }
        }
        if (listed > 0)
        {
            str.Append("行出现过。");
            return str.ToString();
        }
        return "";
    }
    #endregion

    #region Compiler
    /// <summary>
    /// True only for a single global or local reference; the For variants require this of their
    /// loop variable.
    /// </summary>
    public static bool IsOneReference(DragExpression de)
    {
        switch (de.TokenIndex)
        {
            case TokenEnum.Reference:
            case TokenEnum.RefLocal:
                return true;
            default:
                return false;
        }
    }
    /// <summary>
    /// Decides whether a block may be the target of Let. Plain references, group items, Any,
    /// AnyItem and the ArgTuple kinds qualify; groups and tuples qualify when at least one member
    /// does, checked recursively, and a group with no inserted blocks does not.
    /// </summary>
    public static bool IsReference(DragExpression de)
    {
        switch (de.TokenIndex)
        {
            case TokenEnum.Reference:
            case TokenEnum.RefLocal:
            case TokenEnum.GroupItem:
            case TokenEnum.Any:
            case TokenEnum.AnyItem:
            case TokenEnum.ArgTuple2:
            case TokenEnum.ArgTuple3:
            case TokenEnum.ArgTupleMore:
                return true;
            case TokenEnum.Group:
                if (de.InsertSlots != null && de.InsertSlots.Slots != null)
                {
                    return de.InsertSlots.Slots.Exists(d => IsReference(d));
                }
                return false;
            case TokenEnum.Tuple2:
                if (IsReference(de.Slots[0]))
                    return true;
                return IsReference(de.Slots[1]);
            case TokenEnum.Tuple3:
                if (IsReference(de.Slots[0]))
                    return true;
                if (IsReference(de.Slots[1]))
                    return true;
                return IsReference(de.Slots[2]);
            case TokenEnum.TupleMore:
                if (IsReference(de.Slots[0]))
                    return true;
                if (IsReference(de.Slots[1]))
                    return true;
                if (IsReference(de.Slots[2]))
                    return true;
                return IsReference(de.Slots[3]);
            default:
                return false;
        }
    }
    /// <summary>
    /// Decides whether a block may stand as a sub or function parameter. Texts, numbers and local
    /// references qualify; a group or tuple qualifies only when every member does, so a group with
    /// no inserted blocks qualifies, and one global reference anywhere makes the whole fail.
    /// </summary>
    public static bool IsRegularLocalReference(DragExpression de)
    {
        switch (de.TokenIndex)
        {
            case TokenEnum.String:
            case TokenEnum.Number:
            case TokenEnum.RefLocal:
                return true;
            case TokenEnum.Group:
                if (de.InsertSlots != null && de.InsertSlots.Slots != null)
                    return de.InsertSlots.Slots.All(d => IsRegularLocalReference(d));
                return true;
            case TokenEnum.Tuple2:
                return IsRegularLocalReference(de.Slots[0]) && IsRegularLocalReference(de.Slots[1]);
            case TokenEnum.Tuple3:
                return IsRegularLocalReference(de.Slots[0]) && IsRegularLocalReference(de.Slots[1]) && IsRegularLocalReference(de.Slots[2]);
            case TokenEnum.TupleMore:
                return IsRegularLocalReference(de.Slots[0]) && IsRegularLocalReference(de.Slots[1]) && IsRegularLocalReference(de.Slots[2]) && IsRegularLocalReference(de.Slots[3]);
            default:
                return false;
        }
    }
    /// <summary>
    /// Emits the block's own token followed by the code of each inserted block, with no length word
    /// between them.
    /// </summary>
    public static List<long> Subs(DragExpression de)
    {
        List<long> ret = new List<long>();
        ret.Add(de.TokenIndex);
        if (de.InsertSlots != null)
        {

            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        return ret;
    }
    public static List<long> StringValue(DragExpression de)
    {
        return StringValue2(de.Content.AsString);
    }
    /// <summary>
    /// Decodes backslashes before encoding: a doubled backslash becomes one literal backslash and a
    /// single one becomes a newline, with þ as a temporary marker so the two rules do not
    /// interfere. Input a\b gives "a", newline, "b"; input a\\b gives a\b. The result is PushS, the
    /// word count n, then n encoded words, the layout Width expects for PushS.
    /// </summary>
    public static List<long> StringValue2(string content)
    {
        string text = content.Replace("\\\\", "þ")
            .Replace("\\", "\n")
            .Replace("þ", "\\");
        List<long> ret = new List<long>();
        Number64[] data = Number64.EncodeUnicode(text);
        ret.Add(TokenEnum.PushS);
        ret.Add(data.Length);
        ret.AddRange(data.Select(p => p.InternalData));
        return ret;
    }
    public static List<long> Value(DragExpression de)
    {
        return Value2(de.Content.AsNumber);
    }
    /// <summary>
    /// A number literal is two words: PushN and the raw internal form of the Number64.
    /// </summary>
    public static List<long> Value2(Number64 content)
    {
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.PushN);
        ret.Add(content.InternalData);
        return ret;
    }
    public static List<long> Reference(DragExpression de)
    {
        return Reference2(de.Content.AsString);
    }
    /// <summary>
    /// The operand is the name's position in the sorted global table, so every block with that name
    /// compiles to the same operand within one compile.
    /// </summary>
    public static List<long> Reference2(string content)
    {
        string key = content.ToLower();
        long index = AllReferences.IndexOfKey(key);
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.PushR);
        ret.Add(index);
        return ret;
    }
    public static List<long> LocalReference(DragExpression de)
    {
        return LocalReference2(de.Content.AsString, de.SubPath());
    }
    /// <summary>
    /// PushU takes the name's position in the local table of the given sub path, so the same name
    /// in two subs can map to different slots.
    /// </summary>
    public static List<long> LocalReference2(string content, string path)
    {
        string key = content.ToLower();
        long index = AllLocalReferences[path].IndexOfKey(key);
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.PushU);
        ret.Add(index);
        return ret;
    }
    /// <summary>
    /// With an inserted slot list each item's code is emitted in order, then MakeG with the item
    /// count; an empty list gives MakeG 0. A group without a slot list compiles to the single word
    /// PushG.
    /// </summary>
    public static List<long> Group(DragExpression de)
    {
        List<long> ret = new List<long>();

        if (de.InsertSlots != null && de.InsertSlots.Slots != null)
        {
            foreach (DragExpression items in de.InsertSlots.Slots)
            {
                ret.AddRange(items.Compile());
            }
            ret.Add(TokenEnum.MakeG);
            ret.Add(de.InsertSlots.SlotCount);
        }
        else
        {
            ret.Add(TokenEnum.PushG);
        }

        return ret;
    }
    /// <summary>
    /// Both slots are compiled in order and Index comes after them, so both values are computed
    /// before it runs.
    /// </summary>
    public static List<long> GroupItem(DragExpression de)
    {
        List<long> ret = new List<long>();
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[1].Compile());
        ret.Add(TokenEnum.Index);
        return ret;
    }
    /// <summary>
    /// Postfix form: each member's code, then T2, or T3 for three members.
    /// </summary>
    public static List<long> Tuple2(DragExpression de)
    {
        List<long> ret = new List<long>();
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[1].Compile());
        ret.Add(TokenEnum.T2);
        return ret;
    }
    public static List<long> Tuple3(DragExpression de)
    {
        List<long> ret = new List<long>();
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[1].Compile());
        ret.AddRange(de.Slots[2].Compile());
        ret.Add(TokenEnum.T3);
        return ret;
    }

    //专项

    public static List<long> Let(DragExpression de)
    {
        // The error is recorded but code is still emitted, so one compile reports every faulty
        // block rather than stopping at the first.
        if (!IsReference(de.Slots[0]))
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Let_Requires_Ref, "", de.Line.ToString()));
        }
        var ret = new List<long>();
        // The value is compiled before the target and Assign comes last; the For variants and
        // hidden counters use this same order.
        ret.AddRange(de.Slots[1].Compile());
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        return ret;
    }
    /// <summary>
    /// Compiles an If together with the ElseIf and Else blocks that follow it as peers; ElseIf and
    /// Else emit nothing themselves, so the chain's code comes only from here. Each clause is its
    /// condition, JumpUnless to the next clause, its body and a Goto to the end of the chain,
    /// except that an Else has no condition and no Goto.
    /// </summary>
    public static List<long> If(DragExpression de)
    {
        List<long> ret = new List<long>();
        // Positions of the Goto words to patch to the chain's end once its length is known; the
        // last entry is never patched.
        List<int> dropOffFromTail = new List<int>();
        bool haselse = false;
        // 先计算条件
        ret.AddRange(de.Slots[0].Compile());
        // trueTable工作区 += 2
        int ifskip = ret.Count;
        // The operand counts from the word after it: with a 3-word condition and a 4-word body,
        // JumpUnless sits at 3, the body at 5 to 8, the Goto at 9 and 10, and the operand becomes
        // 11 - 3 - 2 = 6, landing on 11, the next clause.
        ret.Add(TokenEnum.JumpUnless);
        ret.Add(0);

        // 展开in1
        if (de.InsertSlots != null)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        dropOffFromTail.Add(ret.Count);
        ret.Add(TokenEnum.Goto);
        ret.Add(0);

        //记录有多少Jump，稍后再补
        ret[ifskip + 1] = ret.Count - ifskip - 2;
        // Consumes peers while they are ElseIf; afterwards de is the first peer that is not, or
        // the last block of the chain if nothing follows.
        while (true)
        {
            if (de.NextPeer() == null)
            {
                break;
            }
            de = de.NextPeer();
            if (de.TokenIndex != TokenEnum.ElseIf)
            {
                break;
            }
            ret.AddRange(de.Slots[0].Compile());
            ifskip = ret.Count;
            ret.Add(TokenEnum.JumpUnless);
            ret.Add(0);
            if (de.InsertSlots != null && de.InsertSlots.SlotCount > 0)
            {
                for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                    ret.AddRange(de.InsertSlots[i].Compile());
            }
            dropOffFromTail.Add(ret.Count);
            ret.Add(TokenEnum.Goto);
            ret.Add(0);
            ret[ifskip + 1] = ret.Count - ifskip - 2;
        }
        // An Else body needs no Goto since it already ends at the chain's end; its entry in
        // dropOffFromTail only marks that end and is skipped by the patch loop.
        if (de.TokenIndex == TokenEnum.Else)
        {
            if (de.InsertSlots != null && de.InsertSlots.SlotCount > 0)
            {
                for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                    ret.AddRange(de.InsertSlots[i].Compile());
            }
            dropOffFromTail.Add(ret.Count);
            haselse = true;
        }

        // Without Else the final Goto would jump zero words, so it is removed, and the last
        // JumpUnless, which pointed past it, is shortened by 2 to land on the new end.
        if (!haselse)
        {
            ret.RemoveAt(ret.Count - 1);
            ret.RemoveAt(ret.Count - 1);
            ret[ifskip + 1] = ret.Count - ifskip - 2;
        }
        // Every recorded Goto except the last entry is patched to the end; in the case without
        // Else that last entry is the Goto just removed.
        for (int i = 0; i < dropOffFromTail.Count - 1; i++)
            ret[dropOffFromTail[i] + 1] = ret.Count - dropOffFromTail[i] - 2;
        return ret;
    }
    public static List<long> ElseIf(DragExpression de)
    {
        // Finds the nearest earlier sibling that is not a Rem block; it must be If or ElseIf, and
        // having none is an error too. Nothing is emitted because If emits the whole chain.
        switch (de.Parent.InsertSlots.Slots.TakeWhile(p => p != de).LastOrDefault(p => p.TokenIndex != TokenEnum.Rem)?.TokenIndex)
        {
            case TokenEnum.ElseIf:
            case TokenEnum.If:
                break;
            default:
                AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.ElseIf_Requires_If_ElseIf, "", de.Line.ToString()));
                break;
        }
        return new List<long>();
    }
    public static List<long> Else(DragExpression de)
    {
        // Same placement rule for Else.
        switch (de.Parent.InsertSlots.Slots.TakeWhile(p => p != de).LastOrDefault(p => p.TokenIndex != TokenEnum.Rem)?.TokenIndex)
        {
            case TokenEnum.ElseIf:
            case TokenEnum.If:
                break;
            default:
                AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Else_Requires_If_ElseIf, "", de.Line.ToString()));
                break;
        }
        return new List<long>();
    }
    /// <summary>
    /// 替换break和continue
    /// </summary>
    /// <param name="src">要替换的程序段</param>
    /// <param name="br">break跳转到的位置</param>
    /// <param name="cont">continue跳转到的位置</param>
    private static void ReplaceBreakContinue(List<long> src, int br, int cont)
    {
        // Offsets are relative to the word after the operand: a Break at 10 with br 30 gets 30 -
        // 10 - 2 = 18. Each loop calls this on its own code after compiling its body, so an inner
        // loop's breaks are already Gotos when the outer loop scans, and each placeholder binds to
        // its innermost loop.
        for (int i = 0; i < src.Count; i++)
        {
            if (src[i] == TokenEnum.Break)
            {
                src[i] = TokenEnum.Goto;
                src[i + 1] = br - i - 2;
            }
            else if (src[i] == TokenEnum.Continue)
            {
                src[i] = TokenEnum.Goto;
                src[i + 1] = cont - i - 2;
            }
            i += Width(src, i) - 1;
        }
    }
    /// <summary>
    /// Words the opcode at i takes with its operands: a text's count and data words, the one operand
    /// of IsParamed kinds and of the placeholders Break, Continue, ExitSub and Return, or none.
    /// </summary>
    private static int Width(List<long> p, int i)
    {
        long t = p[i];
        // A text takes its count plus two words, PushS and the count before the data, so a 3-word
        // text is 5 wide.
        if (t == TokenEnum.PushS) return (int)p[i + 1] + 2;
        return TokenEnum.IsParamed(t) || t == TokenEnum.Break || t == TokenEnum.Continue || t == TokenEnum.ExitSub || t == TokenEnum.ReturnValue ? 2 : 1;
    }

    /// <summary>
    /// Counter loop with a free condition: Slots[1] is assigned to Slots[0], then Slots[2] alone is
    /// evaluated each round as the condition, the body runs, and Slots[3] is added to the variable.
    /// Continue jumps to that step and Break past the loop.
    /// </summary>
    public static List<long> For(DragExpression de)
    {
        if (!IsOneReference(de.Slots[0]))
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.For_Requires_Ref, "", de.Line.ToString()));
        }
        List<long> ret = new List<long>();
        // 赋初值
        ret.AddRange(de.Slots[1].Compile());
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        int judgeIdx = ret.Count;
        // 判TO条件
        ret.AddRange(de.Slots[2].Compile());
        // 离体到达 += 2
        int unlessIdx = ret.Count;
        ret.Add(TokenEnum.JumpUnless);
        ret.Add(0);
        // 记录体 += N
        // 展开InsertSlot
        if (de.InsertSlots != null)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        int stepLoc = ret.Count;
        // 执行STEP
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[3].Compile());
        ret.Add(TokenEnum.Plus);
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        // 跳转至判断
        ret.Add(TokenEnum.Goto);
        // At this point ret.Count is the index of the operand word itself, so the target is that
        // index + 1 + operand = judgeIdx: with judgeIdx 5 and the operand at 21, the operand is
        // -17 and the jump lands on 5.
        ret.Add(judgeIdx - ret.Count - 1);
        // 离体
        //确定离体地点
        ret[unlessIdx + 1] = (ret.Count - unlessIdx - 2);
        ReplaceBreakContinue(ret, ret.Count, stepLoc);
        return ret;
    }
    /// <summary>
    /// Like For, but the condition is Slots[0] &lt;= Slots[2] and the step is always 1: from 1 to 3
    /// the body runs with 1, 2 and 3.
    /// </summary>
    public static List<long> ForBasic(DragExpression de)
    {
        if (!IsOneReference(de.Slots[0]))
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.For_Requires_Ref, "", de.Line.ToString()));
        }
        List<long> ret = new List<long>();
        // 赋初值
        ret.AddRange(de.Slots[1].Compile());
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        int judgeIdx = ret.Count;
        // 判TO条件
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[2].Compile());
        ret.Add(TokenEnum.LessEq);

        // 离体到达 += 2
        int unlessIdx = ret.Count;
        ret.Add(TokenEnum.JumpUnless);
        ret.Add(0);
        // 记录体 += N
        // 展开InsertSlot
        if (de.InsertSlots != null)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }

        // 执行STEP
        int stepLoc = ret.Count;
        ret.AddRange(de.Slots[0].Compile());
        // 步进单位是1
        ret.Add(TokenEnum.PushN);
        ret.Add(Number64.One.InternalData);
        ret.Add(TokenEnum.Plus);
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        // 跳转至判断
        ret.Add(TokenEnum.Goto);
        ret.Add(judgeIdx - ret.Count - 1);
        // 离体
        //确定离体地点
        ret[unlessIdx + 1] = (ret.Count - unlessIdx - 2);
        ReplaceBreakContinue(ret, ret.Count, stepLoc);
        return ret;
    }
    /// <summary>
    /// As ForBasic with a strict Less test, so 0 to 3 runs with 0, 1 and 2, and equal bounds run no
    /// round.
    /// </summary>
    public static List<long> ForRange(DragExpression de)
    {
        if (!IsOneReference(de.Slots[0]))
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.For_Requires_Ref, "", de.Line.ToString()));
        }
        List<long> ret = new List<long>();
        // 赋初值
        ret.AddRange(de.Slots[1].Compile());
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        int judgeIdx = ret.Count;
        // 判TO条件
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[2].Compile());
        ret.Add(TokenEnum.Less);

        // 离体到达 += 2
        int unlessIdx = ret.Count;
        ret.Add(TokenEnum.JumpUnless);
        ret.Add(0);
        // 记录体 += N
        // 展开InsertSlot
        if (de.InsertSlots != null)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        // 执行STEP
        int stepLoc = ret.Count;
        ret.AddRange(de.Slots[0].Compile());
        // 步进单位是1
        ret.Add(TokenEnum.PushN);
        ret.Add(Number64.One.InternalData);
        ret.Add(TokenEnum.Plus);
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        // 跳转至判断
        ret.Add(TokenEnum.Goto);
        ret.Add(judgeIdx - ret.Count - 1);
        // 离体
        //确定离体地点
        ret[unlessIdx + 1] = (ret.Count - unlessIdx - 2);
        ReplaceBreakContinue(ret, ret.Count, stepLoc);
        return ret;
    }
    /// <summary>
    /// Repeats the body the number of times given by Slots[0], counting a hidden local down by 1
    /// while it is greater than 0; a count of 0 or less runs no round.
    /// </summary>
    public static List<long> ForCount(DragExpression de)
    {
        List<long> ret = new List<long>();

        //声明计数器
        string path = de.SubPath();
        if (!AllLocalReferences.ContainsKey(path))
        {
            AllLocalReferences.Add(path, new SortedList<string, string>(StringComparer.Ordinal));
        }
        string acc = string.Format("\uFFFF{0}", AllLocalReferences[path].Count);
        long accInt = AllLocalReferences[path].Count;
        AllLocalReferences[path].Add(acc, acc);
        // 赋初值
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Assign);
        int judgeIdx = ret.Count;
        // 判TO条件
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.PushN);
        ret.Add(0);
        ret.Add(TokenEnum.Greater);

        // 离体到达 += 2
        int unlessIdx = ret.Count;
        ret.Add(TokenEnum.JumpUnless);
        ret.Add(0);
        // 记录体 += N
        // 展开InsertSlot
        if (de.InsertSlots != null && de.InsertSlots.SlotCount > 0)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        // 执行STEP
        int stepLoc = ret.Count;
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.PushN);
        ret.Add(Number64.One.InternalData);
        ret.Add(TokenEnum.Minus);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Assign);
        // 跳转至判断
        ret.Add(TokenEnum.Goto);
        ret.Add(judgeIdx - ret.Count - 1);
        // 离体
        //确定离体地点
        ret[unlessIdx + 1] = (ret.Count - unlessIdx - 2);
        ReplaceBreakContinue(ret, ret.Count, stepLoc);
        return ret;
    }
    /// <summary>
    /// Walks a group: the group from Slots[0] is evaluated once into a hidden slot, a second hidden
    /// counter starts at 0, and while the group's count is greater than the counter, the item at
    /// that position is assigned to Slots[1] before the body runs. A group of three items gives
    /// rounds at positions 0, 1 and 2.
    /// </summary>
    public static List<long> ForEach(DragExpression de)
    {
        if (!IsOneReference(de.Slots[1]))
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.For_Requires_Ref, "", de.Line.ToString()));
        }
        List<long> ret = new List<long>();
        // 声明元素组
        string path = de.SubPath();
        if (!AllLocalReferences.ContainsKey(path))
        {
            AllLocalReferences.Add(path, new SortedList<string, string>(StringComparer.Ordinal));
        }
        // Two consecutive hidden slots: with a table of size 4, the counter takes slot 4 and the
        // group slot 5.
        string acc = string.Format("\uFFFF{0}", AllLocalReferences[path].Count);
        string grp = string.Format("\uFFFF{0}", AllLocalReferences[path].Count + 1);
        long accInt = AllLocalReferences[path].Count;
        long grpInt = AllLocalReferences[path].Count + 1;
        AllLocalReferences[path].Add(acc, acc);
        AllLocalReferences[path].Add(grp, grp);
        // 赋初值
        //虽然可读性挺差的，不编译就不知道是赋什么的，但是功能上整合了initial和counter
        ret.Add(TokenEnum.PushN);
        ret.Add(0);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Assign);
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.RefLocal);
        ret.Add(grpInt);
        ret.Add(TokenEnum.Assign);
        int judgeIdx = ret.Count;
        // 判TO条件

        ret.Add(TokenEnum.RefLocal);
        ret.Add(grpInt);
        ret.Add(TokenEnum.CountG);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Greater);

        // 离体到达 += 2
        int unlessIdx = ret.Count;
        ret.Add(TokenEnum.JumpUnless);
        ret.Add(0);
        //获取Group的用计数器获取某项
        ret.Add(TokenEnum.RefLocal);
        ret.Add(grpInt);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Index);
        // 记录体 += N
        // 赋值到目标
        ret.AddRange(de.Slots[1].Compile());
        ret.Add(TokenEnum.Assign);
        // 展开InsertSlot
        if (de.InsertSlots != null)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        // 执行STEP
        int stepLoc = ret.Count;
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.PushN);
        // 步进单位是1
        ret.Add(Number64.One.InternalData);
        ret.Add(TokenEnum.Plus);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Assign);
        // 跳转至判断
        ret.Add(TokenEnum.Goto);
        ret.Add(judgeIdx - ret.Count - 1);
        // 离体
        //确定离体地点
        ret[unlessIdx + 1] = (ret.Count - unlessIdx - 2);
        ReplaceBreakContinue(ret, ret.Count, stepLoc);

        return ret;
    }
    /// <summary>
    /// Each round evaluates the condition and then emits Delay, with no JumpUnless; Break
    /// placeholders go to the end and Continue goes back to the condition at word 0.
    /// </summary>
    public static List<long> WhileDelay(DragExpression de)
    {
        var ret = new List<long>();
        // 判TO条件
        int judgeIdx = ret.Count;
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Delay);
        // 记录体 += N
        // 展开InsertSlot
        if (de.InsertSlots != null && de.InsertSlots.SlotCount > 0)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        // 跳转至判断
        ret.Add(TokenEnum.Goto);
        // ret.Count is the index of this operand, so -Count-1 lands on word 0, the condition.
        ret.Add(-ret.Count-1);
        // 离体
        //确定离体地点
        ReplaceBreakContinue(ret, ret.Count, judgeIdx);
        return ret;
    }
    /// <summary>
    /// Pre-tested loop: condition at 0, JumpUnless past the loop, body, then a Goto back to 0;
    /// Continue re-tests the condition.
    /// </summary>
    public static List<long> While(DragExpression de)
    {
        List<long> ret = new List<long>();
        int unlessIdx = 0;
        // 判TO条件
        int judgeIdx = ret.Count;
        ret.AddRange(de.Slots[0].Compile());
        unlessIdx = ret.Count;
        ret.Add(TokenEnum.JumpUnless);
        ret.Add(0);
        // 记录体 += N
        // 展开InsertSlot
        if (de.InsertSlots != null && de.InsertSlots.SlotCount > 0)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        // 跳转至判断
        ret.Add(TokenEnum.Goto);
        ret.Add(-ret.Count-1);
        // 离体
        //确定离体地点
        ret[unlessIdx + 1] = (ret.Count - unlessIdx - 2);
        ReplaceBreakContinue(ret, ret.Count, judgeIdx);
        return ret;
    }
    /// <summary>
    /// Post-tested loop: the body runs first; if the condition holds the Goto returns to word 0,
    /// otherwise JumpUnless skips it and the loop ends. Continue goes to the condition, not to the
    /// body start.
    /// </summary>
    public static List<long> DoWhile(DragExpression de)
    {
        List<long> ret = new List<long>();
        // 记录体 += N
        if (de.InsertSlots != null && de.InsertSlots.SlotCount > 0)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        // 判断条件
        int judgeIdx = ret.Count;
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.JumpUnless);
        // On false, the operand 2 skips the Jump that follows, opcode and operand.
        ret.Add(2);
        ret.Add(TokenEnum.Goto);
        ret.Add(-ret.Count - 1);

        // 离体
        //确定离体地点
        ReplaceBreakContinue(ret, ret.Count, judgeIdx);
        return ret;
    }
    /// <summary>
    /// Emits a two-word placeholder that the enclosing loop turns into a Goto past its end. Outside
    /// a loop the error is recorded and the placeholder stays, still two words wide for Width.
    /// </summary>
    public static List<long> Break(DragExpression de)
    {
        if (!de.WithinCycle())
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Unexpected_Break, "", de.Line.ToString()));
        }
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.Break);
        ret.Add(0);
        return ret;
    }
    /// <summary>
    /// Same placeholder, turned into a Goto to the loop's continue point, its step or its
    /// condition.
    /// </summary>
    public static List<long> Continue(DragExpression de)
    {
        if (!de.WithinCycle())
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Unexpected_Continue, "", de.Line.ToString()));
        }
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.Continue);
        ret.Add(0);
        return ret;
    }
    /// <summary>
    /// The operand is the stopboard id, the key's sorted position in AllStopboards, built from the
    /// jump's own sub path, so it names a stopboard in the same sub; Compile replaces it with the
    /// absolute position.
    /// </summary>
    public static List<long> GotoStopboard(DragExpression de)
    {
        string key = de.SubPath() + "ú" + de.Content.AsString.ToLower();
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.GotoStopBoard);
        ret.Add(AllStopboards.IndexOfKey(key));
        return ret;
    }
    /// <summary>
    /// Stays in the program as a two-word marker; Compile locates these markers to resolve jumps.
    /// </summary>
    public static List<long> Stopboard(DragExpression de)
    {
        string key = de.SubPath() + "ú" + de.Content.AsString.ToLower();
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.StopBoard);
        ret.Add(AllStopboards.IndexOfKey(key));
        return ret;
    }
    /// <summary>
    /// The body is inlined with nothing before or after it.
    /// </summary>
    public static List<long> Region(DragExpression de)
    {
        var ret = new List<long>();
        if (de.InsertSlots != null && de.InsertSlots.SlotCount > 0)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
                ret.AddRange(de.InsertSlots[i].Compile());
        }
        return ret;
    }
    /// <summary>
    /// Parses the block's text as an infix expression with Inscription and turns the resulting node
    /// trees into words. Names resolve against the tables SyntaxTest built: LocalReference only in
    /// the block's sub, GlobalReference only among globals, and a plain Reference first among
    /// locals, then globals, so a local hides a global of the same name.
    /// </summary>
    public static List<long> CalcExpress(DragExpression de)
    {
        // 将中缀表达式转换为程序段
        var code = new List<long>();
        string expression = de.Content.AsString;
        string path = de.SubPath(), bad = "";
        // Depth-first walk: a node with Terms emits nothing itself and visits its children in
        // order; a node without Terms emits its operand or opcode. The first failure sets bad and
        // returns false, which stops the rest of that tree.
        bool GoNode(GTreeNode n)
        {
            if (n.Terms != null)
            {
                foreach (GTreeNode children in n.Terms)
                {
                    if (!GoNode(children))
                        return false;
                }
                return true;
            }
            else
            {
                switch (n.Operator)
                {
                    case Symbol.Value:
                        code.AddRange(Value2(n.Value.AsNumber));
                        break;
                    case Symbol.Text:
                        code.AddRange(StringValue2(n.Value.AsString));
                        break;
                    case Symbol.LocalReference:
                        string lk = n.Value.AsString.ToLower();
                        if (AllLocalReferences.ContainsKey(path) && AllLocalReferences[path].ContainsKey(lk))
                        {
                            code.AddRange(LocalReference2(lk, path));
                            break;
                        }
                        else
                        {
                            bad = "没有变量【" + n.Value.AsString + "】。";
                            return false;
                        }
                    case Symbol.GlobalReference:
                        string kk = n.Value.AsString.ToLower();
                        if (AllReferences.ContainsKey(kk))
                        {
                            code.AddRange(Reference2(kk));
                            break;
                        }
                        else
                        {
                            bad = "没有变量【" + n.Value.AsString + "】。";
                            return false;
                        }
                    case Symbol.Reference:
                        string k = n.Value.AsString.ToLower();
                        if ((AllLocalReferences.ContainsKey(path) && AllLocalReferences[path].ContainsKey(k)))
                        {
                            code.AddRange(LocalReference2(k, path));
                            break;
                        }
                        else if (AllReferences.ContainsKey(k))
                        {
                            code.AddRange(Reference2(k));
                            break;
                        }
                        else
                        {
                            bad = "没有变量【" + n.Value.AsString + "】。";
                            return false;
                        }
                    // The node's value supplies MakeG's operand.
                    case Symbol.Group:
                        code.Add(TokenEnum.MakeG);
                        code.Add(n.Value.AsNumber.InternalData);
                        break;
                    // Any other symbol must have an opcode in Inscription.SymbolToToken.
                    default:
                        // 如果不是操作数就是运算符
                        if (!Inscription.SymbolToToken.ContainsKey(n.Operator))
                        {
                            bad = "不能计算【" + n.Operator + "】。";
                            return false;
                        }
                        code.Add(Inscription.SymbolToToken[n.Operator]);
                        break;
                }
                return true;
            }
        }
        var inscription = new Inscription();
        inscription.Compile(expression);
        // Parser diagnostics go to the Unity console.
        Debug.Log(inscription.Info);
        Debug.Log(inscription.Result);
        // A syntax error, a name that is no variable or a symbol with no opcode is a compile error of this line.
        if (inscription.Result.Length > 0) bad = inscription.Result.Trim();
        // Once bad is set no further tree is emitted; code emitted before the failure is still
        // returned, but the recorded error makes the compile fail.
        foreach (var node in inscription.NodesResult.Values)
        {
            if (bad.Length == 0) GoNode(node);
        }
        if (bad.Length > 0) AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Express_Error, bad, de.Line.ToString()));
        return code;
    }
    /// <summary>
    /// Emits Base with the global count, Setup, Ref with the local count, the body and EndSetup,
    /// plus BaseData and PureData words pointing at name tables when debugging. Both counts are
    /// patched after the body because its compilers may add hidden locals.
    /// </summary>
    public static List<long> Setup(DragExpression de)
    {
        List<long> ret = new List<long>();
        int globalNamesIdx = 0;
        int localNamesIdx = 0;
        // Placeholder, set to the global count after the body.
        ret.Add(TokenEnum.Base);
        ret.Add(0);
        if (DragManager.UseDebug)
        {
            globalNamesIdx = DragManager.AllReferenceInfo.Count;
            // Reserved before the body: a Sub nested in it adds its own table first.
            DragManager.AllReferenceInfo.AddRange(new string[2][]);
            ret.Add(TokenEnum.BaseData);
            ret.Add(globalNamesIdx);
        }
        ret.Add(TokenEnum.Setup);
        // refIdx marks the Ref opcode; its operand at refIdx + 1 is patched below.
        int refIdx = ret.Count;
        ret.Add(TokenEnum.Ref);
        ret.Add(0);
        if (DragManager.UseDebug)
        {
            localNamesIdx = globalNamesIdx + 1;
            ret.Add(TokenEnum.PureData);
            ret.Add(localNamesIdx);
        }
        if (de.InsertSlots != null)
        {
            for (int i = 0; i < de.InsertSlots.SlotCount; i++)
            {
                ret.AddRange(de.InsertSlots[i].Compile());
            }
        }
        int setupSize = ret.Count;
        // Each ExitSub placeholder in the body becomes a Goto to setupSize, the EndSetup word. Sub
        // blocks inside leave only their name text here, so their own ExitSub words are never seen
        // by this scan.
        for (int i = 0; i < ret.Count; i++)
        {
            if (ret[i] == TokenEnum.ExitSub)
            {
                ret[i] = TokenEnum.Goto;
                ret[i + 1] = setupSize - i - 2;
            }
            i += Width(ret, i) - 1;
        }
        //记录变量名
        ret[1] = AllReferences.Count;
        if (DragManager.UseDebug)
            DragManager.AllReferenceInfo[globalNamesIdx] = AllReferences.Keys.ToArray();
        // Setup's locals live under "þSetup"; with none, the frame size is 0 and the debug table
        // is empty.
        if (AllLocalReferences.ContainsKey("þSetup"))
        {
            ret[refIdx + 1] = AllLocalReferences["þSetup"].Count;
            if (DragManager.UseDebug)
                DragManager.AllReferenceInfo[localNamesIdx] = AllLocalReferences["þSetup"].Keys.ToArray();
        }
        else
        {
            ret[refIdx + 1] = 0;
            if (DragManager.UseDebug)
                DragManager.AllReferenceInfo[localNamesIdx] = new string[0];
        }
        ret.Add(TokenEnum.EndSetup);
        return ret;

    }
    public static List<long> Sub(DragExpression de)
    {
        // Error recorded, compilation continues.
        if (!IsRegularLocalReference(de.Slots[0]))
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Param_Requires_RegularLocalRef, "", de.Line.ToString()));
        }
        List<long> ret = new List<long>();
        int refIdx = 0;
        string key = de.Content.AsString.ToLower();
        int localNamesIdx = 0;
        // Fragment layout: Sub, the parameter code, Assign, Ref with the frame size, optional
        // PureData, the body, then EndSub with the frame size again.
        ret.Add(TokenEnum.Sub);
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        ret.Add(TokenEnum.Ref);
        // Here refIdx marks the operand word, unlike in Setup where it marks Ref.
        refIdx = ret.Count;
        ret.Add(0);
        if (DragManager.UseDebug)
        {
            localNamesIdx = DragManager.AllReferenceInfo.Count;
            DragManager.AllReferenceInfo.Add(null);
            ret.Add(TokenEnum.PureData);
            ret.Add(localNamesIdx);
        }
        if (de.InsertSlots != null && de.InsertSlots.Slots != null)
        {
            foreach (DragExpression di in de.InsertSlots.Slots)
            {
                ret.AddRange(di.Compile());
            }
        }
        int bodyEnd = ret.Count;
        // Turns each ExitSub placeholder into a Goto to bodyEnd, the EndSub word: an ExitSub at 12
        // with bodyEnd 30 gets operand 16 and lands on 30. Subs inside the body leave only their
        // name here, so their ExitSub words belong to their own fragments.
        for (int i = 0; i < ret.Count; i++)
        {
            if (ret[i] == TokenEnum.ExitSub)
            {
                ret[i] = TokenEnum.Goto;
                ret[i + 1] = bodyEnd - i - 2;
            }
            i += Width(ret, i) - 1;
        }
        var path = de.SubPath();
        if (!AllLocalReferences.ContainsKey(path)) AllLocalReferences.Add(path, new SortedList<string, string>());

        // Read after the body so hidden loop slots are counted in the frame size.
        ret[refIdx] = AllLocalReferences[path].Count;
        if (DragManager.UseDebug)
            DragManager.AllReferenceInfo[localNamesIdx] = AllLocalReferences[path].Keys.ToArray();
        ret.Add(TokenEnum.EndSub);
        ret.Add(AllLocalReferences[path].Count);

        // Stored under the lowercase name and appended after the main code by Compile; a later sub
        // with the same key would replace it, a duplicate SyntaxTest already reports.
        AllSubPrograms[key] = ret;
        // In the enclosing code the sub is replaced by a PushS of its declared spelling, without
        // the backslash decoding StringValue2 applies.
        List<long> nameRet = new List<long>();
        Number64[] data = Number64.EncodeUnicode(de.Content.AsString);
        nameRet.Add(TokenEnum.PushS);
        nameRet.Add(data.Length);
        nameRet.AddRange(data.Select(p => p.InternalData));
        return nameRet;
    }
    /// <summary>
    /// Same layout as Sub, with Function and EndFunction as header and trailer.
    /// </summary>
    public static List<long> Function(DragExpression de)
    {
        if (!IsRegularLocalReference(de.Slots[0]))
        {
            AllErrors.Add(new ValueTuple<CompileErrorEnum, string, string>(CompileErrorEnum.Param_Requires_RegularLocalRef, "", de.Line.ToString()));
        }
        List<long> ret = new List<long>();
        int refIdx = 0;
        int localNamesIdx = 0;
        string key = de.Content.AsString.ToLower();
        ret.Add(TokenEnum.Function);
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.Assign);
        ret.Add(TokenEnum.Ref);
        refIdx = ret.Count;
        ret.Add(0);
        if (DragManager.UseDebug)
        {
            localNamesIdx = DragManager.AllReferenceInfo.Count;
            DragManager.AllReferenceInfo.Add(null);
            ret.Add(TokenEnum.PureData);
            ret.Add(localNamesIdx);
        }
        if (de.InsertSlots != null && de.InsertSlots.Slots != null)
        {
            foreach (DragExpression di in de.InsertSlots.Slots)
            {
                ret.AddRange(di.Compile());
            }
        }
        int bodyEnd = ret.Count;
        for (int i = 0; i < ret.Count; i++)
        {
            // ReturnValue placeholders become Gotos to bodyEnd, the EndFunction word; Return
            // compiles the value before its placeholder, so the value is computed before the jump.
            if (ret[i] == TokenEnum.ReturnValue)
            {
                ret[i] = TokenEnum.Goto;
                ret[i + 1] = bodyEnd - i - 2;
            }
            i += Width(ret, i) - 1;
        }
        var path = de.SubPath();
        if (!AllLocalReferences.ContainsKey(path)) AllLocalReferences.Add(path, new SortedList<string, string>());

        ret[refIdx] = AllLocalReferences[path].Count;
        if (DragManager.UseDebug)
            DragManager.AllReferenceInfo[localNamesIdx] = AllLocalReferences[path].Keys.ToArray();
        ret.Add(TokenEnum.EndFunction);
        ret.Add(AllLocalReferences[path].Count);
        AllSubPrograms[key] = ret;
        List<long> nameRet = new List<long>();
        Number64[] data = Number64.EncodeUnicode(de.Content.AsString);
        nameRet.Add(TokenEnum.PushS);
        nameRet.Add(data.Length);
        nameRet.AddRange(data.Select(p => p.InternalData));
        return nameRet;
    }
    /// <summary>
    /// Local's operand counts the words after the Local opcode, its own operand included: with 3
    /// and 4 words of slot code the list holds 9 words, so the operand is 8, and CallSub follows.
    /// </summary>
    public static List<long> CallSub(DragExpression de)
    {
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.Local);
        ret.Add(0);
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[1].Compile());
        ret[1] = ret.Count - 1;
        ret.Add(TokenEnum.CallSub);
        return ret;
    }
    public static List<long> CallFunction(DragExpression de)
    {
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.Local);
        ret.Add(0);
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[1].Compile());
        ret[1] = ret.Count - 1;
        ret.Add(TokenEnum.CallFunc);
        return ret;
    }
    /// <summary>
    /// Emits the two slots and Async, without the Local prefix the other calls use.
    /// </summary>
    public static List<long> CallSubAsync(DragExpression de)
    {
        List<long> ret = new List<long>();
        ret.AddRange(de.Slots[0].Compile());
        ret.AddRange(de.Slots[1].Compile());
        ret.Add(TokenEnum.Async);
        return ret;
    }
    /// <summary>
    /// Two-word placeholder whose operand, the enclosing sub's position in AllSubs, is overwritten
    /// when Sub or Setup rewrites it into a Goto.
    /// </summary>
    public static List<long> ExitSub(DragExpression de)
    {
        string path = de.SubPath();
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.ExitSub);
        ret.Add(AllSubs.IndexOfKey(path));
        return ret;
    }
    /// <summary>
    /// Value code, then a ReturnValue placeholder that Function rewrites into a Goto to its end.
    /// </summary>
    public static List<long> Return(DragExpression de)
    {
        string path = de.SubPath();
        List<long> ret = new List<long>();
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.ReturnValue);
        ret.Add(AllSubs.IndexOfKey(path));
        return ret;
    }
    /// <summary>
    /// Calls the function from Slots[1] once for each item of the group from Slots[0], using three
    /// hidden slots: a counter starting at 0, the group, and fv, which starts as MakeG 0. Each
    /// round pushes fv, calls with the current item through Local and CallFunc, follows with
    /// PushRet and steps the counter; after the loop fv is pushed and RetResult emitted.
    /// </summary>
    public static List<long> Select(DragExpression de)
    {
        List<long> ret = new List<long>();
        var path = de.SubPath();
        if (!AllLocalReferences.ContainsKey(path))
        {
            AllLocalReferences.Add(path, new SortedList<string, string>(StringComparer.Ordinal));
        }
        var acc = string.Format("\uFFFF{0}", AllLocalReferences[path].Count);
        var grp = string.Format("\uFFFF{0}", AllLocalReferences[path].Count + 1);
        var fv = string.Format("\uFFFF{0}", AllLocalReferences[path].Count + 2);
        long accInt = AllLocalReferences[path].Count;
        long grpInt = AllLocalReferences[path].Count + 1;
        long fvInt = AllLocalReferences[path].Count + 2;
        AllLocalReferences[path].Add(acc, acc);
        AllLocalReferences[path].Add(grp, grp);
        AllLocalReferences[path].Add(fv, fv);

        // 赋初值
        ret.Add(TokenEnum.PushN);
        ret.Add(0);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Assign);
        ret.AddRange(de.Slots[0].Compile());
        ret.Add(TokenEnum.RefLocal);
        ret.Add(grpInt);
        ret.Add(TokenEnum.Assign);
        ret.Add(TokenEnum.MakeG);
        ret.Add(0);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(fvInt);
        ret.Add(TokenEnum.Assign);

        int judgeIdx = ret.Count;
        // 判TO条件
        ret.Add(TokenEnum.RefLocal);
        ret.Add(grpInt);
        ret.Add(TokenEnum.CountG);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Greater);

        // 离体到达 += 2
        int unlessIdx = ret.Count;
        ret.Add(TokenEnum.JumpUnless);
        ret.Add(0);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(fvInt);
        int localIdx = ret.Count;
        ret.Add(TokenEnum.Local);
        ret.Add(0);
        ret.AddRange(de.Slots[1].Compile());
        //获取Group的用计数器获取某项
        ret.Add(TokenEnum.RefLocal);
        ret.Add(grpInt);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Index);
        // As in CallSub, Local's operand counts the words from its operand word up to CallFunc.
        ret[localIdx + 1] = ret.Count - localIdx - 1;
        ret.Add(TokenEnum.CallFunc);
        ret.Add(TokenEnum.PushRet);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.PushN);
        ret.Add(Number64.One.InternalData);
        ret.Add(TokenEnum.Plus);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(accInt);
        ret.Add(TokenEnum.Assign);
        // 跳转至判断
        ret.Add(TokenEnum.Goto);
        ret.Add(judgeIdx - ret.Count - 1);
        // 离体
        //确定离体地点
        ret[unlessIdx + 1] = (ret.Count - unlessIdx - 2);
        ret.Add(TokenEnum.RefLocal);
        ret.Add(fvInt);
        ret.Add(TokenEnum.RetResult);
        return ret;
    }
    #endregion

    #region DataCompiler

    /// <summary>
    /// Pushes R, G, B and A in that order, then the opcode registered under "Palette" in
    /// DragManager.AllDragTokens.
    /// </summary>
    public static List<long> Palette(DragExpression de)
    {
        MColor col = de.Content as MColor;
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.PushN);
        ret.Add(col.R.InternalData);
        ret.Add(TokenEnum.PushN);
        ret.Add(col.G.InternalData);
        ret.Add(TokenEnum.PushN);
        ret.Add(col.B.InternalData);
        ret.Add(TokenEnum.PushN);
        ret.Add(col.A.InternalData);
        ret.Add(DragManager.AllDragTokens["Palette"]);
        return ret;

    }
    public static List<long> Align(DragExpression de)
    {
        Number64 value = de.Content.AsNumber;
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.PushN);
        // Pushes the number's internal form as Value2 does; the interpreter reads alignments by value.
        ret.Add(value.InternalData);
        return ret;

    }
    /// <summary>
    /// Picture, sound, movie and model blocks compile as their text content, with the same escape
    /// decoding as text literals.
    /// </summary>
    public static List<long> Picture(DragExpression de)
    {
        return StringValue(de);
    }
    public static List<long> Sound(DragExpression de)
    {
        return StringValue(de);
    }
    public static List<long> Movie(DragExpression de)
    {
        return StringValue(de);
    }
    public static List<long> Model(DragExpression de)
    {
        return StringValue(de);
    }
    /// <summary>
    /// Same two-word push as Align.
    /// </summary>
    public static List<long> KeyIndex(DragExpression de)
    {
        Number64 value = de.Content.AsNumber;
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.PushN);
        ret.Add(value.InternalData);
        return ret;

    }
    public static List<long> LocalNetAddress(DragExpression de)
    {
        return StringValue(de);
    }
    /// <summary>
    /// Pushes X, Y and Z, then MakeG 3, the same words a group of three number items produces.
    /// </summary>
    public static List<long> V3Axis(DragExpression de)
    {
        Vector3N64 axis = de.Content.AsGroup.AsV3;
        List<long> ret = new List<long>();
        ret.Add(TokenEnum.PushN);
        ret.Add(axis.X.InternalData);
        ret.Add(TokenEnum.PushN);
        ret.Add(axis.Y.InternalData);
        ret.Add(TokenEnum.PushN);
        ret.Add(axis.Z.InternalData);
        ret.Add(TokenEnum.MakeG);
        ret.Add(3);
        return ret;

    }
    #endregion
}
