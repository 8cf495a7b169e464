using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Runs the player (and the editor) the way the README does (mono Player.exe program.hpp, MONO_IOMAP=all) in a copy of its
/// build folder, feeding the user's actions on standard input, and returns what it printed.
/// </summary>
static class PlayerRun
{
    static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
    static readonly string Config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
    /// <summary>The test runs' start folders; those of an earlier test run are removed when this one begins.</summary>
    static readonly string Runs = Path.Combine(Path.GetTempPath(), "program-test-runs");

    static PlayerRun()
    {
        if (Directory.Exists(Runs)) Directory.Delete(Runs, true);
    }

    /// <summary>A fresh copy of a start's build folder (Player or Editor), for one test; keep picks the files copied.</summary>
    public static string NewStart(string app = "Player", Func<string, bool> keep = null)
    {
        var src = Path.Combine(Root, "examples", app, "bin", Config, "net48");
        var dst = Path.Combine(Runs, app.ToLower() + "-" + Guid.NewGuid().ToString("N"));
        foreach (var d in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(d.Replace(src, dst));
        Directory.CreateDirectory(dst);
        foreach (var f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            if (keep == null || keep(f)) File.Copy(f, f.Replace(src, dst));
        return dst;
    }

    /// <summary>Assembles src (see Asm) into start/prog/name.hpp and runs it.</summary>
    public static string Program(string src, string input = "", string name = "t")
    {
        var start = NewStart();
        return Start(start, Asm.Write(Path.Combine(start, "prog", name + ".hpp"), src), input);
    }

    /// <summary>Runs the player in the start folder with the given argument (null: none) and standard input.</summary>
    public static string Start(string start, string arg, string input = "", int seconds = 60) =>
        string.Join("\n", Exec("Player", start, arg == null ? "" : " \"" + arg + "\"", input, seconds).Split('\n')
            .Where(l => !l.StartsWith("[Window]")));

    /// <summary>Runs mono app.exe args in start with the input; its standard output without carriage returns.</summary>
    public static string Exec(string app, string start, string args, string input, int seconds)
    {
        var psi = new ProcessStartInfo("mono", app + ".exe" + args)
        {
            WorkingDirectory = start, UseShellExecute = false, RedirectStandardInput = true,
            RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8,
        };
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (var p = Process.Start(psi))
        {
            var err = p.StandardError.ReadToEndAsync();
            var stdin = new StreamWriter(p.StandardInput.BaseStream, new UTF8Encoding(false));
            stdin.Write(input.Replace("\r\n", "\n"));
            stdin.Close();
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(seconds * 1000)) { p.Kill(); throw new TimeoutException(output.Result + err.Result); }
            Errors = err.Result;
            return output.Result.Replace("\r", "");
        }
    }

    /// <summary>What the last run wrote to standard error (Unity's Debug log).</summary>
    [ThreadStatic] public static string Errors;
}
