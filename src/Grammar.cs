/*
 * Parses a DemiGLang text expression into a tree of GTreeNode values. Inscription.Compile first
 * tokenizes with regex passes that turn each match into a node keyed by its character position and
 * mask the matched characters, in the order double-quoted text, quoted references, numbers,
 * operators and leftover names, dropping whitespace along the way. GoGrammar then folds brackets
 * recursively and reduces operators tier by tier, in place in the shared sorted node list, until
 * valid input leaves one node. Errors go to Result, a trace to Info and the tree to NodesResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using December;


/// <summary>
/// Node of the expression tree; a reduced node has Operator Term and lists its children in Terms in
/// postfix order, operands first and operator node last, so 2*3 gives Terms {2, 3, Multiply}.
/// </summary>
public class GTreeNode
{
    public int Index;
    public Symbol Operator;
    public IMemory Value;
    /// <summary>
    /// Null on leaves; PrintNodes uses this to tell leaves from reduced nodes.
    /// </summary>
    public GTreeNode[] Terms;
    public GTreeNode Parent;

    public GTreeNode(Symbol o, IMemory v)
    {
        Operator = o;
        Value = v;
        Terms = null;
        Parent = null;
    }

    /// <summary>
    /// True for nodes that can stand as an operand; every reduction in GoGrammar needs its operands
    /// to pass this, so an operator or bracket left beside an operator blocks that reduction.
    /// </summary>
    public bool IsTerm
    {
        get
        {
            switch(Operator)
            {
                case Symbol.Reference:
                case Symbol.Value:
                case Symbol.Text:
                case Symbol.Color:
                case Symbol.Term: return true;
                default: return false;
            }
        }
    }


}





// DemiGLang 表达式解析

public class Inscription
{
    /// <summary>
    /// Static and filled once by the first constructor call, then shared by all instances; keys are
    /// the exact source spellings matched in CompileOperators.
    /// </summary>
    public static Dictionary<string, Symbol> Operators;
    /// <summary>
    /// Maps parse symbols to editor token indices; the Negate symbols appear only here because they
    /// are never typed but produced by GoGrammar for a leading minus.
    /// </summary>
    public static Dictionary<Symbol, long> SymbolToToken;
    /// <summary>
    /// Error messages appended while parsing; it stays empty when parsing succeeds.
    /// </summary>
    private StringBuilder resultSB;
    /// <summary>
    /// Trace of each range GoGrammar handles plus the leaf listing from PrintNodes.
    /// </summary>
    private StringBuilder infoSB;
    public string Result { get { return resultSB.ToString(); } }
    public string Info { get { return infoSB.ToString(); } }
    public SortedList<int, GTreeNode> NodesResult { get { return nodes; } }
    /// <summary>
    /// Tokens keyed by character position; SortedList keeps them in text order, so neighbours in
    /// Keys are neighbours in the expression.
    /// </summary>
    private SortedList<int, GTreeNode> nodes = new SortedList<int, GTreeNode>();

    public Inscription()
    {
        if (Operators == null)
        {
            Operators = new Dictionary<string, Symbol>();
            Operators.Add("&", Symbol.Concat);
            Operators.Add("+", Symbol.Add);
            Operators.Add("-", Symbol.Minus);
            Operators.Add("*", Symbol.Multiply);
            Operators.Add("/", Symbol.Devide);
            Operators.Add("%", Symbol.Modulus);
            Operators.Add("^", Symbol.Power);
            Operators.Add("(", Symbol.LeftPth);
            Operators.Add(")", Symbol.RightPth);
            Operators.Add(",", Symbol.Comma);
            Operators.Add("{", Symbol.LeftBrc);
            Operators.Add("}", Symbol.RightBrc);
            Operators.Add("[", Symbol.LeftBrkt);
            Operators.Add("]", Symbol.RightBrkt);
            Operators.Add("i", Symbol.GroupItem);
            Operators.Add("g", Symbol.Group);
            Operators.Add("|/|", Symbol.DevideInt);
            Operators.Add("<+>", Symbol.AddV2);
            Operators.Add("<->", Symbol.MinusV2);
            Operators.Add("<*>", Symbol.MultiplyNV2);
            Operators.Add("</>", Symbol.DevideNV2);
            Operators.Add("<×>", Symbol.CrossV2);
            Operators.Add("<·>", Symbol.DotV2);
            Operators.Add("<@>", Symbol.MultiplyIV2);
            Operators.Add("<|>", Symbol.LengthV2);
            Operators.Add("<_>", Symbol.NormalizeV2);

            Operators.Add("(+)", Symbol.AddV3);
            Operators.Add("(-)", Symbol.MinusV3);
            Operators.Add("(*)", Symbol.MultiplyNV3);
            Operators.Add("(/)", Symbol.DevideNV3);
            Operators.Add("(×)", Symbol.CrossV3);
            Operators.Add("(·)", Symbol.DotV3);
            Operators.Add("(|)", Symbol.LengthV3);
            Operators.Add("(_)", Symbol.NormalizeV3);
        }
        if (SymbolToToken == null)
        {
            SymbolToToken = new Dictionary<Symbol, long>();
            SymbolToToken.Add(Symbol.Concat, TokenEnum.StrAdd);
            SymbolToToken.Add(Symbol.Add, TokenEnum.Add);
            SymbolToToken.Add(Symbol.Minus, TokenEnum.Minus);
            SymbolToToken.Add(Symbol.Multiply, TokenEnum.Multiply);
            SymbolToToken.Add(Symbol.Devide, TokenEnum.Devide);
            SymbolToToken.Add(Symbol.DevideInt, TokenEnum.DevideInt);
            SymbolToToken.Add(Symbol.Modulus, TokenEnum.Modulus);
            SymbolToToken.Add(Symbol.Power, TokenEnum.Power);
            SymbolToToken.Add(Symbol.Negate, TokenEnum.Negate);

            SymbolToToken.Add(Symbol.AddV2, TokenEnum.V2Add);
            SymbolToToken.Add(Symbol.MinusV2, TokenEnum.V2Minus);
            SymbolToToken.Add(Symbol.MultiplyNV2, TokenEnum.V2MultiplyN);
            SymbolToToken.Add(Symbol.DevideNV2, TokenEnum.V2DevideN);
            SymbolToToken.Add(Symbol.MultiplyIV2, TokenEnum.V2MultiplyI);
            SymbolToToken.Add(Symbol.CrossV2, TokenEnum.V2Cross);
            SymbolToToken.Add(Symbol.DotV2, TokenEnum.V2Dot);
            SymbolToToken.Add(Symbol.LengthV2, TokenEnum.V2Length);
            SymbolToToken.Add(Symbol.NormalizeV2, TokenEnum.V2Normalize);
            SymbolToToken.Add(Symbol.NegateV2, TokenEnum.V2Negate);

            SymbolToToken.Add(Symbol.AddV3, TokenEnum.V3Add);
            SymbolToToken.Add(Symbol.MinusV3, TokenEnum.V3Minus);
            SymbolToToken.Add(Symbol.MultiplyNV3, TokenEnum.V3MultiplyN);
            SymbolToToken.Add(Symbol.DevideNV3, TokenEnum.V3DevideN);
            SymbolToToken.Add(Symbol.CrossV3, TokenEnum.V3Cross);
            SymbolToToken.Add(Symbol.DotV3, TokenEnum.V3Dot);
            SymbolToToken.Add(Symbol.LengthV3, TokenEnum.V3Length);
            SymbolToToken.Add(Symbol.NormalizeV3, TokenEnum.V3Normalize);
            SymbolToToken.Add(Symbol.NegateV3, TokenEnum.V3Negate);
            SymbolToToken.Add(Symbol.GroupItem, TokenEnum.GroupItem);

        }

        // Per-instance buffers; Compile clears them so one instance can parse many expressions.
        infoSB = new StringBuilder();
        resultSB = new StringBuilder();
    }

    #region 处理和替换表达式
    /// <summary>
    /// Adds a node of the given symbol for every match, keyed by the match start, and returns src
    /// with the matched characters replaced by Compiled so later passes skip them. offset and
    /// offlen trim delimiters: offset 1 and offlen 2 turn a quoted match of length 4 around ab into
    /// Substring(1, 2) = ab.
    /// </summary>
    public string CompileAndReplace(string src, string pattern, Symbol symbol, int offset, int offlen)
    {
        MatchCollection matches = Regex.Matches(src, pattern);
        // Matches are found on the unmodified src and only this copy is masked, so masking does
        // not shift the current pass's match positions.
        char[] dest = src.ToCharArray();
        foreach (Match m in matches)
        {
            UnityEngine.Debug.Log(string.Format("项目：{0} {1} {2}", m.Value, m.Index, m.Length));
            string value = m.Value.Substring(offset, m.Length - offlen);
            // Turns the placeholder characters set by Compile back into real quote characters in
            // the stored text.
            value = value.Replace(Quote, '"').Replace(SQuote, '\'').Replace(CQuote, '`');
            IMemory variant;
            // Only the number pass parses; text and reference nodes keep the raw string as an
            // MString.
            if (symbol == Symbol.Value)
            {
                variant = Number64.Parse(value);
            }
            else
            {
                variant = new MString(value);
            }
            nodes.Add(m.Index, new GTreeNode(symbol, variant));

            for (int i = 0; i < m.Length; i++)
            {
                dest[m.Index + i] = Compiled;
            }
        }

        return new string(dest);
    }

    /// <summary>
    /// Turns operator spellings into nodes with an empty value, in two passes; every spelling the
    /// two patterns can match has an entry in Operators.
    /// </summary>
    public string CompileOperators(string src)
    {
        char[] dest = src.ToCharArray();
        // Three-character operators go first and are masked, so in (+) the single-character pass
        // no longer sees the parentheses and the plus, and it stays one AddV3 node.
        MatchCollection matches2 = Regex.Matches(src, @"\|/\||<[+\-*/×·@|_]>|\([+\-*/×·|_]\)");
        foreach (Match m in matches2)
        {
            UnityEngine.Debug.Log(string.Format("运算符：{0} {1} {2}", m.Value, m.Index, m.Length));
            nodes.Add(m.Index, new GTreeNode(Operators[m.Value], new MEmpty()));
            for (int i = 0; i < m.Length; i++)
            {
                dest[m.Index + i] = Compiled;
            }
        }
        // The second pass searches the masked text while still writing into the same dest array.
        src = new string(dest);

        MatchCollection matches3 = Regex.Matches(src, @"[&+\-*/%^(),{}\[\]]");
        foreach (Match m in matches3)
        {
            UnityEngine.Debug.Log(string.Format("运算符：{0} {1} {2}", m.Value, m.Index, m.Length));
            nodes.Add(m.Index, new GTreeNode(Operators[m.Value], new MEmpty()));
            for (int i = 0; i < m.Length; i++)
            {
                dest[m.Index + i] = Compiled;
            }
        }
        return new string(dest);
    }
    #endregion

    /// <summary>
    /// Runs the whole parse and returns the error text; an empty string means the expression
    /// reduced to a single node.
    /// </summary>
    public string Compile(string src)
    {
        // Resetting state first lets one instance be reused.
        nodes.Clear();
        infoSB.Clear();
        resultSB.Clear();

        // Escaped double quotes become Quote so the lazy text pattern does not stop at them; a
        // quoted a\"b yields the text a"b.
        string src2 = src.Replace("\\\"", Quote.ToString()); // 自定义的所有转义过的双引号内的文本
        // Double-quoted spans become Text nodes before any other pass, so operators, digits and
        // spaces inside them are kept.
        string src3 = CompileAndReplace(src2, @"\"".*?\""", Symbol.Text, 1, 2);
        UnityEngine.Debug.Log(src3);
        // This runs after the text pass, so inside double-quoted text a backslash before ' or ` is
        // kept as typed.
        src3 = src3.Replace("\\'", SQuote.ToString()).Replace("\\`", CQuote.ToString()); // 自定义的所有转义过的单引号内的文本
        // Single-quoted and backtick-quoted spans become Reference nodes holding the name between
        // the delimiters, which lets a name contain operator characters.
        string src31 = CompileAndReplace(src3, "'.*?'", Symbol.Reference, 1, 2);
        UnityEngine.Debug.Log(src31);
        string src32 = CompileAndReplace(src31, "`.*?`", Symbol.Reference, 1, 2);
        UnityEngine.Debug.Log(src32);

        // Whitespace is removed only after quoted spans are masked; the nodes found so far are moved
        // to their positions in the compacted text, where the later passes key theirs. The class
        // also includes the full-width space.
        string ws = @"[ \f\n\t\r\v　]+", spaced = src32;
        // Each key becomes the length of the text before it once whitespace is gone; in x +
        // followed by a quoted text, the text node moves from key 4 to key 2.
        nodes = new SortedList<int, GTreeNode>(nodes.ToDictionary(p => Regex.Replace(spaced.Substring(0, p.Key), ws, "").Length, p => p.Value));
        src32 = Regex.Replace(src32, ws, "");
        // A decimal needs digits on both sides: "3." gives the value 3 and leaves a stray "." that
        // becomes a reference. Digits that go on a name ("x1") stay part of the name.
        string src4 = CompileAndReplace(src32, @"(?<!\w)[0-9]+(\.[0-9]+)?", Symbol.Value, 0, 0);
        UnityEngine.Debug.Log(src4);

        // Operators are matched after numbers, so the minus in -3 is its own Minus node and the
        // negation is formed later in GoGrammar.
        string src5 = CompileOperators(src4);
        UnityEngine.Debug.Log(src5);

        // 如果还有剩余的内容，一定是未定义的变量
        CompileAndReplace(src5, "[^\xFF]+", Symbol.Reference, 0, 0);
        UnityEngine.Debug.Log(src3);

        // An empty expression has no nodes and is a syntax error.
        int rootKey = nodes.Count == 0 ? -1 : GoGrammar(nodes.Keys.First(), nodes.Keys.Last());
        // Valid input leaves exactly one node; any remainder, such as a comma outside braces or
        // two operands side by side as in 1'x', is reported.
        if (nodes.Count > 1 || rootKey == -1) resultSB.AppendLine("有语法错误。");

        // Appends the leaf listing to Info even after a syntax error.
        PrintNodes();

        // 递归简化：从左起
        // 当不含分隔符时，可以化简为 value, op, func 
        // 当遇到右括号时，以左括号为界限，递归化简（前后一致），变为 value/func 当遇到分隔符时，停止继续解析。
        // 当只剩一项时，停止运行。
        // 当出现错误时，停止运行；
        // 运行完成后，需要检查是否剩余多余的分隔符，如果剩余，则运行出错。

        return resultSB.ToString();
    }

    #region 处理语法
    /// <summary>
    /// Reduces the nodes whose keys lie from start to end, both inclusive, in place and returns the
    /// key of the resulting node, or -1 after appending a message to Result. It first scans left to
    /// right, folding each outermost bracket pair by recursing into its content, then applies
    /// operator tiers until nothing changes. Keys are text positions, so removing nodes never
    /// changes other nodes' keys.
    /// </summary>
    private int GoGrammar(int start, int end)
    {
        // An empty range, as from () or a[], arrives with start greater than end.
        if (start > end) return -1;

        // Positions of the range ends in the sorted key list, used to walk neighbours.
        int startIndex = nodes.Keys.IndexOf(start);
        int endIndex = nodes.Keys.IndexOf(end);
        infoSB.AppendLine(string.Format("处理表达式{0}.{1}-{2}.{3}", nodes[start].Operator, nodes[start].Value, nodes[end].Operator, nodes[end].Value));

        int index = startIndex;

        // innerStart and innerEnd bound the content of the outermost open bracket; c is the
        // collection key for [ or the first element key for {.
        int innerStart = 0;
        int innerEnd = 0;
        int c = 0;
        // 记录下当前最新的准备化简的内容
        int prev = nodes.Keys[startIndex];

        // 按顺序解析里诶表
        List<(int, int)> stackVar = new List<(int, int)>();
        // Start keys of the elements of the outermost brace; each entry is replaced by its reduced
        // key once its element ends at a comma or }.
        List<int> groupComma = new List<int>();


        // 捋顺所有分组
        for (; index < nodes.Keys.Count && nodes.Keys[index] <= end; index++)
        {
            int rowKey = nodes.Keys[index];
            GTreeNode container = nodes[rowKey];
            Symbol op = nodes[rowKey].Operator;

            // 匹配最内部的函数相关的信息。
            if (container.Operator == Symbol.LeftPth)
            {
                // 定义到达下一个消除括号分组
                stackVar.Add((nodes.Keys[index], 1));
                // 仅记录最外层
                if (stackVar.Count == 1)
                {
                    // Past the last node this reads 0; the bracket is then reported unclosed below.
                    innerStart = nodes.Keys.ElementAtOrDefault(index + 1);
                }
            }
            else if (container.Operator == Symbol.LeftBrkt)
            {
                // 定义到达下一个消除括号分组
                stackVar.Add((nodes.Keys[index], 2));
                // 仅记录最外层
                if (stackVar.Count == 1)
                {
                    // 集合分组和内容分组的起始点
                    innerStart = nodes.Keys.ElementAtOrDefault(index + 1);
                    // 集合分组
                    if (index >= 1)
                    {
                        // The node before [ is the collection being indexed; a [ at the very start
                        // has none.
                        c = nodes.Keys[index - 1];
                    }
                    else
                    {
                        resultSB.AppendLine("中括号的集合未定义。");
                        return -1;
                    }
                }
            }
            else if (container.Operator == Symbol.LeftBrc)
            {
                // 定义到达下一个消除括号分组
                stackVar.Add((nodes.Keys[index], 3));
                // 仅记录最外层
                if (stackVar.Count == 1)
                {
                    // The first element starts right after {.
                    innerStart = nodes.Keys.ElementAtOrDefault(index + 1);
                    c = nodes.Keys.ElementAtOrDefault(index + 1);
                    groupComma.Clear();
                    groupComma.Add(c);
                }
            }
            else if (container.Operator == Symbol.RightBrkt)
            {
                // A closer must match the innermost open bracket; in (] the ] finds a parenthesis
                // on top and is reported as extra.
                if (stackVar.Count > 0 && stackVar.Last().Item2 == 2)
                {
                    // 处理最外层
                    if (stackVar.Count == 1)
                    {
                        // The content ends at the node just before the closer.
                        innerEnd = nodes.Keys[index - 1];
                        // 修正当前的循环值
                        // 删除左右括号
                        nodes.Remove(nodes.Keys[index]);
                        nodes.Remove(stackVar[0].Item1);

                        // Looked up after the brackets are removed; lastSetKey equals c, which is
                        // where the indexing node is placed.
                        int lastSetKeyIndex = nodes.Keys.IndexOf(c);
                        int lastSetKey = nodes.Keys[lastSetKeyIndex];
                        // 进行整数序号分组合并
                        int lastFormula = GoGrammar(innerStart, innerEnd);
                        GTreeNode grItemsNode = new GTreeNode(Symbol.Term, new MEmpty());
                        // a[] ends up here: the content range is empty, so the recursion returns
                        // -1.
                        if (lastFormula == -1)
                        {
                            resultSB.AppendLine("中括号里缺少内容。");
                            return -1;
                        }
                        if (nodes.ContainsKey(c))
                        {
                            // Postfix order of collection, index expression and a GroupItem
                            // operator node; a[1] gives {a, 1, GroupItem} at the key of a.
                            grItemsNode.Terms = new GTreeNode[] { nodes[c], nodes[lastFormula], new GTreeNode(Symbol.GroupItem, new MEmpty()) };
                            nodes.Remove(c);
                        }
                        else
                        {
                            resultSB.AppendLine("中括号的集合未定义。");
                            return -1;
                        }

                        nodes.Remove(lastFormula);
                        nodes.Add(lastSetKey, grItemsNode);
                        prev = lastSetKey;
                        // Points index at the new node; the loop increment then moves past it.
                        index = lastSetKeyIndex;
                    }
                    // 弹出这个括号分组
                    stackVar.RemoveAt(stackVar.Count - 1);
                }
                else
                {
                    resultSB.AppendLine("有多余的中右括号。");
                    return -1;
                }
            }
            else if (container.Operator == Symbol.RightPth)
            {
                if (stackVar.Count > 0 && stackVar.Last().Item2 == 1)
                {
                    // 处理最外层
                    if (stackVar.Count == 1)
                    {
                        innerEnd = nodes.Keys[index - 1];
                        // 修正当前的循环值
                        // 删除左右括号
                        nodes.Remove(nodes.Keys[index]);
                        nodes.Remove(stackVar[0].Item1);

                        // Taken before recursing, while the first inner node still exists;
                        // afterwards the single result sits at this same list position. Example
                        // (1+2)*3: the content reduces to a Term at the key of +, index returns to
                        // 0 and scanning resumes at *.
                        int lastKeyIndex = nodes.Keys.IndexOf(innerStart);
                        // 进行范围内处理并返回最终化简结果键
                        prev = GoGrammar(innerStart, innerEnd);
                        // () has no content and fails here.
                        if (prev == -1)
                        {
                            resultSB.AppendLine("小括号里缺少内容。");
                            return -1;
                        }
                        index = lastKeyIndex;
                    }
                    // 弹出这个括号分组
                    stackVar.RemoveAt(stackVar.Count - 1);
                }
                else
                {
                    resultSB.AppendLine("有多余的小右括号。");
                    return -1;
                }
            }
            else if (container.Operator == Symbol.RightBrc)
            {
                if (stackVar.Count > 0 && stackVar.Last().Item2 == 3)
                {
                    // 处理最外层
                    if (stackVar.Count == 1)
                    {
                        innerEnd = nodes.Keys[index - 1];
                        // 修正当前的循环值
                        // 删除左右括号
                        nodes.Remove(nodes.Keys[index]);
                        nodes.Remove(stackVar[0].Item1);
                        // Reduces the last element, from its start key to the node before }.
                        prev = GoGrammar(groupComma.Last(), innerEnd);
                        if (prev == -1)
                        {
                            resultSB.AppendLine("大括号里缺少内容。");
                            return -1;
                        }
                        groupComma.Remove(groupComma.Last());
                        groupComma.Add(prev);

                        // 进行范围内处理并返回最终化简结果键
                        // The group takes its first element's key; innerStart is gone once that element reduced.
                        int lastKeyIndex = nodes.Keys.IndexOf(groupComma[0]);
                        int lastKey = nodes.Keys[lastKeyIndex];
                        GTreeNode grNode = new GTreeNode(Symbol.Term, new MEmpty());

                        List<GTreeNode> nodeItems = new List<GTreeNode>();
                        // Terms list the elements in order and end with a Group node holding the
                        // element count; {1,2} gives {1, 2, Group(2)} at the key of 1.
                        nodeItems.AddRange(groupComma.Select(i => nodes[i]));
                        nodeItems.Add(new GTreeNode(Symbol.Group, new Number64(groupComma.Count)));
                        grNode.Terms = nodeItems.ToArray();
                        foreach (int g in groupComma) 
                            nodes.Remove(g);
                        nodes.Add(lastKey, grNode);
                        prev = lastKey;
                        index = lastKeyIndex;
                    }
                    // 弹出这个括号分组
                    stackVar.RemoveAt(stackVar.Count - 1);
                }
                else
                {
                    resultSB.AppendLine("有多余的右大括号。");
                    return -1;
                }
            }
            else if (container.Operator == Symbol.Comma &&
                    stackVar.Count > 0 && stackVar.Last().Item2 == 3)
            {
                // 处理最外层
                if (stackVar.Count == 1)
                {
                    // A comma directly inside the outermost brace ends one element; a comma
                    // outside braces is left in place and never reduced.
                    innerEnd = nodes.Keys[index - 1];
                    // 修正当前的循环值
                    // 删除左右括号
                    nodes.Remove(nodes.Keys[index]);
                    // Also drops the left brace; for later commas it is already gone and Remove
                    // finds nothing.
                    nodes.Remove(stackVar[0].Item1);

                    // 进行范围内处理并返回最终化简结果键
                    int lastKeyIndex = nodes.Keys.IndexOf(groupComma.Last());
                    // Reduces the element that has just ended.
                    prev = GoGrammar(groupComma.Last(), innerEnd);
                    if (prev == -1)
                    {
                        resultSB.AppendLine("大括号里缺少内容。");
                        return -1;
                    }
                    groupComma.Remove(groupComma.Last());
                    groupComma.Add(prev);
                    // Resumes at the reduced element and records the node after it, the next
                    // element's first node, as that element's start.
                    index = lastKeyIndex;
                    groupComma.Add(nodes.Keys.ElementAtOrDefault(index + 1));
                }
            }


        }
        // A bracket still open after the scan, as in (1+2, is unclosed.
        if (stackVar.Count > 0)
        {
            resultSB.AppendLine("有多余的左括号。");
            return -1;
        }
        bool again;
        // Operator tiers from tightest to loosest: power, prefix operators, multiplicative,
        // additive, concatenation. The do loop repeats every tier while any reduction happened, so
        // a reduction in a looser tier can enable one in a tighter tier on the next round; in
        // 1+2*3 the multiplicative pass builds 2*3 before the additive pass joins 1 to it.
        do
        {
            again = false;
            // 按照完整顺序化简
            for (index = startIndex + 1; index < nodes.Keys.Count - 1 && nodes.Keys[index + 1] <= end; index++)
            {
                // 得到未化简完成的三个元素的键(表达式中实际位置)
                int pre = nodes.Keys[index - 1];
                int post = nodes.Keys[index + 1];
                int single = nodes.Keys[index];
                // 得到未化简完成的三个元素
                GTreeNode left = nodes[pre];
                GTreeNode right = nodes[post];
                GTreeNode operatorN = nodes[single];

                // 优先处理乘方运算。
                // 替换其中的一部分到树节点里
                if (operatorN.Operator == Symbol.Power &&
                    left.IsTerm && right.IsTerm)
                {
                    // Binary reductions need terms on both sides and put the new Term at the
                    // operator's key; power goes before prefix minus, so -2^2 becomes the negation
                    // of 2^2.
                    GTreeNode gNode = new GTreeNode(Symbol.Term, new MEmpty());
                    gNode.Terms = new GTreeNode[] { left, right, operatorN };
                    nodes.Remove(pre);
                    nodes.Remove(single);
                    nodes.Remove(post);
                    nodes.Add(single, gNode);

                    prev = single;
                    // The three nodes collapse into one at position index-1, so index-- plus the
                    // loop's ++ lands on the next operator with the new Term as its left operand;
                    // same-tier operators thus group from the left, 2^3^2 as (2^3)^2 and 8-4-2 as
                    // (8-4)-2.
                    index--;
                    again = true;
                }
            }
            // This tier starts at the range's first node, which has no left neighbour inside the
            // range.
            for (index = startIndex; index < nodes.Keys.Count - 1 && nodes.Keys[index + 1] <= end; index++)
            {
                // 得到未化简完成的三个元素的键(表达式中实际位置)
                int pre = index == startIndex ? -1 : nodes.Keys[index - 1];
                int post = nodes.Keys[index + 1];
                int single = nodes.Keys[index];
                // 得到未化简完成的三个元素
                GTreeNode left = index == startIndex ? null : nodes[pre];
                GTreeNode right = nodes[post];
                GTreeNode operatorN = nodes[single];
                if (operatorN.Operator == Symbol.Minus ||
                    operatorN.Operator == Symbol.MinusV2 ||
                    operatorN.Operator == Symbol.MinusV3 ||
                    operatorN.Operator == Symbol.LengthV2 ||
                    operatorN.Operator == Symbol.NormalizeV2 ||
                    operatorN.Operator == Symbol.LengthV3 ||
                    operatorN.Operator == Symbol.NormalizeV3)
                {
                    // Prefix use: the operator opens the range or follows a non-operand, and its
                    // operand is already a term; in 1-2 the left side is a term so the minus waits
                    // for the additive tier, while in 1--2 the second minus negates 2.
                    if (left == null || !left.IsTerm)
                    {
                        if (right.IsTerm)
                        {
                            GTreeNode gNode = new GTreeNode(Symbol.Term, new MEmpty());
                            // Minus variants become their Negate symbols; length and normalize
                            // keep their own symbol as one-operand operators.
                            GTreeNode negNode = new GTreeNode(
                                    operatorN.Operator == Symbol.Minus
                                    ? Symbol.Negate
                                    : operatorN.Operator == Symbol.MinusV2
                                    ? Symbol.NegateV2
                                    : operatorN.Operator == Symbol.MinusV3
                                    ? Symbol.NegateV3
                                    : operatorN.Operator, new MEmpty()
                                    );
                            // One-operand Terms hold the operand, then the operator.
                            gNode.Terms = new GTreeNode[] { right, negNode };
                            nodes.Remove(single);
                            nodes.Remove(post);
                            nodes.Add(single, gNode);

                            prev = single;
                            index--;
                            again = true;
                        }
                    }
                }
            }

            for (index = startIndex + 1; index < nodes.Keys.Count - 1 && nodes.Keys[index + 1] <= end; index++)
            {
                // 得到未化简完成的三个元素的键(表达式中实际位置)
                int pre = nodes.Keys[index - 1];
                int post = nodes.Keys[index + 1];
                int single = nodes.Keys[index];
                // 得到未化简完成的三个元素
                GTreeNode left = nodes[pre];
                GTreeNode right = nodes[post];
                GTreeNode operatorN = nodes[single];
                if ((operatorN.Operator == Symbol.Multiply ||
                    operatorN.Operator == Symbol.Devide ||
                    operatorN.Operator == Symbol.Modulus ||
                    operatorN.Operator == Symbol.DevideInt ||
                    operatorN.Operator == Symbol.MultiplyNV2 ||
                    operatorN.Operator == Symbol.DevideNV2 ||
                    operatorN.Operator == Symbol.MultiplyIV2 ||
                    operatorN.Operator == Symbol.CrossV2 ||
                    operatorN.Operator == Symbol.DotV2 ||
                    operatorN.Operator == Symbol.MultiplyNV3 ||
                    operatorN.Operator == Symbol.DevideNV3 ||
                    operatorN.Operator == Symbol.CrossV3 ||
                    operatorN.Operator == Symbol.DotV3) && left.IsTerm && right.IsTerm)
                {
                    // Multiplicative tier, including integer division and the vector products.
                    GTreeNode gNode = new GTreeNode(Symbol.Term, new MEmpty());
                    gNode.Terms = new GTreeNode[] { left, right, operatorN };
                    nodes.Remove(pre);
                    nodes.Remove(single);
                    nodes.Remove(post);
                    nodes.Add(single, gNode);

                    prev = single;
                    index--;
                    again = true;
                }
            }

            // 按照完整顺序化简
            for (index = startIndex + 1; index < nodes.Keys.Count - 1 && nodes.Keys[index + 1] <= end; index++)
            {
                // 得到未化简完成的三个元素的键(表达式中实际位置)
                int pre = nodes.Keys[index - 1];
                int post = nodes.Keys[index + 1];
                int single = nodes.Keys[index];
                // 得到未化简完成的三个元素
                GTreeNode left = nodes[pre];
                GTreeNode right = nodes[post];
                GTreeNode operatorN = nodes[single];
                if ((operatorN.Operator == Symbol.Add ||
                    operatorN.Operator == Symbol.Minus ||
                    operatorN.Operator == Symbol.AddV2 ||
                    operatorN.Operator == Symbol.MinusV2 ||
                    operatorN.Operator == Symbol.AddV3 ||
                    operatorN.Operator == Symbol.MinusV3
                    ) && left.IsTerm && right.IsTerm)
                {
                    // Additive tier; any minus still here had a term on its left and is binary.
                    GTreeNode gNode = new GTreeNode(Symbol.Term, new MEmpty());
                    gNode.Terms = new GTreeNode[] { left, right, operatorN };
                    nodes.Remove(pre);
                    nodes.Remove(single);
                    nodes.Remove(post);
                    nodes.Add(single, gNode);

                    prev = single;
                    index--;
                    again = true;
                }
            }

            // 按照完整顺序化简
            for (index = startIndex + 1; index < nodes.Keys.Count - 1 && nodes.Keys[index + 1] <= end; index++)
            {
                // 得到未化简完成的三个元素的键(表达式中实际位置)
                int pre = nodes.Keys[index - 1];
                int post = nodes.Keys[index + 1];
                int single = nodes.Keys[index];
                // 得到未化简完成的三个元素
                GTreeNode left = nodes[pre];
                GTreeNode right = nodes[post];
                GTreeNode operatorN = nodes[single];
                if (operatorN.Operator == Symbol.Concat && left.IsTerm && right.IsTerm)
                {
                    // Concatenation binds loosest, so 1+2&x joins the sum with x.
                    GTreeNode gNode = new GTreeNode(Symbol.Term, new MEmpty());
                    gNode.Terms = new GTreeNode[] { left, right, operatorN };
                    nodes.Remove(pre);
                    nodes.Remove(single);
                    nodes.Remove(post);
                    nodes.Add(single, gNode);

                    prev = single;
                    index--;
                    again = true;
                }
            }
        } while (again);
        // prev is the key of the most recent reduction, or the range start if nothing reduced; an
        // operator left alone there, as in "-", is no value.
        return nodes[prev].IsTerm ? prev : -1;
    }
    /// <summary>
    /// Writes every leaf to Info in a depth-first walk; because Terms are in postfix order the
    /// listing reads as postfix, so 1+2*3 lists 1, 2, 3, Multiply, Add.
    /// </summary>
    public void PrintNodes()
    {
        void GoNode(GTreeNode n)
        {
            if (n.Terms != null)
            {
                foreach (GTreeNode gt in n.Terms)
                {
                    GoNode(gt);
                }
            } else
            {
                // Each leaf line shows its Index, its symbol and, unless empty, its value text.
                infoSB.AppendLine(string.Format("{0} {1} {2}", n.Index, n.Operator, n.Value is MEmpty ? "" : n.Value.AsString));
            }
        }
        foreach (GTreeNode n in nodes.Values)
        {
            GoNode(n);
        }
    }
    #endregion
    /// <summary>
    /// Masking and placeholder characters for the regex passes: Compiled marks consumed text, and
    /// Quote, SQuote and CQuote stand for escaped double quotes, single quotes and backticks until
    /// CompileAndReplace turns them back.
    /// </summary>
    public static char Compiled { get { return (char)255; } }
    public static char Quote { get { return (char)250; } }
    public static char SQuote { get { return (char)251; } }
    public static char CQuote { get { return (char)252; } }
}
