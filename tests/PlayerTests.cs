/*
 * Drives the player as a separate process through PlayerRun and checks what it prints. The cases
 * are a program named on the command line, the start program named in 我的程序/启动.txt when no argument
 * is given, files that are missing or unreadable, and the line layout the loader accepts. The last
 * test reads the instruction set file copied beside the tests and, by reflection on Interpreter
 * and TokenEnum, checks that every id is unique and that handler names and token values agree with
 * that file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

/// <summary>The player starts and runs a program (April2 as examples/Player joins it).</summary>
public class PlayerTests
{
    /// <summary>
    /// Climbs four folders from the test build folder to the repository root, as PlayerRun.Root
    /// does, then goes into examples/Player.
    /// </summary>
    static readonly string Hello = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
        "..", "..", "..", "..", "examples", "Player", "hello.hpp"));
    const string HelloOutput = "n=0 n*n+1=1\nn=1 n*n+1=2\nn=2 n*n+1=5\nend\n";

    [Fact]
    public void ProgramNamedOnTheCommandLineRuns()
    {
        Assert.Equal(HelloOutput, PlayerRun.Start(PlayerRun.NewStart(), Hello));
    }

    [Fact]
    public void WithoutArgumentTheStartProgramRunsOrNothing()
    {
        var start = PlayerRun.NewStart();
        // A run with no argument prints nothing but must leave a 我的程序 folder in the start folder,
        // which the next steps write into.
        Assert.Equal("", PlayerRun.Start(start, null));
        Assert.True(Directory.Exists(Path.Combine(start, "我的程序")));
        File.WriteAllText(Path.Combine(start, "我的程序", "启动.txt"), "none.hpp");   // names no program: the panel shows 我的程序
        // The expected text puts a backslash before the folder name, so the panel's path is
        // matched with Windows separators.
        Assert.EndsWith("\\我的程序\n", PlayerRun.Start(start, null, "click ProjectCom\nshow ProjectFolderText\n"));
        File.Copy(Hello, Path.Combine(start, "我的程序", "hello.hpp"));
        File.WriteAllText(Path.Combine(start, "我的程序", "启动.txt"), "hello.hpp");
        Assert.Equal(HelloOutput, PlayerRun.Start(start, null));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("just some text\r\n")]
    [InlineData("3\r\n0:4\r\n")]
    public void MissingOrBrokenFileStartsNothing(string content)
    {
        var start = PlayerRun.NewStart();
        var file = Path.Combine(start, "bad.hpp");
        // Encoding.Unicode writes UTF-16 text. In the null case no file is written at all, and the
        // last case gives a count of 3 followed by a single line.
        if (content != null) File.WriteAllText(file, content, Encoding.Unicode);
        Assert.Equal("", PlayerRun.Start(start, file));
        // Errors is thread-static and set by each Exec, so it holds the standard error of the run
        // just above.
        Assert.DoesNotContain("Exception", PlayerRun.Errors);
    }

    [Fact]
    public void ProgramFileLayoutIgnoresIndexTextAndNotes()
    {
        var start = PlayerRun.NewStart();
        var words = Asm.Words("StringValue \"ok\" PrintLine End", out _);
        // Builds the layout by hand: the word count, one line per word with a w: prefix and a
        // trailing note, then a closing 0. The file is written with a UTF-8 byte order mark.
        var text = new StringBuilder().Append(words.Count).Append("\n");
        foreach (var w in words) text.Append("w:").Append(w).Append(" any note\n");
        text.Append("0\n");
        File.WriteAllText(Path.Combine(start, "p.hpp"), text.ToString(), new UTF8Encoding(true));
        Assert.Equal("ok\n", PlayerRun.Start(start, Path.Combine(start, "p.hpp")));
    }

    [Fact]
    public void InstructionSetBindsEveryLineToAHandler()
    {
        var lines = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "sets", "instructset.txt"))
            .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('|')).ToList();
        // The file is split on CRLF only, and every line's first field must parse as a long; an
        // equal distinct count means no id repeats.
        Assert.Equal(lines.Count, lines.Select(f => long.Parse(f[0])).Distinct().Count());
        // Handlers are the public, parameterless void methods declared on Interpreter itself,
        // minus the five lifecycle names. Each of them must appear as some line's second field.
        var handlers = typeof(Interpreter).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(m => m.ReturnType == typeof(void) && m.GetParameters().Length == 0 && !m.IsSpecialName).Select(m => m.Name)
            .Except(new[] { "OnUpdate", "Run", "Pause", "Stop", "OnExit" });
        Assert.Empty(handlers.Except(lines.Select(f => f[1])));
        foreach (var f in lines)
        {
            var token = typeof(TokenEnum).GetField(f[1], BindingFlags.Public | BindingFlags.Static);
            // Only names that are both a TokenEnum field and an Interpreter method are compared.
            // Unboxing the field value to long requires the enum's underlying type to be long.
            if (token != null && typeof(Interpreter).GetMethod(f[1]) != null)
                Assert.Equal((long)token.GetValue(null), long.Parse(f[0]));
        }
    }
}
