/*
 * Hosts an interpreter for graphical program files (*.hpp) inside a Unity scene. Start finds the
 * executable's folder, creates the runtime resource folders, and builds the interpreter through
 * InitializeTerms. It then opens a file named on the command line or in a startup file. Opening
 * runs the OpenAsync coroutine, which parses the file and then unpacks its resources through
 * ResManager. Progress goes out through OpenReportEvent and the result through OpenCompleteEvent,
 * whose handler sets paths and runs the program. A slide-out project panel lists folders and .hpp
 * files under BasePath, and OnStopped can chain into another program named by the interpreter when
 * it exits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using December;
using System.Reflection;

public class April2 : MonoBehaviour
{
    static April2 thisApril;
    static public Interpreter myInterpreter;
    /// <summary>
    /// Folder of the executable, taken from the first command-line argument in Start; plugin,
    /// runtime-resource and default-project paths are all built from it.
    /// </summary>
    static string StartPath;
    /// <summary>
    /// Root of the project panel: no "up" entry is shown here, and OnOpenComplete resets it to an
    /// opened file's folder when that folder does not start with it.
    /// </summary>
    static public string BasePath;
    /// <summary>
    /// Folder the panel currently lists; OnStopped also resolves the next program's name against
    /// it.
    /// </summary>
    static public string ProjectPath;
    /// <summary>
    /// Full path of the last requested file; RestartCom reopens it and UpdateWindowText shows it in
    /// the title.
    /// </summary>
    static internal string myFilename;
    static public string FileResult;
    static public ProgressDialog FileProgressDialog;
    /// <summary>
    /// Open coroutine in flight; every open path stops it before starting a new one, so at most one
    /// open runs at a time.
    /// </summary>
    static public IEnumerator FileSub;
    static public RectTransform ProjectEdge;
    static public RectTransform ProjectContent;
    static public GameObject SrcProjectFolder;
    static public GameObject SrcProjectItem;
    /// <summary>
    /// Buttons currently in the panel; ShowProjectFolder destroys and rebuilds them on every
    /// listing.
    /// </summary>
    public List<Button> AllProjectItems;
    static public Text ProjectFolderText;
    static public RectTransform CanvasEdge;
    static public List<string> AllLibraryNames;
    static public SortedList<long, int> AllOfLibraries;

    /// <summary>
    /// Listeners on both open events are removed and re-added before each open, so handlers from
    /// earlier opens never pile up.
    /// </summary>
    static public UnityEvent<float> OpenReportEvent = new UnityEvent<float>();
    static public UnityEvent<bool> OpenCompleteEvent = new UnityEvent<bool>();
    static public string myFormName = "汉语言图形化编程软件";

    /// <summary>
    /// Raw Win32 MessageBox; the int overload further down chooses the style flags.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Unicode)]
    static public extern int /* MessageBoxResult */ MsgBox(IntPtr /* HWND */ hwnd, string /* LPCTSTR */ text,
        string /* LPCTSTR */ caption, long /* MessageBoxStyle */ type);

    [DllImport("user32.dll", EntryPoint = "GetActiveWindow", CharSet = CharSet.Auto)]
    private static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Unicode)]
    static extern bool SetWindowText(IntPtr hwnd, string lpString);

    /// <summary>
    /// Reopens the file from disk through OnFileClick, which stops a running program first; does
    /// nothing before any file has been opened.
    /// </summary>
    public void RestartCom()
    {
        if (!string.IsNullOrEmpty(myFilename))
        {
            OnFileClick(myFilename);
        }
    }

    public void PauseCom()
    {
        myInterpreter.Pause();
    }

    public void StopCom()
    {
        myInterpreter.Stop();

    }

    /// <summary>
    /// An x of 0 means the panel is showing, so it is slid out to -420; otherwise it is shown and
    /// the listing restarts at BasePath.
    /// </summary>
    public void ProjectCom()
    {
        if (ProjectEdge.anchoredPosition.x == 0)
        {
            ProjectEdge.anchoredPosition = new Vector2(-420, 0);
        }
        else
        {
            ProjectEdge.anchoredPosition = new Vector2(0, 0);
            ProjectPath = BasePath;
            ShowProjectFolder();
        }
    }

    public void ExitProjectCom()
    {
        ProjectEdge.anchoredPosition = new Vector2(-420, 0);
    }

    /// <summary>
    /// The label keeps short paths whole and shortens paths of 40 or more characters to the first
    /// 8, "...", and the last 16; a 50-character path shows as 27 characters. Rows are stacked
    /// downward from y = 0 by each template's height in this order: the up entry (only below
    /// BasePath), the folders, then the .hpp files.
    /// </summary>
    public void ShowProjectFolder()
    {
        if (ProjectPath.Length < 40)
        {
            ProjectFolderText.text = ProjectPath;
        }
        else
        {
            ProjectFolderText.text = ProjectPath.Substring(0, 8) + "..." +
                ProjectPath.Substring(ProjectPath.Length - 16);
        }

        string[] AllFolders;
        string[] AllFileNames;
        float PosY;

        // 删除所有按钮
        foreach (Button bt in AllProjectItems)
        {
            Destroy(bt.gameObject);
        }
        AllProjectItems.Clear();

        // 创建新的按钮
        AllFolders = System.IO.Directory.GetDirectories(ProjectPath);
        // Only .hpp files are listed as programs.
        AllFileNames = System.IO.Directory.GetFiles(ProjectPath, "*.hpp");

        PosY = 0;
        // This is a plain string comparison, which OnFolderClick keeps meaningful by normalizing
        // every path it stores.
        if (ProjectPath != BasePath)
        {
            GameObject go = Instantiate(SrcProjectFolder, ProjectContent);
            Button bt = go.GetComponent<Button>();
            Text tx = bt.GetComponentInChildren<Text>();
            bt.onClick.AddListener(() =>
            {
                // The ".." is collapsed by Path.GetFullPath in OnFolderClick.
                OnFolderClick(ProjectPath + "\\..");
            });

            tx.text = "【" + "返回上级文件夹" + "】";

            RectTransform rt = go.transform as RectTransform;
            rt.anchoredPosition = new Vector2(0, PosY);
            PosY -= rt.sizeDelta.y;
            AllProjectItems.Add(bt);
        }

        foreach (string filename in AllFolders)
        {
            // Folders whose names end in these suffixes are left out of the list.
            if (filename.EndsWith("_资源") || filename.EndsWith("共享资源"))
            {
                continue;
            }
            GameObject go = Instantiate(SrcProjectFolder, ProjectContent);
            Button bt = go.GetComponent<Button>();
            Text tx = bt.GetComponentInChildren<Text>();
            // Since C# 5 each foreach iteration gets its own loop variable, so every button's
            // lambda opens its own folder rather than the last one.
            bt.onClick.AddListener(() =>
            {
                OnFolderClick(filename);
            });

            tx.text = "【" + Path.GetFileName(filename) + "】";

            RectTransform rt = go.transform as RectTransform;
            rt.anchoredPosition = new Vector2(0, PosY);
            PosY -= rt.sizeDelta.y;
            AllProjectItems.Add(bt);
        }

        foreach (string filename in AllFileNames)
        {
            GameObject go = Instantiate(SrcProjectItem, ProjectContent);
            Button bt = go.GetComponent<Button>();
            Text tx = bt.GetComponentInChildren<Text>();
            bt.onClick.AddListener(() =>
            {
                OnFileClick(filename);
            });

            tx.text = Path.GetFileNameWithoutExtension(filename) ?? "";

            RectTransform rt = go.transform as RectTransform;
            rt.anchoredPosition = new Vector2(0, PosY);
            PosY -= rt.sizeDelta.y;
            AllProjectItems.Add(bt);
        }
        // Content height equals the stacked rows, so the scroll area covers them all; three rows
        // of height 30 leave PosY at -90 and a height of 90.
        ProjectContent.sizeDelta = new Vector2(280, -PosY);

    }

    public void OnFolderClick(string pathname)
    {
        ProjectPath = Path.GetFullPath(pathname);
        ShowProjectFolder();
    }

    /// <summary>
    /// Stops a running program, cancels an open already in progress, rebinds the event handlers,
    /// shows the progress dialog, starts OpenAsync and hides the panel.
    /// </summary>
    public void OnFileClick(string filename)
    {
        if (myInterpreter.AmRunning == true)
        {
            myInterpreter.Stop();
        }

        myFilename = filename;

        if (FileSub != null)
        {
            StopCoroutine(FileSub);
        }

        OpenReportEvent.RemoveAllListeners();
        OpenCompleteEvent.RemoveAllListeners();

        OpenReportEvent.AddListener(OnOpenReport);
        OpenCompleteEvent.AddListener(OnOpenComplete);

        FileProgressDialog.Show("正在打开图形化程序文件" + Path.GetFileName(myFilename), false);

        FileSub = OpenAsync(myFilename);
        StartCoroutine(FileSub);
        ExitProjectCom();
    }

    /// <summary>
    /// The parse counts as the first 10% of progress, and unpack progress r is scaled into 0.1–1.0,
    /// so r = 0.5 reports 0.55. Completion does not come from this coroutine but from
    /// ResManager.UnpackComplete, where a null or empty message means success and any other text is
    /// shown and reported as failure.
    /// </summary>
    public IEnumerator OpenAsync(string filename)
    {
        // A failed parse reports false and ends the open.
        if (myInterpreter.OpenRpnFile(filename, "") == false)
        {
            OpenCompleteEvent.Invoke(false);
            yield break;
        }
        // Waits one frame between the parse and the unpack.
        yield return null;

        // 解压尝试
        OpenReportEvent.Invoke(0.1f);
        // Clears handlers left by a previous open so they do not report into this one.
        ResManager.UnpackComplete.RemoveAllListeners();
        ResManager.UnpackReport.RemoveAllListeners();
        ResManager.UnpackComplete.AddListener((string r) =>
        {
            if (string.IsNullOrEmpty(r))
            {
                OpenCompleteEvent.Invoke(true);
            }
            else
            {
                April2.MsgBox("导入资源文件时遇到了问题。" + "\n" +  r, April2.myFormName, 0);
                OpenCompleteEvent.Invoke(false);
            }
        });
        ResManager.UnpackReport.AddListener((float r) =>
        {
            OpenReportEvent.Invoke(r * 0.9f + 0.1f);
        });

        // 解压项目资源与共享资源
        string PathName = Path.GetDirectoryName(myFilename);
        string rpnresname;
        if (PathName.EndsWith("\\"))
        {
            rpnresname = PathName + Path.GetFileNameWithoutExtension(filename) + ".res";
        }
        else
        {
            rpnresname = PathName + "\\" + Path.GetFileNameWithoutExtension(filename) + ".res";
        }
        string shareresname;
        if (PathName.EndsWith("\\"))
        {
            shareresname = PathName + "共享资源.res";
        }
        else
        {
            shareresname = PathName + "\\共享资源.res";
        }
        // Unpack targets sit under StartPath, the same folders Start creates.
        string privatepath;
        if (StartPath.EndsWith("\\"))
        {
            privatepath = StartPath + "运行时资源";
        }
        else
        {
            privatepath = StartPath + "\\运行时资源";
        }
        string sharepath;
        if (StartPath.EndsWith("\\"))
        {
            sharepath = StartPath + "运行时共享资源";
        }
        else
        {
            sharepath = StartPath + "\\运行时共享资源";
        }
        // Yielding the nested enumerator makes this coroutine wait for the unpack to finish.
        yield return ResManager.UnpackAsync(rpnresname, shareresname, privatepath, sharepath);
        yield return null;
    }

    public void OnOpenReport(float p)
    {
        FileProgressDialog.ShowProgress(p);
    }

    /// <summary>
    /// On failure only the dialog is hidden. On success the interpreter is pointed at the file's
    /// folder, its name and the runtime resource folders before Run, so these assignments must
    /// precede Run.
    /// </summary>
    public void OnOpenComplete(bool fin)
    {
        FileProgressDialog.Hide();
        if (fin == true)
        {
            UpdateWindowText();

            // A plain prefix test, so a file outside the current root moves the root to the file's
            // folder.
            if (Path.GetDirectoryName(myFilename).StartsWith(BasePath) == false)
            {
                BasePath = Path.GetDirectoryName(myFilename);
            }
            myInterpreter.WorkPathName = Path.GetDirectoryName(myFilename);
            myInterpreter.Filename = Path.GetFileNameWithoutExtension(myFilename);
            myInterpreter.PrivatePath = StartPath + "\\运行时资源";
            myInterpreter.SharedPath = StartPath + "\\运行时共享资源";
            myInterpreter.Run();
        }
    }

    /// <summary>
    /// Stops the open coroutine and reports failure, so the dialog hides and nothing runs.
    /// </summary>
    public void OnAutoCancel()
    {
        if (FileSub != null)
        {
            StopCoroutine(FileSub);
        }

        OnOpenComplete(false);
    }

    /// <summary>
    /// Scene objects are looked up by fixed names; a missing one makes GameObject.Find return null
    /// and the following GetComponent throw. The interpreter must exist before LoadInstructsFromRes
    /// and LoadPlugins, which both add definitions to it.
    /// </summary>
    void InitializeTerms()
    {
        ProjectEdge = GameObject.Find("ProjectEdge").GetComponent<RectTransform>();
        ProjectContent = GameObject.Find("ProjectContent").GetComponent<RectTransform>();
        SrcProjectFolder = GameObject.Find("SrcProjectFolder");
        SrcProjectItem = GameObject.Find("SrcProjectItem");
        AllProjectItems = new List<Button>();
        ProjectFolderText = GameObject.Find("ProjectFolderText").GetComponent<Text>();
        FileProgressDialog = GameObject.Find("ProgressPanel").GetComponent<ProgressDialog>();
        FileProgressDialog.Hide();
        CanvasEdge = (GameObject.Find("RunPanel").transform as RectTransform);

        myInterpreter = new Interpreter();

        myInterpreter.AmDebug = false;

        LoadInstructsFromRes();
        string pluginErrors = LoadPlugins();
        if (pluginErrors.Length > 0) MsgBox(pluginErrors, "汉语言图形化编程工具", 0);

        myInterpreter.Grid.Hide();

        ControlBase.thisInterpreter = myInterpreter;

        myInterpreter.OnInterpreterExit.AddListener(OnStopped);
    }

    public void LoadInstructsFromRes(string InstructSet = "sets/instructset")
    {
        // Each non-empty line of the TextAsset is passed on as one definition; splitting is only
        // on "\r\n", so a file with bare "\n" endings arrives as a single line.
        string resinst = Resources.Load<TextAsset>(InstructSet).text;

        foreach (string r in resinst.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            myInterpreter.LoadOneInterpreter(r);
        }
    }

    /// <summary>
    /// Scans Plugins\\*.txt. Lines after a "*执行" header are plugin declarations, and lines after a
    /// "*外观" header are instruction definitions bound to the most recently loaded plugin object.
    /// Lines before any header, and other "*" lines, change nothing. Errors are gathered with
    /// 1-based line numbers under each file's name, and an empty result means no errors. An
    /// unreadable file is reported at once and skipped.
    /// </summary>
    public string LoadPlugins()
    {
        // 初始化插件
        string[] AllTxts;

        StringBuilder sb;
        AllLibraryNames = new List<string>();
        AllOfLibraries = new SortedList<long, int>();

        AllTxts = System.IO.Directory.GetFiles(StartPath + "\\Plugins", "*.txt");

        sb = new StringBuilder();

        // 枚举所有的外部库描述文件
        foreach (string filename in AllTxts)
        {
            // The name is recorded before the read, so an unreadable file still appears in
            // AllLibraryNames.
            AllLibraryNames.Add(Path.GetFileNameWithoutExtension(filename));
            string[] allset = null;
            InteropBase lastib = null;
            StringBuilder sbe = new StringBuilder();

            // 读取一个描述文件
            try
            {
                allset = File.ReadAllLines(filename, System.Text.Encoding.UTF8);
            }
            catch
            {
                MsgBox("无法读取" + filename + "文件。", "汉语言图形化编程工具", 0);
                continue;
            }

            // 0 means no section header has been seen yet.
            int status = 0;
            for (int linei = 0; linei < allset.Length; linei++)
            {
                string line = allset[linei];
                if (line.StartsWith("*") == true)
                {
                    if (line.StartsWith("*执行") == true)
                    {
                        // 读取设置段
                        status = 1;
                    }
                    else if (line.StartsWith("*外观") == true)
                    {
                        // 读取类库描述段
                        status = 2;
                    }
                }
                else if (status == 1)
                {
                    // 读取设置段
                    if (string.IsNullOrEmpty(line) == false)
                    {
                        // A failed declaration sets lastib to null, so the instruction lines after
                        // it are skipped until another declaration succeeds.
                        string ret = LoadAssembly(line, out lastib);
                        if (string.IsNullOrEmpty(ret) == false)
                        {
                            sbe.AppendLine($"第{linei + 1}行：{ret}");
                        }
                    }
                }
                else if (status == 2)
                {
                    if (lastib != null)
                    {
                        // 加载类库指令
                        string ret = myInterpreter.LoadExternalInterpreterSet(line, lastib);
                        if (string.IsNullOrEmpty(ret) == false)
                        {
                            sbe.AppendLine($"第{linei + 1}行：{ret}");
                        }
                    }
                }
            }
            if (sbe.Length > 0)
            {
                sb.AppendLine($"{filename}");
                sb.Append(sbe.ToString());
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Expects "file|type" split on '|', with empty parts dropped, so "a.dll||B" reads as "a.dll|B"
    /// and extra fields are ignored. The file is looked up in Plugins and the type is created with
    /// CreateInstance. A null result, meaning the type was not found or does not derive from
    /// InteropBase, gives the format message. An exception from loading or creating gives the
    /// not-found message. On success the object gets the interpreter as Access, is appended to both
    /// interpreter lists, and "" is returned.
    /// </summary>
    public string LoadAssembly(string line, out InteropBase aib)
    {
        aib = null;
        string[] allpar;
        try
        {
            allpar = line.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }
        catch
        {
            return "外部函数库的声明格式不正确。" + line;
        }
        if (allpar.Length < 2)
        {
            return "外部函数库的声明格式不正确。" + line;
        }

        // Both lists are created lazily on the first declaration.
        if (myInterpreter.ExternAssemblies == null)
        {
            myInterpreter.ExternAssemblies = new List<Assembly>();
        }
        if (myInterpreter.ExternObjects == null)
        {
            myInterpreter.ExternObjects = new List<InteropBase>();
        }

        // 加载类库
        if (File.Exists(StartPath + "\\Plugins\\" + allpar[0]) == true)
        {
            try
            {
                Assembly asm = Assembly.LoadFrom(StartPath + "\\Plugins\\" + allpar[0]);
                InteropBase ib = asm.CreateInstance(allpar[1]) as InteropBase;
                if (ib != null)
                {
                    ib.Access = myInterpreter;
                    myInterpreter.ExternAssemblies.Add(asm);
                    myInterpreter.ExternObjects.Add(ib);
                    aib = ib;
                    return "";
                }
                else
                {
                    return "无法加载" + allpar[0] + "中的" + allpar[1] + "类型。该类型的格式不正确。" + line;
                }
            }
            catch
            {
                return "无法加载" + allpar[0] + "中的" + allpar[1] + "类型。找不到该类型。" + line;
            }
        }
        else
        {
            return "无法加载" + allpar[0] + "文件。找不到该函数库文件。" + line;
        }
    }

    /// <summary>
    /// Treats a non-empty StringResult as the next program's name and tries ProjectPath\\res.hpp,
    /// then ProjectPath\\res, then res as given. With res "b" and ProjectPath "D:\\p",
    /// "D:\\p\\b.hpp" is tried first. It switches only when the Yes/No box returns 6, repeating
    /// OnFileClick's open steps without stopping the exited interpreter or touching the panel.
    /// </summary>
    public void OnStopped()
    {
        string res = myInterpreter.StringResult;
        if (res != null && res.Length > 0)
        {
            string pathname1 = ProjectPath + "\\" + res + ".hpp";
            string pathname2 = ProjectPath + "\\" + res;
            string pathname3 = res;
            string allpath = "";
            if (File.Exists(pathname1))
            {
                allpath = pathname1;
            }
            else if (File.Exists(pathname2))
            {
                allpath = pathname2;
            }
            else if (File.Exists(pathname3))
            {
                allpath = pathname3;
            }
            if (string.IsNullOrEmpty(allpath) == false)
            {
                if (MsgBox("程序请求跳转至下一个程序" + res + "。\r\n你是否想要跳转至下一个程序？", "汉语言图形化编程工具", 1) == 6)
                {
                    myFilename = allpath;

                    if (FileSub != null)
                    {
                        StopCoroutine(FileSub);
                    }

                    OpenReportEvent.RemoveAllListeners();
                    OpenCompleteEvent.RemoveAllListeners();

                    OpenReportEvent.AddListener(OnOpenReport);
                    OpenCompleteEvent.AddListener(OnOpenComplete);

                    FileProgressDialog.Show("正在打开图形化程序文件：" + Path.GetFileName(myFilename), false);

                    FileSub = OpenAsync(myFilename);
                    StartCoroutine(FileSub);
                }
            }
            else
            {
                MsgBox("程序请求跳转至下一个程序" + res + "，但是这个程序不存在。", "汉语言图形化编程工具", 0);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        string[] clis;

        // 初始化
        clis = System.Environment.GetCommandLineArgs();

        // StartPath comes from the first command-line argument.
        StartPath = Path.GetDirectoryName(clis[0]);

        // 确保文件夹存在
        {
            string privatepath;
            if (StartPath.EndsWith("\\"))
            {
                privatepath = StartPath + "运行时资源";
            }
            else
            {
                privatepath = StartPath + "\\运行时资源";
            }
            string sharepath;
            if (StartPath.EndsWith("\\"))
            {
                sharepath = StartPath + "运行时共享资源";
            }
            else
            {
                sharepath = StartPath + "\\运行时共享资源";
            }
            // Failures to create the folders are ignored.
            try
            {
                if (System.IO.Directory.Exists(privatepath) == false)
                {
                    System.IO.Directory.CreateDirectory(privatepath);
                }
                if (System.IO.Directory.Exists(sharepath) == false)
                {
                    System.IO.Directory.CreateDirectory(sharepath);
                }
            }
            catch
            {

            }
        }

        // 程序初始化
        InitializeTerms();

        myFilename = "";

        // 打开默认文件
        void openFile(string filename)
        {
            myFilename = filename;
            string PathName = Path.GetDirectoryName(filename);
            FileProgressDialog.CancelButton.onClick.AddListener(OnAutoCancel);
            FileProgressDialog.Show("正在打开文件", true);

            if (FileSub != null)
            {
                StopCoroutine(FileSub);
            }

            OpenReportEvent.RemoveAllListeners();
            OpenCompleteEvent.RemoveAllListeners();

            OpenReportEvent.AddListener(OnOpenReport);
            OpenCompleteEvent.AddListener(OnOpenComplete);

            FileSub = OpenAsync(myFilename);
            StartCoroutine(FileSub);

            BasePath = PathName;
            ProjectPath = BasePath;
        }

        // Priority: a file named on the command line, then the name stored in 我的程序\\启动.txt, then
        // an empty start in the 我的程序 folder, which is created if needed.
        if (clis.Length > 1 && File.Exists(clis[1]))
        {
            openFile(Path.GetFullPath(clis[1]));
        }
        else if (File.Exists(StartPath + $"\\我的程序\\启动.txt"))
        {
            // The file's whole content is used as a path relative to 我的程序.
            string pathname = File.ReadAllText(StartPath + $"\\我的程序\\启动.txt");
            if (File.Exists(StartPath + $"\\我的程序\\" + pathname))
            {
                openFile(StartPath + $"\\我的程序\\" + pathname);
            }
            else
            {
                BasePath = StartPath + $"\\我的程序";
                ProjectPath = BasePath;
            }
        }
        else
        {
            string basepath = StartPath + $"\\我的程序";
            try
            {
                if (System.IO.Directory.Exists(basepath) == false)
                {
                    System.IO.Directory.CreateDirectory(basepath);
                }
            }
            catch
            {

            }
            BasePath = basepath;
            ProjectPath = BasePath;
        }

        UpdateWindowText();
    }

    // Update is called once per frame
    public void Update()
    {
        // Drives the interpreter once per frame.
        myInterpreter.OnUpdate();
    }

    // -------------
    // Windows API
    // -------------
    static public int MsgBox(string Text, string Caption, int style)
    {
        if (style == 0)
        {
            return MsgBox(GetActiveWindow(), Text, Caption, /* MB_ICONINFORMATION */ 0x00000040L | /* MB_TASKMODAL */ 0x00002000L);
        }
        else if (style == 1)
        {
            return MsgBox(GetActiveWindow(), Text, Caption, /* MB_ICONQUESTION */ 0x00000020L | /* MB_TASKMODAL */ 0x00002000L | /* MB_YESNO */ 0x00000004L);
        }

        return 0;
    }

    /// <summary>
    /// Only runs while the process has an active window. The title is "汉语言运行" alone, or followed by
    /// " - " and the full file path.
    /// </summary>
    public void UpdateWindowText()
    {
        if (GetActiveWindow() != IntPtr.Zero)
        {
            string res;
            res = "汉语言运行";
            if (myFilename == null || myFilename.Length == 0)
            {
                SetWindowText(GetActiveWindow(), res);
            }
            else
            {
                SetWindowText(GetActiveWindow(), res + " - " + myFilename);
            }
        }
    }

}
