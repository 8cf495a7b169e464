using System.IO;
using System.Text;
using Xunit;

/// <summary>The player starts and runs a program (April2 as examples/Player joins it).</summary>
public class PlayerTests
{
    static readonly string Hello = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
        "..", "..", "..", "..", "examples", "Player", "hello.hpp"));

    [Fact]
    public void ProgramNamedOnTheCommandLineRuns()
    {
        var output = PlayerRun.Start(PlayerRun.NewStart(), Hello);
        Assert.Equal("n=0 n*n+1=1\nn=1 n*n+1=2\nn=2 n*n+1=5\nend\n", output);
    }
}

public class AsmCheck
{
    [Fact]
    public void Runs()
    {
        var output = PlayerRun.Program(@"
            Apply 0
            Value #0 Reference 0 Let      ; x=0 -- unused
            loop:
            StringValue ""hi"" PrintLine
            Goto @end
            StringValue ""no"" PrintLine
            end:
            PushPos @back StringValue ""f"" Value #2 CallFunction
            back:
            Str PrintLine
            End
            function:f
            Function Alloc 1
            LocalReference 0 Value #10 Multiply PopReturn 1");
        Assert.Equal("hi\n20\n", output);
    }
}
