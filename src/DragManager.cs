using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The editor's hub: block catalog, registries of live blocks and drop targets, selection, clipboard,
/// drag state, the tree text that undo and saving use, and the scene parts the blocks reach.
/// Everything is static; the scene (or the editor's start) fills the scene references before Start.
///
/// Catalog (Resources/sets/instructset, CRLF lines; the interpreter reads only the first two fields):
///   number|Name|slots|style|tip
///   slots - default token of each fixed slot, comma separated ("4,4"); empty for none
///   style - layout rows separated by ';', each a comma separated list of ComposeType names
///           ("Text,Value,Text,Value;Inserts"); empty for none
///   tip   - tooltip text (the rest of the line)
///   A line with only number|Name gets no slots, no rows and an empty tip.
/// Templates (AllDragData[t].Src) are the inactive blocks listed in Templates, keyed by TokenIndex;
/// a template whose token has no catalog line gets an entry named after its GameObject.
///
/// Tree text (ToText/FromText): one line per block, parents before children,
///   "depth place Serial() [f:1] [m:MultiName]"
///   depth - 0 for a root, parent's depth + 1 for a child
///   place - r (root), s{i} (fixed slot i of the parent) or i (next child of the parent's InsertSlots)
/// </summary>
public class DragManager : MonoBehaviour
{
    public delegate List<long> ComplieHandler(DragExpression de);

    #region Catalog
    public static Dictionary<long, DragData> AllDragData = new Dictionary<long, DragData>();
    public static Dictionary<string, long> AllDragTokens = new Dictionary<string, long>();
    public static List<DragExpression> Templates = new List<DragExpression>();
    public static DragExpression EmptyRefSample;
    public static DragExpression EmptyValueSample;
    public static InsertEmpty InsertSample;
    public static Button SrcFolderCom;
    public static Texture SrcFoldDownPic;
    public static Texture SrcFoldUpPic;
    public static GameObject SrcBreakpoint;
    #endregion

    #region Registries
    public static DragExpression myWorld;
    public static DragExpression mySetup;
    /// <summary>Line number → statement block, filled by RefreshLine.</summary>
    public static Dictionary<int, DragExpression> AllCatalog = new Dictionary<int, DragExpression>();
    public static List<DragExpression> AllDrags = new List<DragExpression>();
    public static List<Empty> AllEmpties = new List<Empty>();
    public static List<InsertEmpty> AllInserts = new List<InsertEmpty>();
    public static int DragID;
    public static int InserID;
    #endregion

    #region Selection and clipboard
    public static bool MultiSelecting;
    public static List<DragExpression> SelectedDrags = new List<DragExpression>();
    public static bool MultiSelected => SelectedDrags.Count > 0;
    /// <summary>Frame drawn around the selection (optional).</summary>
    public static RectTransform Hilight;
    public static List<DragExpression> AllClipboards = new List<DragExpression>();
    public static Transform ClipboardContent;
    public static List<GameObject> DeleteClipComs = new List<GameObject>();
    public static bool AmCopying;
    #endregion

    #region Drag state
    public static bool AmDragging;
    public static DragOperateEnum CurrentFrom;
    public static DragOperateEnum CurrentTo;
    public static InsertEmpty CurrentInsert;
    public static Empty CurrentEmpty;
    public static string DragFromParent;
    public static int DragFromIndex;
    public static Vector2 DragFromPosition;
    public static string DragUnpackParent;
    public static int DragUnpackToIndex;
    public static float ScrollValue;
    #endregion

    #region Scene parts
    public static RectTransform MainRect;
    public static GameObject MainField;
    public static RectTransform MainEdge;
    public static GameObject ModuleField;
    /// <summary>Palette pages, one per module index; SelectModule shows one and makes it ModuleField.</summary>
    public static List<GameObject> ModuleFields = new List<GameObject>();
    public static RectTransform ModuleEdge;
    public static RectTransform ToolRect;
    public static GameObject RunningPoint;
    public static RectTransform RunningEdge;
    public static GameObject RunPauseCom;
    public static GameObject RunStopCom;
    public static GameObject RunOneCom;
    #endregion

    #region Run, debug and files
    public static bool AmDebugging;
    public static bool UseDebug;
    public static List<string[]> AllReferenceInfo = new List<string[]>();
    static Interpreter editorInterpreter;
    /// <summary>The editor's interpreter; without one (the player) it is April2's.</summary>
    public static Interpreter myInterpreter
    {
        get { return editorInterpreter ?? April2.myInterpreter; }
        set { editorInterpreter = value; }
    }
    public static ResManager myResManager;
    public static string myFilename;
    public static bool AddressIsReady;
    public static IPAddress LocalNetAddress;
    #endregion

    void Start()
    {
        LoadCatalog(Resources.Load<TextAsset>("sets/instructset").text);
        Operate.Clear();
        Operate.Ready = true;
        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            try { LocalNetAddress = Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork); }
            catch { LocalNetAddress = IPAddress.Loopback; }
            AddressIsReady = true;
        });
    }

    public static void LoadCatalog(string text)
    {
        AllDragData.Clear();
        AllDragTokens.Clear();
        foreach (string line in text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] f = line.Split(new[] { '|' }, 5);
            if (f.Length < 2) continue;
            var data = new DragData { Index = long.Parse(f[0]), Name = f[1], Slots = new long[0], Style = new ComposeType[0][], Tip = "" };
            if (f.Length > 2 && f[2].Length > 0) data.Slots = f[2].Split(',').Select(long.Parse).ToArray();
            if (f.Length > 3 && f[3].Length > 0)
                data.Style = f[3].Split(';').Select(r => r.Split(',').Select(c => (ComposeType)Enum.Parse(typeof(ComposeType), c)).ToArray()).ToArray();
            if (f.Length > 4) data.Tip = f[4];
            var mi = typeof(Compiler).GetMethod(data.Name, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(DragExpression) }, null);
            if (mi != null && mi.ReturnType == typeof(List<long>))
                data.OnCompile = (ComplieHandler)Delegate.CreateDelegate(typeof(ComplieHandler), mi);
            AllDragData[data.Index] = data;
            AllDragTokens[data.Name] = data.Index;
        }
        foreach (DragExpression t in Templates)
        {
            if (!AllDragData.ContainsKey(t.TokenIndex))
            {
                AllDragData[t.TokenIndex] = new DragData { Index = t.TokenIndex, Name = t.name, Slots = new long[0], Style = new ComposeType[0][], Tip = "" };
                AllDragTokens[t.name] = t.TokenIndex;
            }
            AllDragData[t.TokenIndex].Src = t;
        }
    }

    public static void SelectModule(int index)
    {
        for (int i = 0; i < ModuleFields.Count; i++)
            ModuleFields[i].SetActive(i == index);
        ModuleField = ModuleFields[index];
    }

    #region Selection
    public static void SetSelectDrags(List<DragExpression> drags)
    {
        foreach (DragExpression de in SelectedDrags)
            if (de != null) de.SetSelected(false);
        SelectedDrags = drags == null ? new List<DragExpression>() : new List<DragExpression>(drags);
        foreach (DragExpression de in SelectedDrags)
            de.SetSelected(true);
    }

    public static void DeselectDrags()
    {
        SetSelectDrags(null);
        SetHilight(null);
    }

    /// <summary>Frames the given blocks with Hilight (top-left pivot); null or empty hides it.</summary>
    public static void SetHilight(List<DragExpression> drags)
    {
        if (Hilight == null) return;
        bool show = drags != null && drags.Count > 0;
        Hilight.gameObject.SetActive(show);
        if (!show) return;
        var c = new Vector3[4];
        float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
        foreach (DragExpression de in drags)
        {
            de.Shape.GetWorldCorners(c);
            x0 = Mathf.Min(x0, c[0].x); y0 = Mathf.Min(y0, c[0].y);
            x1 = Mathf.Max(x1, c[2].x); y1 = Mathf.Max(y1, c[2].y);
        }
        Hilight.SetAsLastSibling();
        Hilight.pivot = new Vector2(0, 1);
        Hilight.position = new Vector3(x0, y1);
        Hilight.sizeDelta = new Vector2(x1 - x0, y1 - y0);
    }
    #endregion

    #region Lines, breakpoints, root
    public static void UpdateLineNumbers()
    {
        AllCatalog.Clear();
        if (myWorld != null) myWorld.RefreshLine(1);
    }

    /// <summary>Collects the lines of the numbered blocks that carry a breakpoint.</summary>
    public static void UpdateBreaks()
    {
        Compiler.AllBreakpoints.Clear();
        foreach (var p in AllCatalog)
            if (p.Key > 0 && p.Value != null && p.Value.Break)
                Compiler.AllBreakpoints.Add(p.Key);
    }

    /// <summary>Grows the program area to hold the world.</summary>
    public static void ComposeRoot()
    {
        if (myWorld == null || MainField == null) return;
        var rt = MainField.transform as RectTransform;
        Vector2 size = myWorld.Shape.sizeDelta + new Vector2(200, 200);
        rt.sizeDelta = new Vector2(Mathf.Max(rt.sizeDelta.x, size.x), Mathf.Max(rt.sizeDelta.y, size.y));
    }
    #endregion

    #region Packages (Multi / MultiSub)
    /// <summary>Packs the blocks, in order, into a new Multi (240) or MultiSub (241), closed as a unit.</summary>
    public static DragExpression MakeMulti(List<DragExpression> drags, string name, bool isSub)
    {
        DragExpression src = AllDragData[isSub ? 241 : 240].Src;
        DragExpression multi = NewBlock(src, MainRect);
        foreach (DragExpression de in drags)
            multi.InsertSlots.OnInsert(multi.InsertSlots.Inserts[multi.InsertSlots.SlotCount], de, false);
        SetMultiName(multi as IMulti, name);
        ComposeAll(multi);
        ClearMultiSlots(multi);
        return multi;
    }

    /// <summary>Moves the package's children into owner's InsertSlots at gap `at`, then drops the shell.</summary>
    public static void UnpackMultiDrag(IMulti multi, DragExpression owner, InsertEmpty at)
    {
        DragExpression m = multi.getDrag;
        InsertGroup group = owner.InsertSlots;
        DragUnpackParent = owner.gameObject.name;
        DragUnpackToIndex = group.Inserts.IndexOf(at);
        var children = new List<DragExpression>(m.InsertSlots.Slots);
        m.InsertSlots.Slots.Clear();
        for (int k = 0; k < children.Count; k++)
        {
            group.OnInsert(group.Inserts[DragUnpackToIndex + k], children[k], true);
            Register(children[k], true);
        }
        foreach (InsertEmpty ie in m.InsertSlots.Inserts)
            AllInserts.Remove(ie);
        AllDrags.Remove(m);
        Destroy(m.gameObject);
    }

    /// <summary>Takes the package's inner slots and gaps out of the drop targets (it moves as one unit).</summary>
    public static void ClearMultiSlots(DragExpression de)
    {
        Register(de, false);
    }

    /// <summary>Gives the copy left behind the package's name, and closes it like the original.</summary>
    public static void ReverseCopy(IMulti src, IMulti copy)
    {
        SetMultiName(copy, src.MultiName);
        ClearMultiSlots(copy.getDrag);
    }

    public static void BringFrontDelComs()
    {
        foreach (GameObject go in DeleteClipComs)
            go.transform.SetAsLastSibling();
    }

    static void SetMultiName(IMulti multi, string name)
    {
        multi.MultiName = name;
        multi.getDrag.transform.Find("C0").GetComponent<Text>().text = name;
    }

    /// <summary>Adds (on) or removes the Empties and gaps inside de to/from AllEmpties and AllInserts.</summary>
    static void Register(DragExpression de, bool on)
    {
        if (de.Slots != null)
            foreach (DragExpression s in de.Slots)
            {
                if (s is Empty e)
                {
                    AllEmpties.Remove(e);
                    if (on) AllEmpties.Add(e);
                }
                else if (s != null) Register(s, on);
            }
        if (de.InsertSlots != null)
        {
            foreach (InsertEmpty ie in de.InsertSlots.Inserts)
            {
                AllInserts.Remove(ie);
                if (on) AllInserts.Add(ie);
            }
            foreach (DragExpression c in de.InsertSlots.Slots)
                Register(c, on);
        }
    }
    #endregion

    #region Tree text
    public static string ToText(DragExpression de)
    {
        var sb = new StringBuilder();
        WriteText(sb, de, 0, "r");
        return sb.ToString();
    }

    static void WriteText(StringBuilder sb, DragExpression de, int depth, string place)
    {
        sb.Append(depth).Append(' ').Append(place).Append(' ').Append(de.Serial());
        if (de.InsertSlots != null && de.InsertSlots.AmFolded) sb.Append(" f:1");
        if (de is IMulti m && !string.IsNullOrEmpty(m.MultiName)) sb.Append(" m:").Append(m.MultiName);
        sb.Append('\n');
        if (de.Slots != null)
            for (int i = 0; i < de.Slots.Count; i++)
                if (de.Slots[i] != null && !(de.Slots[i] is Empty))
                    WriteText(sb, de.Slots[i], depth + 1, "s" + i);
        if (de.InsertSlots != null)
            foreach (DragExpression c in de.InsertSlots.Slots)
                WriteText(sb, c, depth + 1, "i");
    }

    public static DragExpression FromText(string text)
    {
        return FromTexts(text)[0];
    }

    /// <summary>
    /// Rebuilds every root of the text from the templates under MainField, with the saved names,
    /// values, fold states and root positions. Blocks whose token has no template are skipped.
    /// </summary>
    public static DragExpression[] FromTexts(string text)
    {
        var roots = new List<DragExpression>();
        var rootPositions = new List<Vector3>();
        var path = new List<DragExpression>();
        var folds = new List<DragExpression>();
        foreach (string line in text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] words = line.Split(' ');
            int depth = int.Parse(words[0]);
            string[] rest = words.Skip(2).ToArray();
            var dt = new DragText(rest);
            DragExpression parent = depth > 0 ? path[depth - 1] : null;
            DragExpression de = depth == 0 || parent != null ? LoadBlock(dt, rest.Any(w => w.Length > 4 && w.StartsWith("v:(") && w[4] == ')')) : null;
            path.RemoveRange(depth, path.Count - depth);
            path.Add(de);
            if (de == null) continue;
            if (depth == 0)
            {
                roots.Add(de);
                rootPositions.Add(new Vector3(dt.X, dt.Y));
            }
            else if (words[1] == "i")
                parent.InsertSlots.OnInsert(parent.InsertSlots.Inserts[parent.InsertSlots.SlotCount], de, false);
            else
                parent.OnAttach(parent.Empties[int.Parse(words[1].Substring(1))], de, false);
            if (dt.Folded) folds.Add(de);
        }
        foreach (DragExpression r in roots)
            ComposeAll(r);
        foreach (DragExpression f in folds)
            if (f.InsertSlots != null) f.InsertSlots.OnFold();
        for (int i = 0; i < roots.Count; i++)
            roots[i].Shape.position = rootPositions[i];
        return roots.ToArray();
    }

    static DragExpression LoadBlock(DragText dt, bool hasValue)
    {
        if (!AllDragData.TryGetValue(dt.Index, out DragData data) || data.Src == null) return null;
        DragExpression de = NewBlock(data.Src, MainField.transform);
        de.gameObject.name = dt.DragName;
        Match id = Regex.Match(dt.DragName, @"^Drag(\d+)_");
        if (id.Success)
        {
            de.ID = int.Parse(id.Groups[1].Value);
            DragID = Math.Max(DragID, de.ID);
        }
        if (hasValue)
        {
            if (dt.Data == null) de.Content = null;
            else de.OnLoad(dt.Data);
        }
        if (de is IMulti m && dt.MultiName.Length > 0) SetMultiName(m, dt.MultiName);
        return de;
    }

    /// <summary>A fresh program block from a template (registered, not laid out).</summary>
    static DragExpression NewBlock(DragExpression src, Transform parent)
    {
        DragExpression de = Instantiate(src.gameObject, parent).GetComponent<DragExpression>();
        de.gameObject.SetActive(true);
        de.isDragSrc = false;
        de.canDrag = true;
        de.OnCreate(src, false);
        return de;
    }

    /// <summary>Lays out a subtree from the leaves up.</summary>
    static void ComposeAll(DragExpression de)
    {
        if (de.Slots != null)
            foreach (DragExpression s in de.Slots)
                if (s != null && !(s is Empty)) ComposeAll(s);
        if (de.InsertSlots != null)
            foreach (DragExpression c in de.InsertSlots.Slots)
                ComposeAll(c);
        de.OnCompose();
    }
    #endregion

    #region Files and messages
    /// <summary>The program's own resource folder: dir\name_资源.</summary>
    public static string PrivatePath(string filename)
    {
        return Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_资源";
    }

    /// <summary>The shared resource folder beside the program: dir\共享资源.</summary>
    public static string SharedPath(string filename)
    {
        return Path.GetDirectoryName(filename) + "\\共享资源";
    }

    public static int MsgBox(string text, string caption, MsgBoxIcon icon)
    {
        return April2.MsgBox(text, caption, icon == MsgBoxIcon.Question ? 1 : 0);
    }
    #endregion
}
