/*
 * Loads the block catalog, builds every template block, slot sample and palette page in code,
 * keeps the static registries of live blocks, drop targets, selection and clipboard, and turns
 * block trees into the indented tree text and back for files, clipboard and undo. Start empties
 * every registry, finds the scene objects by name and then has to run LoadCatalog, BuildSamples,
 * the templates, BuildPalette and NewWorld in that order, because each step reads what the one
 * before it filled. The EditLoop coroutine runs EditFrame every frame for the rubber band and the
 * context menu. The clipboard is kept in a file beside the editor, and the project list and saves
 * use ProjectFolder.
 */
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
using UnityEngine.EventSystems;
using December;

/// <summary>
/// The editor's hub: block catalog, registries of live blocks and drop targets, selection, clipboard,
/// drag state, the tree text that undo and saving use, and the scene parts the blocks reach.
/// Unity calls Start and Update; Start finds the scene objects by name, builds the block templates,
/// the palette and the world, and wires the toolbar.
///
/// Catalog (Resources/sets/instructset, CRLF lines; the interpreter reads only the first two fields):
///   number|Name|class|base|module|slots|rows|value|tip
///   class  - the block's class (DragExecution, DragSolver, DragSub, Subs, Empty, Multi, MultiSub, Palette, Align,
///            KeyIndex, V3Axis, Picture, Sound, Movie, Model, LocalNetAddress); empty: a handler with no block
///   base   - the drop category (BaseTokenIndex): 2 expression, 3 statement, 34 sub
///   module - the palette category (DragModule.Index) that offers the block; empty for none
///   slots  - default token of each fixed slot, comma separated ("6,4"); 6 gives the reference-looking slot
///   rows   - layout rows separated by ';', cells by ','; Value, Reference and Input are those cells,
///            Inserts:N a list accepting category N, anything else a Text cell with that caption
///   value  - default value in the tree text's word form ("(n)0", "(s)a"); empty for none
///   tip    - tooltip text (the rest of the line; may be empty)
///   A line with only number|Name is a handler without a block; Compile handlers bind by name to
///   Compiler's List&lt;long&gt; Name(DragExpression).
///
/// Tree text (ToText/FromText): one line per block, parents before children,
///   "depth place Serial() [f:1] [m:MultiName]"
///   depth - 0 for a root, parent's depth + 1 for a child
///   place - r (root), s{i} (fixed slot i of the parent) or i (next child of the parent's InsertSlots)
/// A program file (.hps) holds the world's tree and then each free block's tree.
/// </summary>
public partial class DragManager : MonoBehaviour
{
    /// <summary>
    /// LoadCatalog binds a catalog entry to a public static method of Compiler with the entry's
    /// name, one DragExpression parameter and a List&lt;long&gt; result.
    /// </summary>
    public delegate List<long> CompileHandler(DragExpression de);

    #region Catalog
    /// <summary>
    /// Keyed by catalog number. AllDragTokens maps each name back to its number; a later line with
    /// the same number or name replaces the earlier one.
    /// </summary>
    public static Dictionary<long, DragData> AllDragData = new Dictionary<long, DragData>();
    public static Dictionary<string, long> AllDragTokens = new Dictionary<string, long>();
    /// <summary>The catalog fields of each block (class, base, module, slots, rows, value, tip).</summary>
    static Dictionary<long, string[]> blockLines = new Dictionary<long, string[]>();
    /// <summary>
    /// One inactive block for each catalog line whose class is not Empty, kept under the hidden
    /// Templates holder; AllDragData[n].Src points at them and every new block is instantiated from
    /// one.
    /// </summary>
    public static List<DragExpression> Templates = new List<DragExpression>();
    /// <summary>
    /// BuildSamples fills these; BuildTemplate puts a copy of EmptyRefSample in slots whose default
    /// token is TokenEnum.Reference, and a copy of EmptyValueSample everywhere else.
    /// </summary>
    public static DragExpression EmptyRefSample;
    public static DragExpression EmptyValueSample;
    public static InsertEmpty InsertSample;
    /// <summary>
    /// The fold button, its two blank 16×16 textures and the breakpoint dot, also made by
    /// BuildSamples.
    /// </summary>
    public static Button SrcFolderCom;
    public static Texture SrcFoldDownPic;
    public static Texture SrcFoldUpPic;
    public static GameObject SrcBreakpoint;
    #endregion

    #region Registries
    /// <summary>
    /// The root Subs block, which cannot be dragged. OpenProgram finds mySetup among its children.
    /// </summary>
    public static DragExpression myWorld;
    public static DragExpression mySetup;
    /// <summary>Line number → statement block, filled by RefreshLine.</summary>
    public static Dictionary<int, DragExpression> AllCatalog = new Dictionary<int, DragExpression>();
    /// <summary>
    /// Read by SelectIn, Unfolded and UnpackMultiDrag; entries can be destroyed objects, so
    /// SelectIn and Unfolded skip nulls.
    /// </summary>
    public static List<DragExpression> AllDrags = new List<DragExpression>();
    /// <summary>
    /// The drop targets: empty slots and list gaps. Register adds and removes them, and a package's
    /// inner targets are left out so that nothing can be dropped inside it.
    /// </summary>
    public static List<Empty> AllEmpties = new List<Empty>();
    public static List<InsertEmpty> AllInserts = new List<InsertEmpty>();
    /// <summary>
    /// LoadBlock raises DragID to the largest number it reads from a name of the form DragN_.
    /// </summary>
    public static int DragID;
    public static int InsertID;
    #endregion

    #region Selection and clipboard
    /// <summary>
    /// True while the left button holds a rubber band that started on the background.
    /// </summary>
    public static bool MultiSelecting;
    /// <summary>
    /// SetSelectDrags replaces this list with a copy of the one it is given, so changing the
    /// caller's list later does not change the selection.
    /// </summary>
    public static List<DragExpression> SelectedDrags = new List<DragExpression>();
    public static bool MultiSelected => SelectedDrags.Count > 0;
    /// <summary>Frame drawn around the selection and the rubber band.</summary>
    public static RectTransform Hilight;
    /// <summary>
    /// Packages shown in the clipboard panel, in display order; SaveClipboard writes them to
    /// ClipboardFile in this order.
    /// </summary>
    public static List<DragExpression> AllClipboards = new List<DragExpression>();
    public static Transform ClipboardContent;
    /// <summary>
    /// The delete buttons LayClipboard builds; button i removes AllClipboards[i].
    /// </summary>
    public static List<GameObject> DeleteClipComs = new List<GameObject>();
    public static bool AmCopying;
    #endregion

    #region Drag state
    /// <summary>
    /// While this is set, a left press does not start a rubber band.
    /// </summary>
    public static bool AmDragging;
    public static DragOperateEnum CurrentFrom;
    public static DragOperateEnum CurrentTo;
    public static InsertEmpty CurrentInsert;
    public static Empty CurrentEmpty;
    public static string DragFromParent;
    public static int DragFromIndex;
    public static Vector2 DragFromPosition;
    /// <summary>
    /// UnpackMultiDrag stores the receiving block's object name and the gap index the package's
    /// children were inserted at.
    /// </summary>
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
    /// <summary>
    /// While true, RunLoop hands the current breakpoints to the interpreter each frame; OnRunExit
    /// clears it.
    /// </summary>
    public static bool AmDebugging;
    public static bool UseDebug;
    /// <summary>
    /// RunCom copies this list into the interpreter's AllDebugNames.
    /// </summary>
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
    /// <summary>
    /// Set by the thread-pool task in Start after LocalNetAddress is written, so LocalNetAddress is
    /// only filled in once this is true.
    /// </summary>
    public static bool AddressIsReady;
    public static IPAddress LocalNetAddress;
    /// <summary>Extension of the editor's program files.</summary>
    public const string ProgramExtension = ".hps";
    #endregion

    static GameObject projectEdge, clipboardEdge, nameDialog;
    static InputField nameInput;
    static Text projectFolderText;
    static Transform projectContent;
    static GameObject srcProjectItem;
    static DragContextMenu contextMenu;
    /// <summary>
    /// Screen point where the current rubber band started.
    /// </summary>
    static Vector2 bandStart;
    /// <summary>Where the copied blocks are kept, shared by every editor started from this folder.</summary>
    static string ClipboardFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "剪贴板.txt");
    /// <summary>The project folder: that of the open program, or 我的程序 beside the editor.</summary>
    public static string ProjectFolder => myFilename != null ? Path.GetDirectoryName(myFilename) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "我的程序");

    /// <summary>
    /// Static fields keep their values across scene loads, so every registry and flag is reset
    /// before anything is built.
    /// </summary>
    void Start()
    {
        AllCatalog.Clear(); AllDrags.Clear(); AllEmpties.Clear(); AllInserts.Clear(); Templates.Clear();
        SelectedDrags.Clear(); AllClipboards.Clear(); DeleteClipComs.Clear(); ModuleFields.Clear();
        DragID = InsertID = 0;
        AmDragging = MultiSelecting = AmDebugging = AmCopying = false;
        myFilename = null;
        // MainEdge is the Canvas itself; the template holder is parented to it.
        MainEdge = (RectTransform)GameObject.Find("Canvas").transform;
        MainField = GameObject.Find("MainField");
        MainRect = (RectTransform)MainField.transform;
        ModuleEdge = (RectTransform)GameObject.Find("ModulePanel").transform;
        ToolRect = (RectTransform)GameObject.Find("ToolPanel").transform;
        RunningPoint = GameObject.Find("RunningPoint");
        RunningEdge = (RectTransform)RunningPoint.transform;
        RunPauseCom = GameObject.Find("PauseCom");
        RunStopCom = GameObject.Find("StopCom");
        RunOneCom = GameObject.Find("DebugRunOneCom");
        Hilight = (RectTransform)GameObject.Find("Hilight").transform;
        ClipboardContent = GameObject.Find("ClipboardContent").transform;
        clipboardEdge = GameObject.Find("ClipboardEdge");
        projectEdge = GameObject.Find("ProjectEdge");
        projectContent = GameObject.Find("ProjectContent").transform;
        projectFolderText = GameObject.Find("ProjectFolderText").GetComponent<Text>();
        srcProjectItem = GameObject.Find("SrcProjectItem");
        nameDialog = GameObject.Find("NameDialog");
        nameInput = GameObject.Find("NameInput").GetComponent<InputField>();
        contextMenu = GameObject.Find("DragContextMenu").GetComponent<DragContextMenu>();
        // GameObject.Find skips inactive objects, so the marker and the Hilight frame are found
        // above and only hidden here; the name dialog is hidden later for the same reason.
        RunningPoint.SetActive(false);
        Hilight.gameObject.SetActive(false);

        // LoadCatalog must come first: BuildTemplate reads blockLines and AllDragData.
        LoadCatalog(Resources.Load<TextAsset>("sets/instructset").text);
        // The holder is inactive, so every template under it is inactive in the hierarchy and
        // neither shows nor takes clicks.
        var holder = new GameObject("Templates", typeof(RectTransform));
        holder.transform.SetParent(MainEdge, false);
        holder.SetActive(false);
        // The samples must exist before the templates, because BuildTemplate instantiates
        // EmptyValueSample, EmptyRefSample and InsertSample.
        BuildSamples(holder.transform);
        foreach (var p in blockLines.Where(p => p.Value[2] != "Empty"))
            Templates.Add(BuildTemplate(AllDragData[p.Key], p.Value, holder.transform));
        // Src is set only after every template is built. BuildPalette and NewWorld both read Src,
        // so they come after.
        foreach (DragExpression t in Templates)
            AllDragData[t.TokenIndex].Src = t;
        AllDragData[TokenEnum.Empty].Src = EmptyValueSample;
        BuildPalette();
        NewWorld();

        Wire("NewCom", NewProgram);
        Wire("OpenCom", ShowProject);
        Wire("SaveCom", Save);
        Wire("SaveAsCom", SaveAs);
        Wire("ProjectCom", ShowProject);
        // The project and clipboard panels are shown and hidden by sliding them between x 0 and x
        // -420, not by deactivating them.
        Wire("ExitProjectCom", () => projectEdge.GetComponent<RectTransform>().anchoredPosition = new Vector2(-420, 0));
        Wire("NameOK", NameOK);
        Wire("NameCancel", () => nameDialog.SetActive(false));
        Wire("UndoCom", Operate.Undo);
        Wire("RedoCom", Operate.Redo);
        Wire("CopyCom", () => CopySelection(false));
        Wire("CutCom", () => CopySelection(true));
        Wire("DeleteCom", DeleteSelection);
        Wire("ClipboardCom", () => clipboardEdge.GetComponent<RectTransform>().anchoredPosition = Vector2.zero);
        Wire("ExitClipboardCom", () => clipboardEdge.GetComponent<RectTransform>().anchoredPosition = new Vector2(-420, 0));
        Wire("RefreshClipboardCom", RefreshClipboard);
        // Flips the breakpoint of each selected block; the next UpdateBreaks picks up the change.
        Wire("BreakItem", () => { foreach (DragExpression de in SelectedDrags) de.Break = !de.Break; HideMenu(); });
        Wire("CopyItem", () => { CopySelection(false); HideMenu(); });
        Wire("DeleteItem", () => { DeleteSelection(); HideMenu(); });
        Wire("ContextBackRect", HideMenu);
        nameDialog.SetActive(false);
        RefreshClipboard();
        StartCoroutine(EditLoop());

        // The undo history is emptied after the world is built, and only then is Operate marked
        // ready.
        Operate.Clear();
        Operate.Ready = true;
        // The host lookup runs on a thread-pool thread. First takes the first IPv4 address; when
        // there is none First throws, and the catch falls back to loopback, as it does when the
        // lookup itself fails.
        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            try { LocalNetAddress = Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork); }
            catch { LocalNetAddress = IPAddress.Loopback; }
            AddressIsReady = true;
        });
    }

    /// <summary>
    /// Every frame after Update: the rubber-band selection on the program area, and the context menu on a right
    /// click beside a selection.
    /// </summary>
    System.Collections.IEnumerator EditLoop()
    {
        while (true)
        {
            EditFrame();
            yield return null;
        }
    }

    /// <summary>
    /// Three steps per frame: starting a band, updating or ending it, then the right-click menu.
    /// </summary>
    static void EditFrame()
    {
        Vector2 mouse = Input.mousePosition;
        // A left press on the background, outside a drag, clears the selection and starts a band
        // at the pointer.
        if (Input.GetMouseButtonDown(0) && !AmDragging && OnBackground(mouse))
        {
            DeselectDrags();
            MultiSelecting = true;
            bandStart = mouse;
        }
        if (MultiSelecting)
        {
            // a is the lower-left and b the upper-right screen corner: a band from (100,300) to
            // (250,120) gives a=(100,120) and b=(250,300).
            Vector2 a = Vector2.Min(bandStart, mouse), b = Vector2.Max(bandStart, mouse);
            Hilight.gameObject.SetActive(true);
            Hilight.SetAsLastSibling();
            // With the pivot at the top-left, the frame is placed at (a.x, b.y) and sized b − a,
            // 150×180 in the example above.
            Hilight.pivot = new Vector2(0, 1);
            Hilight.position = new Vector3(a.x, b.y);
            Hilight.sizeDelta = b - a;
            // Releasing the button ends the band and selects what it covered.
            if (!Input.GetMouseButton(0))
            {
                MultiSelecting = false;
                SelectIn(a, b);
            }
        }
        // A right release on the background while something is selected opens the menu with Break,
        // Copy and Delete at the pointer.
        if (Input.GetMouseButtonUp(1) && MultiSelected && OnBackground(mouse))
        {
            contextMenu.MenuEdge.position = mouse;
            contextMenu.Show(DragContextMenu.ContextFlag.Break | DragContextMenu.ContextFlag.Copy | DragContextMenu.ContextFlag.Delete);
            contextMenu.MenuEdge.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Needs an active object with that name carrying a Button, since GameObject.Find skips
    /// inactive objects.
    /// </summary>
    static void Wire(string name, UnityEngine.Events.UnityAction action)
    {
        GameObject.Find(name).GetComponent<Button>().onClick.AddListener(action);
    }

    /// <summary>The point is on the program area's background, or on a block that cannot be dragged (world, Setup).</summary>
    static bool OnBackground(Vector2 p)
    {
        var hits = new List<RaycastResult>();
        // RaycastAll sorts its results so that hits[0] is the topmost UI object under the point.
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = p }, hits);
        // A point over no UI at all is not background.
        if (hits.Count == 0) return false;
        var de = hits[0].gameObject.GetComponent<DragExpression>();
        // Empty slots are excluded, so a right click on an empty slot never counts as background.
        return hits[0].gameObject.name == "MainBack" || de != null && !de.canDrag && !(de is Empty);
    }

    /// <summary>Selects the statements whose top-left corner lies in the band: a run of siblings of the outermost list.</summary>
    static void SelectIn(Vector2 a, Vector2 b)
    {
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so c[1] is a
        // block's top-left corner.
        var c = new Vector3[4];
        // Candidates are program blocks (not templates or clipboard sources) that sit in a
        // statement list, can be dragged and are active.
        var hits = AllDrags.Where(de => de != null && de.isInInsert && de.canDrag && de.Parent != null && de.gameObject.activeInHierarchy && !de.isDragSrc)
            .Where(de => { de.Shape.GetWorldCorners(c); return c[1].x >= a.x && c[1].x <= b.x && c[1].y >= a.y && c[1].y <= b.y; }).ToList();
        if (hits.Count == 0) { DeselectDrags(); return; }
        // The hit with the fewest ancestors decides the list; OrderBy is stable, so among equal
        // depths the first in AllDrags wins.
        DragExpression top = hits.OrderBy(de => { int d = 0; for (var p = de.Parent; p != null; p = p.Parent) d++; return d; }).First();
        var slots = top.Parent.InsertSlots.Slots;
        // Only hits in that same list count, and the selection covers every sibling between the
        // lowest and highest index: hits at 2 and 5 give GetRange(2, 4), the statements 2 to 5.
        var idx = hits.Where(de => de.Parent == top.Parent).Select(de => slots.IndexOf(de)).ToList();
        var list = slots.GetRange(idx.Min(), idx.Max() - idx.Min() + 1);
        SetSelectDrags(list);
        SetHilight(list);
    }

    static void HideMenu()
    {
        // Closing the menu hides each of its item rects and its backdrop.
        foreach (var r in new[] { contextMenu.BreakRect, contextMenu.CopyRect, contextMenu.DeleteRect, contextMenu.BackRect })
            r.gameObject.SetActive(false);
    }

    public static void LoadCatalog(string text)
    {
        AllDragData.Clear();
        AllDragTokens.Clear();
        blockLines.Clear();
        // Lines are split on CRLF only, so a catalog saved with bare LF reads as one long line;
        // blank lines are dropped.
        foreach (string line in text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            // A count of 9 keeps any '|' inside the tip, the last field, as part of the tip.
            string[] f = line.Split(new[] { '|' }, 9);
            if (f.Length < 2) continue;
            // The number field must parse as a long; long.Parse throws otherwise and the rest of
            // the catalog is not read.
            var data = new DragData { Index = long.Parse(f[0]), Name = f[1], Slots = new long[0], Style = new ComposeType[0][], Tip = "" };
            // Only complete 9-field lines get slots, rows and tip; lines with 2 to 8 fields load
            // as handlers with none.
            if (f.Length == 9)
            {
                if (f[5].Length > 0) data.Slots = f[5].Split(',').Select(long.Parse).ToArray();
                if (f[6].Length > 0)
                    data.Style = f[6].Split(';').Select(r => r.Split(',').Select(CellType).ToArray()).ToArray();
                data.Tip = f[8];
                // Only lines with a class get a template in Start, and only they can appear on a
                // palette page.
                if (f[2].Length > 0) blockLines[data.Index] = f;
            }
            // Every line, block or not, looks for its compile handler by name; a method whose
            // result is not List<long> is ignored.
            var mi = typeof(Compiler).GetMethod(data.Name, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(DragExpression) }, null);
            if (mi != null && mi.ReturnType == typeof(List<long>))
                data.OnCompile = (CompileHandler)Delegate.CreateDelegate(typeof(CompileHandler), mi);
            AllDragData[data.Index] = data;
            AllDragTokens[data.Name] = data.Index;
        }
    }

    /// <summary>
    /// "Inserts:3" gives Inserts; Value, Reference and Input are parsed by name, so ComposeType
    /// must have those members; any other caption is a Text cell.
    /// </summary>
    static ComposeType CellType(string cell)
    {
        if (cell.StartsWith("Inserts")) return ComposeType.Inserts;
        return cell == "Value" || cell == "Reference" || cell == "Input" ? (ComposeType)Enum.Parse(typeof(ComposeType), cell) : ComposeType.Text;
    }

    #region Templates and palette
    /// <summary>
    /// Picked by the module number modulo 13, so module 13 takes the first colour again.
    /// </summary>
    static readonly Color[] ModuleColors =
    {
        new Color(1f, 0.85f, 0.4f), new Color(0.55f, 0.8f, 1f), new Color(0.75f, 0.6f, 1f), new Color(0.5f, 0.9f, 0.5f),
        new Color(1f, 0.65f, 0.5f), new Color(0.95f, 0.75f, 0.9f), new Color(0.6f, 0.9f, 0.85f), new Color(0.9f, 0.9f, 0.6f),
        new Color(0.7f, 0.85f, 0.6f), new Color(1f, 0.7f, 0.7f), new Color(0.7f, 0.75f, 0.95f), new Color(0.8f, 0.8f, 0.8f),
        new Color(0.85f, 0.7f, 0.55f),
    };
    /// <summary>
    /// The dropdown's options when a DragEnumeration class gives no ItemList: the nine alignment
    /// positions.
    /// </summary>
    static readonly string[] AlignItems = { "左上", "上", "右上", "左", "中", "右", "左下", "下", "右下" };

    /// <summary>A UI child placed from its parent's top-left corner, y down.</summary>
    static GameObject Part(string name, Transform parent, float w, float h, float x = 0, float y = 0)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        // Anchors and pivot all at the top-left make anchoredPosition (x, −y) measured from the
        // parent's top-left: x=8, y=4 places the part at (8, −4).
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = new Vector2(x, -y);
        rt.sizeDelta = new Vector2(w, h);
        return go;
    }

    static Text Label(string name, Transform parent, string text, float x = 0, float y = 0)
    {
        var t = Part(name, parent, 10, 18, x, y).AddComponent<Text>();
        t.text = text;
        // Labels do not catch raycasts, so clicks pass through to the block underneath.
        t.raycastTarget = false;
        // The fitter is applied at once, so the label has its text's size now rather than after
        // the next layout pass.
        var fit = t.gameObject.AddComponent<ContentSizeFitter>();
        fit.horizontalFit = fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        fit.SetLayoutHorizontal();
        fit.SetLayoutVertical();
        return t;
    }

    /// <summary>
    /// A 22-pixel-high box with an Image and a text child inset by (3, 2); BuildTemplate makes it
    /// 40 wide.
    /// </summary>
    static InputField Field(string name, Transform parent, float w, float x = 0, float y = 0)
    {
        var go = Part(name, parent, w, 22, x, y);
        go.AddComponent<Image>();
        var field = go.AddComponent<InputField>();
        field.textComponent = Label("Text", go.transform, "", 3, 2);
        return field;
    }

    /// <summary>Stands in for a listener that a block's prefab wires in the inspector: calls Method on Target.</summary>
    public class Relay : MonoBehaviour
    {
        public DragExpression Target;
        public string Method;
        /// <summary>
        /// GetMethod finds the target's public method by name, and Invoke passes no arguments, so
        /// the method must take no parameters.
        /// </summary>
        public void Call() { Target.GetType().GetMethod(Method).Invoke(Target, null); }
        /// <summary>
        /// The event's argument (dropdown index, edited text, pointer data) is dropped; the target
        /// reads the UI itself.
        /// </summary>
        public void Call<T>(T arg) { Call(); }
    }

    static Relay RelayTo(GameObject on, DragExpression target, string method)
    {
        var r = on.AddComponent<Relay>();
        r.Target = target;
        r.Method = method;
        return r;
    }

    static void OnPointerDown(GameObject go, Relay relay)
    {
        // Each call adds another EventTrigger component to the object.
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        entry.callback.AddListener(relay.Call<BaseEventData>);
        go.AddComponent<EventTrigger>().triggers.Add(entry);
    }

    /// <summary>The empty slot, gap, fold button and breakpoint samples that the blocks instantiate.</summary>
    static void BuildSamples(Transform holder)
    {
        // Value slots are white, reference slots pale orange.
        EmptyValueSample = BuildEmpty("EmptyValueSample", holder, Color.white);
        EmptyRefSample = BuildEmpty("EmptyRefSample", holder, new Color(1f, 0.9f, 0.7f));
        var gap = Part("InsertSample", holder, 200, 10);
        gap.AddComponent<Image>().color = InsertEmpty.DefaultColor;
        InsertSample = gap.AddComponent<InsertEmpty>();
        var fold = Part("Fold", holder, 16, 16);
        fold.AddComponent<RawImage>();
        SrcFolderCom = fold.AddComponent<Button>();
        SrcFoldDownPic = new Texture2D(16, 16) { name = "FoldDown" };
        SrcFoldUpPic = new Texture2D(16, 16) { name = "FoldUp" };
        SrcBreakpoint = Part("Breakpoint", holder, 12, 12);
        SrcBreakpoint.AddComponent<Image>().color = new Color(1, 0, 0);
        SrcBreakpoint.AddComponent<BreakPointToken>();
    }

    static Empty BuildEmpty(string name, Transform parent, Color color)
    {
        var go = Part(name, parent, 30, 22);
        go.AddComponent<Image>().color = color;
        var e = go.AddComponent<Empty>();
        // Empty lists rather than nulls, so code that walks Slots, Empties or AllTexts of a slot
        // finds no children.
        e.Slots = new List<DragExpression>();
        e.Empties = new Empty[0];
        e.AllTexts = new List<Text>();
        return e;
    }

    /// <summary>Builds the inactive template block of a catalog line, with the parts its class and rows need.</summary>
    static DragExpression BuildTemplate(DragData data, string[] f, Transform holder)
    {
        // The class field must name a type in the same assembly as DragExpression, since the
        // component is added by that name.
        string cls = f[2];
        var go = Part(data.Name, holder, 100, 30);
        go.AddComponent<Image>().color = f[4].Length > 0 ? ModuleColors[int.Parse(f[4]) % ModuleColors.Length] : new Color(0.9f, 0.9f, 0.9f);
        var de = (DragExpression)go.AddComponent(typeof(DragExpression).Assembly.GetType(cls));
        de.TokenIndex = data.Index;
        // The base field must be a number for any line with a class.
        de.BaseTokenIndex = long.Parse(f[3]);
        de.isDragSrc = de.canDrag = true;
        de.AllTexts = new List<Text>();
        de.Slots = new List<DragExpression>();
        // One entry per catalog slot. Each Value or Reference cell takes the next default from
        // data.Slots, so such cells may not outnumber the slots.
        de.Empties = new Empty[data.Slots.Length];
        // The default value goes through DragText as a "v:" word, e.g. "v:(n)0" or "v:(s)a".
        if (f[7].Length > 0) de.Content = new DragText(new[] { "v:" + f[7] }).Data;
        int slot = 0;
        // Rows and cells are flattened into one sequence here; the row structure is only kept in
        // data.Style.
        foreach (string cell in f[6].Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (cell == "Value" || cell == "Reference")
            {
                var e = UnityEngine.Object.Instantiate(data.Slots[slot] == TokenEnum.Reference ? EmptyRefSample : EmptyValueSample, go.transform);
                // Slots are named Empty0, Empty1, … in cell order.
                e.name = "Empty" + slot;
                e.Parent = de;
                ((Empty)e).defaultType = data.Slots[slot];
                de.Empties[slot] = (Empty)e;
                de.Slots.Add(e);
                slot++;
            }
            else if (cell == "Input")
            {
                de.HasInput = true;
                de.ContentInput = Field("Input", go.transform, 40);
                de.ContentFitter = de.ContentInput.gameObject.AddComponent<InputContentFitter>();
                // The input shows the template's default content, or nothing when there is none.
                de.ContentInput.text = de.Content?.AsString ?? "";
                de.ContentFitter.CalculateLayoutInputHorizontal();
            }
            else if (cell.StartsWith("Inserts"))
            {
                var g = Part("Inserts", go.transform, 200, 10);
                de.InsertSlots = g.AddComponent<InsertGroup>();
                // Substring(8) skips "Inserts:", so "Inserts:3" accepts category 3.
                de.InsertSlots.InsertType = long.Parse(cell.Substring(8));
                de.InsertSlots.Parent = de;
                var gap = UnityEngine.Object.Instantiate(InsertSample.gameObject, g.transform);
                // Each list starts with a single gap, Insert0.
                gap.name = "Insert0";
                de.InsertSlots.Inserts.Add(gap.GetComponent<InsertEmpty>());
            }
            else de.AllTexts.Add(Label("C" + de.AllTexts.Count, go.transform, cell));
        }
        // Statement and sub blocks get a line-number label left of the block at (−34, 4);
        // RefreshLine writes into it.
        if (de is DragExecution || de is DragSub)
            de.LineNumber = Label("LineNumber", go.transform, "", -34, 4);
        if (de is DragEnumeration en)
        {
            var dd = Part("Dropdown", go.transform, 90, 22, 8, 4);
            dd.AddComponent<Image>();
            var dropdown = dd.AddComponent<Dropdown>();
            dropdown.captionText = Label("Caption", dd.transform, "", 3, 2);
            // These options are only placeholders when ItemList is set: DragEnumeration.Start
            // replaces them with ItemList.
            dropdown.AddOptions((en.ItemList ?? AlignItems).ToList());
            // Dropdown changes reach OnValueChanged through a Relay; the new index is dropped and
            // read back from the dropdown.
            dropdown.onValueChanged.AddListener(RelayTo(dd, de, "OnValueChanged").Call<int>);
            // The first value of ValueList, so a ValueList that is not null must hold at least one
            // item; without one the content is 0.
            de.Content = en.ValueList != null ? en.ValueList[0] : Number64.Zero;
        }
        if (de is Palette pal) BuildPalettePanel(pal);
        // Media blocks get a clickable thumbnail and a name label; the four classes must declare
        // public fields ThumbImage and NameText, which are set by reflection.
        if (de is Picture || de is Sound || de is Movie || de is Model)
        {
            var thumb = Part("Thumb", go.transform, 32, 32, 8, 9);
            var raw = thumb.AddComponent<RawImage>();
            thumb.AddComponent<Button>().onClick.AddListener(RelayTo(thumb, de, "OnClick").Call);
            var name = Label("NameText", go.transform, "", 46, 8);
            var t = de.GetType();
            t.GetField("ThumbImage").SetValue(de, raw);
            t.GetField("NameText").SetValue(de, name);
            de.Content = new MEmpty();
        }
        if (de is LocalNetAddress address) address.AddressText = Label("AddressText", go.transform, "", 8, 6);
        // Layout runs once, after all parts are added.
        de.OnCompose();
        return de;
    }

    /// <summary>The colour block's sample, its pop-up editor (spectrum, value bar, RGBA and HSV fields) and backdrop.</summary>
    static void BuildPalettePanel(Palette pal)
    {
        Transform root = pal.transform;
        pal.thisRect = (RectTransform)root;
        var sample = Part("ColorSample", root, 60, 22, 8, 4);
        pal.ColorSample = sample.AddComponent<Image>();
        sample.AddComponent<Button>().onClick.AddListener(pal.OnClick);
        pal.ColorSampleText = Label("ColorSampleText", root, "", 72, 6);
        // A translucent backdrop whose click calls OnBackClick; backdrop and panel both start
        // hidden.
        var back = Part("BackRect", root, 100, 100);
        back.AddComponent<Image>().color = new Color(0, 0, 0, 0.1f);
        back.AddComponent<Button>().onClick.AddListener(pal.OnBackClick);
        pal.BackRect = (RectTransform)back.transform;
        var panel = Part("PanelRect", root, 330, 330);
        panel.AddComponent<Image>();
        pal.PanelRect = (RectTransform)panel.transform;
        var spectrum = Part("SpectumRect", panel.transform, 272, 272, 5, 5);
        pal.SpectumImage = spectrum.AddComponent<Image>();
        pal.SpectumRect = (RectTransform)spectrum.transform;
        // The spectrum and value bar react on pointer down, through EventTriggers that call
        // OnSpectumDown and OnValueDown.
        OnPointerDown(spectrum, RelayTo(spectrum, pal, "OnSpectumDown"));
        pal.SpactumPointer = (RectTransform)Part("SpactumPointer", spectrum.transform, 6, 6).transform;
        var value = Part("ValueRect", panel.transform, 30, 272, 285, 5);
        value.AddComponent<Image>();
        pal.ValueRect = (RectTransform)value.transform;
        OnPointerDown(value, RelayTo(value, pal, "OnValueDown"));
        pal.ValuePointer = (RectTransform)Part("ValuePointer", value.transform, 30, 4).transform;
        string[] names = { "R", "G", "B", "A", "H", "S", "V" };
        var fields = new InputField[7];
        for (int i = 0; i < 7; i++)
        {
            // One row of seven fields 46 pixels apart at y 290: R at x 5, V at x 281.
            fields[i] = Field("Input" + names[i], panel.transform, 40, 5 + i * 46, 290);
            // R, G, B and A each call their own On…Edit method; H, S and V share OnHSVEdit.
            fields[i].onEndEdit.AddListener(RelayTo(fields[i].gameObject, pal, i < 4 ? "On" + names[i] + "Edit" : "OnHSVEdit").Call<string>);
        }
        pal.InputR = fields[0]; pal.InputG = fields[1]; pal.InputB = fields[2]; pal.InputA = fields[3];
        pal.InputH = fields[4]; pal.InputS = fields[5]; pal.InputV = fields[6];
        back.SetActive(false);
        panel.SetActive(false);
    }

    /// <summary>One palette page per category button (DragModule) under ModuleContent, holding the category's blocks.</summary>
    static void BuildPalette()
    {
        Transform content = GameObject.Find("ModuleContent").transform;
        foreach (DragModule module in GameObject.Find("ModulePanel").GetComponentsInChildren<DragModule>())
        {
            var page = Part("Module" + module.Index, content, 250, 0);
            while (ModuleFields.Count <= module.Index) ModuleFields.Add(null);
            ModuleFields[module.Index] = page;
            float y = 8;
            // A block's module field is compared as text with the index, so "3" matches module 3
            // but "03" matches none.
            foreach (var p in blockLines.Where(p => p.Value[4] == module.Index.ToString()))
            {
                DragExpression src = AllDragData[p.Key].Src;
                var de = Instantiate(src.gameObject, page.transform).GetComponent<DragExpression>();
                de.name = src.name;
                de.Position = new Vector2(8, -y);
                de.OnCompose();
                // Blocks are stacked from y 8 with 6 pixels between them; the page then takes the
                // total height.
                y += de.Shape.sizeDelta.y + 6;
            }
            ((RectTransform)page.transform).sizeDelta = new Vector2(250, y);
        }
        // Page 0 is the one shown at start.
        SelectModule(0);
    }
    #endregion

    public static void SelectModule(int index)
    {
        // Shows only the page at index; every other page is hidden.
        for (int i = 0; i < ModuleFields.Count; i++)
            ModuleFields[i].SetActive(i == index);
        ModuleField = ModuleFields[index];
    }

    #region Selection
    public static void SetSelectDrags(List<DragExpression> drags)
    {
        // Destroyed blocks read as null and are skipped when the old selection is cleared.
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
        // Null until Start has found the frame.
        if (Hilight == null) return;
        bool show = drags != null && drags.Count > 0;
        Hilight.gameObject.SetActive(show);
        if (!show) return;
        var c = new Vector3[4];
        // The box spans the lowest bottom-left corner (c[0]) and the highest top-right corner
        // (c[2]) of all the blocks.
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
        // The area only ever grows, with a 200-pixel margin: world 800×600 in a 1000×500 area
        // gives 1000×800.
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
        // Each block goes into the gap at index SlotCount, after the current last child, so the
        // package keeps the given order.
        DragExpression multi = NewBlock(AllDragData[isSub ? TokenEnum.MultiSub : TokenEnum.Multi].Src, MainRect);
        foreach (DragExpression de in drags)
            multi.InsertSlots.OnInsert(multi.InsertSlots.Inserts[multi.InsertSlots.SlotCount], de, false);
        SetMultiName(multi as IMulti, name);
        // The package is laid out first; ClearMultiSlots then takes its inner targets out of the
        // registries.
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
        // The children are copied before Slots is cleared, so the loop can still insert them.
        var children = new List<DragExpression>(m.InsertSlots.Slots);
        m.InsertSlots.Slots.Clear();
        for (int k = 0; k < children.Count; k++)
        {
            // The k-th child goes into gap DragUnpackToIndex + k: unpacking three children at gap
            // 2 uses gaps 2, 3 and 4, keeping their order; Register gives back the targets removed
            // when they were packed.
            group.OnInsert(group.Inserts[DragUnpackToIndex + k], children[k], true);
            Register(children[k], true);
        }
        // The shell's own gaps leave AllInserts and the shell leaves AllDrags before it is
        // destroyed.
        foreach (InsertEmpty ie in m.InsertSlots.Inserts)
            AllInserts.Remove(ie);
        AllDrags.Remove(m);
        Destroy(m.gameObject);
    }

    /// <summary>Takes the package's inner slots and gaps out of the drop targets (it moves as one unit).</summary>
    public static void ClearMultiSlots(DragExpression de)
    {
        // Register with false walks the whole subtree, the package's own gaps included.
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
        // Moves the clipboard's delete buttons above its items so they stay clickable.
        foreach (GameObject go in DeleteClipComs)
            go.transform.SetAsLastSibling();
    }

    static void SetMultiName(IMulti multi, string name)
    {
        multi.MultiName = name;
        // The name is shown in the child named C0, the package's first Text cell.
        multi.getDrag.transform.Find("C0").GetComponent<Text>().text = name;
    }

    /// <summary>Adds (on) or removes the Empties and gaps inside de to/from AllEmpties and AllInserts.</summary>
    static void Register(DragExpression de, bool on)
    {
        // Each target is removed before it is added, so registering the same subtree twice leaves
        // no duplicates.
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
        // A child in fixed slot 1 of a root writes "1 s1 " and its Serial(); a statement in that
        // child's list writes "2 i ".
        sb.Append(depth).Append(' ').Append(place).Append(' ').Append(de.Serial());
        if (de.InsertSlots != null && de.InsertSlots.AmFolded) sb.Append(" f:1");
        if (de is IMulti m && !string.IsNullOrEmpty(m.MultiName)) sb.Append(" m:").Append(m.MultiName);
        sb.Append('\n');
        // Empty slots write nothing; the s{i} number keeps the slot's position, so skipped slots
        // do not shift the others.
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
        // The text must yield at least one root that loads.
        return FromTexts(text)[0];
    }

    /// <summary>
    /// Rebuilds every root of the text from the templates under MainField, with the saved names,
    /// values, fold states and root positions. Blocks whose token has no template are skipped.
    /// </summary>
    public static DragExpression[] FromTexts(string text)
    {
        // path holds the last block read at each depth, so path[d − 1] is the parent of a line at
        // depth d.
        var roots = new List<DragExpression>();
        var rootPositions = new List<Vector3>();
        var path = new List<DragExpression>();
        var folds = new List<DragExpression>();
        // Splitting on both '\n' and '\r' reads LF and CRLF text alike and drops blank lines.
        foreach (string line in text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] words = line.Split(' ');
            int depth = int.Parse(words[0]);
            string[] rest = words.Skip(2).ToArray();
            var dt = new DragText(rest);
            DragExpression parent = depth > 0 ? path[depth - 1] : null;
            // A child of a block that did not load is skipped too, so a whole subtree vanishes
            // with it. The value is loaded only for a "v:(k)…" word with a one-letter kind, e.g.
            // "v:(n)3"; otherwise the template's default stays.
            DragExpression de = depth == 0 || parent != null ? LoadBlock(dt, rest.Any(w => w.Length > 4 && w.StartsWith("v:(") && w[4] == ')')) : null;
            // Cutting path back to depth before adding keeps path[depth] as this block, or null
            // when it was skipped.
            path.RemoveRange(depth, path.Count - depth);
            path.Add(de);
            if (de == null) continue;
            if (depth == 0)
            {
                roots.Add(de);
                // Root positions come from the x: and y: words and are applied after layout.
                rootPositions.Add(new Vector3(dt.X, dt.Y));
            }
            else if (words[1] == "i")
                parent.InsertSlots.OnInsert(parent.InsertSlots.Inserts[parent.InsertSlots.SlotCount], de, false);
            else
                parent.OnAttach(parent.Empties[int.Parse(words[1].Substring(1))], de, false);
            if (dt.Folded) folds.Add(de);
        }
        // All roots are laid out first, then the saved folds are applied, then the root positions
        // are set.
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
        // An unknown token, or one without a template, gives null.
        if (!AllDragData.TryGetValue(dt.Index, out DragData data) || data.Src == null) return null;
        DragExpression de = NewBlock(data.Src, MainField.transform);
        // The saved object name is restored, so undo steps that find blocks by name keep matching.
        de.gameObject.name = dt.DragName;
        // A name like "Drag37_a" gives ID 37 and raises DragID to at least 37.
        Match id = Regex.Match(dt.DragName, @"^Drag(\d+)_");
        if (id.Success)
        {
            de.ID = int.Parse(id.Groups[1].Value);
            DragID = Math.Max(DragID, de.ID);
        }
        if (hasValue)
        {
            // A value word that DragText could not read leaves the block with null content.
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
        // Activated explicitly, since a copy keeps the template's own active state; isDragSrc
        // false marks it as a program block rather than a source to copy from.
        de.gameObject.SetActive(true);
        de.isDragSrc = false;
        de.canDrag = true;
        de.OnCreate(src, false);
        return de;
    }

    /// <summary>
    /// Runs an undo or redo step with every folded body open, since the steps find blocks by name with
    /// GameObject.Find, which skips inactive objects; the bodies fold again afterwards.
    /// </summary>
    public static void Unfolded(Action step)
    {
        // The folded list is taken first; OnFold toggles, so calling it once before and once after
        // the step leaves each body as it was.
        var folded = AllDrags.Where(de => de != null && de.InsertSlots != null && de.InsertSlots.AmFolded).ToList();
        foreach (DragExpression de in folded) de.InsertSlots.OnFold();
        step();
        foreach (DragExpression de in folded) de.InsertSlots.OnFold();
    }

    /// <summary>Lays out a subtree from the leaves up.</summary>
    static void ComposeAll(DragExpression de)
    {
        // Children are laid out before their parent, so the parent's OnCompose sees their final
        // sizes.
        if (de.Slots != null)
            foreach (DragExpression s in de.Slots)
                if (s != null && !(s is Empty)) ComposeAll(s);
        if (de.InsertSlots != null)
            foreach (DragExpression c in de.InsertSlots.Slots)
                ComposeAll(c);
        de.OnCompose();
    }
    #endregion

    #region Program, files and clipboard
    /// <summary>A new world root (Subs) under MainField with its Setup block.</summary>
    static void NewWorld()
    {
        // The world sits at (40, −10) and cannot be dragged; mySetup must be set once Startup
        // returns, since the next line uses it.
        myWorld = NewBlock(AllDragData[TokenEnum.Subs].Src, MainField.transform);
        myWorld.canDrag = false;
        myWorld.Position = new Vector2(40, -10);
        myWorld.Compose();
        ((Subs)myWorld).Startup();
        mySetup.isDragSrc = false;
        UpdateLineNumbers();
    }

    /// <summary>Takes every block out of the program area (the objects go at the end of the frame).</summary>
    static void ClearProgram()
    {
        DeselectDrags();
        // Destroy takes effect at the end of the frame, so the blocks are deactivated first;
        // SaveProgram's activeSelf check and GameObject.Find then skip them at once.
        foreach (Transform t in MainField.transform)
            if (t.GetComponent<DragExpression>() != null)
            {
                t.gameObject.SetActive(false);
                Destroy(t.gameObject);
            }
        AllCatalog.Clear(); AllDrags.Clear(); AllEmpties.Clear(); AllInserts.Clear();
    }

    public static void NewProgram()
    {
        ClearProgram();
        NewWorld();
        myFilename = null;
        Operate.Clear();
    }

    /// <summary>Replaces the program with the file's: the world, then the free blocks.</summary>
    public static void OpenProgram(string file)
    {
        // The file must hold a Subs root whose list contains a Setup block; First throws when
        // either is missing.
        ClearProgram();
        myFilename = file;
        DragExpression[] roots = FromTexts(File.ReadAllText(file));
        myWorld = roots.First(r => r.TokenIndex == TokenEnum.Subs);
        myWorld.canDrag = false;
        mySetup = myWorld.InsertSlots.Slots.First(s => s.TokenIndex == TokenEnum.Setup);
        UpdateLineNumbers();
        Operate.Clear();
        ListProject();
    }

    public static void SaveProgram(string file)
    {
        // The world is written first, then each other active root under MainField as a free block.
        var sb = new StringBuilder(ToText(myWorld));
        foreach (Transform t in MainField.transform)
        {
            var de = t.GetComponent<DragExpression>();
            if (de != null && de != myWorld && t.gameObject.activeSelf) sb.Append(ToText(de));
        }
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, sb.ToString());
        myFilename = file;
        ListProject();
    }

    /// <summary>Saves to the open file; the first save asks for a name.</summary>
    static void Save()
    {
        // The first save of a new program opens the name dialog instead of writing.
        if (myFilename == null) SaveAs();
        else SaveProgram(myFilename);
    }

    static void SaveAs()
    {
        // The dialog is prefilled with the current file's name, or left empty for a new program.
        nameInput.text = myFilename == null ? "" : Path.GetFileNameWithoutExtension(myFilename);
        nameDialog.SetActive(true);
    }

    static void NameOK()
    {
        // Characters Windows forbids in file names are stripped: "a/b?" becomes "ab". A name left
        // empty keeps the dialog open.
        string name = Regex.Replace(nameInput.text.Trim(), @"[\\/:*?""<>|]", "");
        if (name.Length == 0) return;
        nameDialog.SetActive(false);
        SaveProgram(Path.Combine(ProjectFolder, name + ProgramExtension));
    }

    static void ShowProject()
    {
        ListProject();
        projectEdge.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    /// <summary>Lists the program files of the project folder; clicking one opens it.</summary>
    static void ListProject()
    {
        // The old items are destroyed (at the end of the frame) and rebuilt 45 pixels apart,
        // sorted by full path.
        foreach (Transform t in projectContent) Destroy(t.gameObject);
        projectFolderText.text = ProjectFolder;
        if (!Directory.Exists(ProjectFolder)) return;
        int i = 0;
        foreach (string file in Directory.GetFiles(ProjectFolder, "*" + ProgramExtension).OrderBy(f => f))
        {
            var item = Instantiate(srcProjectItem, projectContent);
            item.name = Path.GetFileNameWithoutExtension(file);
            item.GetComponentInChildren<Text>().text = item.name;
            ((RectTransform)item.transform).anchoredPosition = new Vector2(0, -45 * i++);
            item.GetComponent<Button>().onClick.AddListener(() => OpenProgram(file));
        }
    }

    /// <summary>Puts a copy of the selection into the clipboard as one package; cut also deletes the selection.</summary>
    static void CopySelection(bool cut)
    {
        if (!MultiSelected) return;
        var sel = new List<DragExpression>(SelectedDrags);
        DeselectDrags();
        // The copies take the originals' places and names; the originals go into the package.
        var copies = sel.Select(de => DragExpression.DeepCopy(de)).ToList();
        // The originals become the package. It is a sub package when the first selected block is a
        // DragSub.
        AddClipboard(sel.ToArray(), sel[0] is DragSub);
        if (cut)
        {
            // Cut selects the copies left in the program and deletes them, so the program loses
            // the statements while the clipboard keeps them.
            SetSelectDrags(copies);
            DeleteSelection();
        }
        SaveClipboard();
    }

    static void AddClipboard(DragExpression[] blocks, bool isSub)
    {
        string name = "剪贴的语句" + DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss");
        DragExpression multi = MakeMulti(blocks.ToList(), name, isSub);
        PutClipboard(multi);
    }

    static void PutClipboard(DragExpression multi)
    {
        // Parented with worldPositionStays false, so local layout values carry over; the package
        // is marked as a drag source, like a palette block.
        multi.transform.SetParent(ClipboardContent, false);
        multi.isDragSrc = true;
        multi.canDrag = true;
        AllClipboards.Add(multi);
        LayClipboard();
    }

    /// <summary>Stacks the clipboard items, each with its delete button on the left.</summary>
    static void LayClipboard()
    {
        // The delete buttons are rebuilt every time, so button i always matches item i after a
        // removal.
        foreach (GameObject go in DeleteClipComs) Destroy(go);
        DeleteClipComs.Clear();
        float y = 10;
        for (int i = 0; i < AllClipboards.Count; i++)
        {
            DragExpression item = AllClipboards[i];
            item.Position = new Vector2(40, -y);
            var del = Part("DeleteClip" + i, ClipboardContent, 24, 24, 8, y);
            del.AddComponent<Image>();
            // A copy of i is captured; the lambda would otherwise see the loop variable after the
            // loop, equal to Count.
            int index = i;
            del.AddComponent<Button>().onClick.AddListener(() =>
            {
                Destroy(AllClipboards[index].gameObject);
                AllClipboards.RemoveAt(index);
                LayClipboard();
                SaveClipboard();
            });
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            entry.callback.AddListener(d => ToolTipManager.OnDeleteClipComEnter(index));
            del.AddComponent<EventTrigger>().triggers.Add(entry);
            DeleteClipComs.Add(del);
            // Items are stacked from y 10 with 10 pixels between them.
            y += item.Shape.sizeDelta.y + 10;
        }
    }

    static void SaveClipboard()
    {
        // Each package's tree text ends with '\n', so concatenation keeps one root after another
        // and FromTexts reads them back as separate roots.
        File.WriteAllText(ClipboardFile, string.Concat(AllClipboards.Select(ToText)));
    }

    /// <summary>Reads the clipboard again from the shared file (another editor may have changed it).</summary>
    static void RefreshClipboard()
    {
        // The panel is rebuilt from the file; only roots that are packages are put back on the
        // clipboard.
        foreach (DragExpression de in AllClipboards) Destroy(de.gameObject);
        AllClipboards.Clear();
        if (File.Exists(ClipboardFile))
            foreach (DragExpression de in FromTexts(File.ReadAllText(ClipboardFile)))
                if (de is IMulti)
                {
                    // The package is closed before it moves from MainField to the clipboard panel.
                    ClearMultiSlots(de);
                    PutClipboard(de);
                }
        LayClipboard();
    }

    /// <summary>Deletes the selected statements (one undo step).</summary>
    static void DeleteSelection()
    {
        // The selection is taken as one run of siblings, as SelectIn makes it; the first block
        // gives the owner and the start index.
        if (!MultiSelected) return;
        var sel = new List<DragExpression>(SelectedDrags);
        DragExpression owner = sel[0].Parent;
        int index = owner.InsertSlots.Slots.IndexOf(sel[0]);
        // The tree text is captured before anything is removed, so the undo step can rebuild the
        // statements at the owner's index.
        string text = string.Concat(sel.Select(ToText));
        DeselectDrags();
        foreach (DragExpression de in sel)
        {
            owner.InsertSlots.OnReject(de);
            Destroy(de);
        }
        // One undo record for the whole deletion, naming the owner by its object name.
        Operate.Do(new InsertMultiToDelete(text, owner.name, index));
    }
    #endregion

    #region Files and messages
    /// <summary>The program's own resource folder: dir\name_资源.</summary>
    public static string PrivatePath(string filename)
    {
        // "C:\p\demo.hps" gives "C:\p\demo_资源".
        return Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_资源";
    }

    /// <summary>The shared resource folder beside the program: dir\共享资源.</summary>
    public static string SharedPath(string filename)
    {
        return Path.GetDirectoryName(filename) + "\\共享资源";
    }

    public static int MsgBox(string text, string caption, MsgBoxIcon icon)
    {
        // Question becomes 1 and every other icon 0 for April2.MsgBox, whose result is returned.
        return April2.MsgBox(text, caption, icon == MsgBoxIcon.Question ? 1 : 0);
    }
    #endregion
}
