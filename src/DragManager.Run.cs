using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The editor's run side of DragManager: compile (errors in a message box), run and debug in the player's
/// Interpreter (toolbar Run, Pause/continue, single step, Stop; running-line marker), and export (编译导出):
/// name.hpp in the layout Interpreter.OpenRpnFile reads, name.res and 共享资源.res in the layout
/// ResManager.UnpackAsync reads, beside the program.
/// </summary>
public partial class DragManager
{
    /// <summary>
    /// Makes the editor's interpreter on the run objects of the scene (they must be active now), wires the run and
    /// export buttons and starts the loop that runs the program frame by frame.
    /// </summary>
    void Awake()
    {
        var it = new Interpreter();
        foreach (string r in Resources.Load<TextAsset>("sets/instructset").text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            it.LoadOneInterpreter(r);
        it.Grid.Hide();
        ControlBase.thisInterpreter = it;
        it.OnInterpreterBreak.AddListener(OnRunBreak);
        it.OnInterpreterResume.AddListener(() => RunningPoint.SetActive(false));
        it.OnInterpreterExit.AddListener(OnRunExit);
        myInterpreter = it;
        Wire("RunCom", RunCom);
        Wire("PauseCom", RunPauseClick);
        Wire("DebugRunOneCom", RunOneClick);
        Wire("StopCom", RunStopClick);
        Wire("CompileCom", CompileCom);
        StartCoroutine(RunLoop());
    }

    /// <summary>While debugging, each frame takes the breakpoints as they are now and runs the program on.</summary>
    IEnumerator RunLoop()
    {
        while (true)
        {
            if (AmDebugging)
            {
                UpdateBreaks();
                myInterpreter.OnUpdate();
            }
            yield return null;
        }
    }

    /// <summary>Numbers the lines and compiles the world; shows the errors and returns false when there are any.</summary>
    public static bool CompileWorld(bool debug)
    {
        UpdateLineNumbers();
        if (Compiler.Compile(out string result, debug)) return true;
        MsgBox(result, "编译", MsgBoxIcon.OK);
        return false;
    }

    /// <summary>Run: compiles with debug information and runs the program in the run panel.</summary>
    public static void RunCom()
    {
        Interpreter it = myInterpreter;
        if (it.AmRunning || !CompileWorld(true)) return;
        it.Program.Clear();
        it.Program.AddRange(Compiler.AllProgram);
        it.AllEntries = new SortedDictionary<string, int>(Compiler.AllProgramEntries);
        it.AllDebugNames = new List<string[]>(AllReferenceInfo);
        it.AllBreakpoints = Compiler.AllBreakpoints;
        it.LocalReferenceNames.Clear();
        it.AmDebug = true;
        it.AmOnestep = false;
        string fn = myFilename ?? Path.Combine(Environment.CurrentDirectory, "程序");
        it.WorkPathName = Path.GetDirectoryName(fn);
        it.Filename = Path.GetFileNameWithoutExtension(fn);
        it.PrivatePath = PrivatePath(fn);
        it.SharedPath = SharedPath(fn);
        it.RunPanel.SetActive(true);
        RunPauseCom.SetActive(true);
        RunStopCom.SetActive(true);
        RunOneCom.SetActive(true);
        AmDebugging = true;
        it.Run();
    }

    /// <summary>Pause / continue.</summary>
    public static void RunPauseClick()
    {
        myInterpreter.AmOnestep = false;
        myInterpreter.Pause();
    }

    /// <summary>Single step: runs to the next statement and pauses there.</summary>
    public static void RunOneClick()
    {
        myInterpreter.AmOnestep = true;
        if (myInterpreter.AmPause) myInterpreter.Pause();
    }

    public static void RunStopClick()
    {
        myInterpreter.Stop();
    }

    static void OnRunBreak()
    {
        if (AllCatalog.TryGetValue(myInterpreter.LineIndex, out DragExpression de) && de != null) de.SetRunning();
    }

    static void OnRunExit()
    {
        AmDebugging = false;
        RunningPoint.SetActive(false);
        RunPauseCom.SetActive(false);
        RunStopCom.SetActive(false);
        RunOneCom.SetActive(false);
        myInterpreter.RunPanel.SetActive(false);
    }

    /// <summary>编译导出: compiles without debug information and writes name.hpp, name.res and 共享资源.res beside the program.</summary>
    public static void CompileCom()
    {
        if (myFilename == null)
        {
            MsgBox("请先保存程序。", "编译导出", MsgBoxIcon.OK);
            return;
        }
        if (!CompileWorld(false)) return;
        string dir = Path.GetDirectoryName(myFilename), name = Path.GetFileNameWithoutExtension(myFilename);
        WriteRpnFile(dir + "\\" + name + ".hpp", Compiler.AllProgram, Compiler.AllProgramEntries);
        PackRes(PrivatePath(myFilename), dir + "\\" + name + ".res");
        PackRes(SharedPath(myFilename), dir + "\\共享资源.res");
        MsgBox("已导出" + name + ".hpp", "编译导出", MsgBoxIcon.OK);
    }

    /// <summary>UTF-16: the word count, "index:word" per word, the entry count, then each entry's name and position.</summary>
    public static void WriteRpnFile(string fn, List<long> program, IDictionary<string, int> entries)
    {
        var sb = new StringBuilder().Append(program.Count).Append("\r\n");
        for (int i = 0; i < program.Count; i++) sb.Append(i).Append(':').Append(program[i]).Append("\r\n");
        sb.Append(entries.Count).Append("\r\n");
        foreach (var e in entries) sb.Append(e.Key).Append("\r\n").Append(e.Value).Append("\r\n");
        File.WriteAllText(fn, sb.ToString(), Encoding.Unicode);
    }

    /// <summary>Packs the files of a folder (none when it is missing): Int32 count; per file its name, MD5 and Int64 length; then the data.</summary>
    public static void PackRes(string folder, string resFile)
    {
        string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        using (var w = new BinaryWriter(File.Create(resFile)))
        using (var md5 = MD5.Create())
        {
            w.Write(files.Length);
            foreach (string f in files)
            {
                w.Write(Path.GetFileName(f));
                w.Write(md5.ComputeHash(File.ReadAllBytes(f)));
                w.Write(new FileInfo(f).Length);
            }
            foreach (string f in files) w.Write(File.ReadAllBytes(f));
        }
    }
}
