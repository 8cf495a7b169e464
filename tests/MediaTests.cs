using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>The player's resources, media, 3D, network and system jobs, and plugins (through the player's start).</summary>
public class MediaTests
{
    /// <summary>A mono 16-bit PCM .wav of the given length (100 samples a second).</summary>
    static byte[] Wav(double seconds)
    {
        int n = (int)Math.Round(seconds * 100);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 2 * n); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(100); w.Write(200); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(2 * n); w.Write(new byte[2 * n]);
        return ms.ToArray();
    }

    /// <summary>A .res: Int32 count; per entry name, 16-byte MD5, Int64 length; then the data.</summary>
    internal static byte[] Res(params (string name, byte[] data)[] files)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(files.Length);
        foreach (var f in files)
        {
            w.Write(f.name);
            w.Write(System.Security.Cryptography.MD5.Create().ComputeHash(f.data));
            w.Write((long)f.data.Length);
        }
        foreach (var f in files) w.Write(f.data);
        return ms.ToArray();
    }

    /// <summary>Runs src as start/prog/t.hpp after writing the given files (relative to start/prog).</summary>
    static string Run(string src, string input = "", params (string name, byte[] data)[] files)
    {
        var start = PlayerRun.NewStart();
        var prog = Path.Combine(start, "prog");
        Directory.CreateDirectory(prog);
        foreach (var f in files) File.WriteAllBytes(Path.Combine(prog, f.name), f.data);
        return PlayerRun.Start(start, Asm.Write(Path.Combine(prog, "t.hpp"), src.Replace("$PROG", prog)), input);
    }

    /// <summary>t.res and 共享资源.res unpack when the program opens; a.wav is found in the private folder first, b.wav
    /// in the shared one, c.wav as given (the lengths 2, 4 and 5 s tell which file was found).</summary>
    [Fact]
    public void ResourcesUnpackAndAreFoundPrivateThenSharedThenAsGiven()
    {
        var output = Run(@"
            StringValue ""a"" StringValue ""a.wav"" Value #100 Value #0 CreateSoundPlayer
            StringValue ""b"" StringValue ""b.wav"" Value #100 Value #0 CreateSoundPlayer
            StringValue ""c"" StringValue ""$PROG/c.wav"" Value #100 Value #0 CreateSoundPlayer
            StringValue ""a"" GetSoundPlayerLength StringValue ""b"" GetSoundPlayerLength StrAdd
            StringValue ""c"" GetSoundPlayerLength StrAdd PrintLine
            End", "",
            ("t.res", Res(("a.wav", Wav(2)))), ("共享资源.res", Res(("a.wav", Wav(3)), ("b.wav", Wav(4)))), ("c.wav", Wav(5)));
        Assert.Equal("245\n", output);
    }

    [Fact]
    public void UnpackEmptiesEachFolderAndWritesItsResIntoIt()
    {
        // Files of a program opened before are removed from both folders, also when there is no .res for one.
        var dir = PlayerRun.NewStart();
        foreach (var old in new[] { "p", "s" })
        {
            Directory.CreateDirectory(Path.Combine(dir, old, "sub"));
            File.WriteAllBytes(Path.Combine(dir, old, "a.wav"), new byte[] { 9 });
        }
        File.WriteAllBytes(Path.Combine(dir, "s.res"), Res(("x.txt", new byte[] { 1, 2 }), ("y.png", new byte[] { 3 })));
        string done = null;
        float last = 0;
        ResManager.UnpackComplete.RemoveAllListeners();
        ResManager.UnpackReport.RemoveAllListeners();
        ResManager.UnpackComplete.AddListener(r => done = r);
        ResManager.UnpackReport.AddListener(r => last = r);
        for (var e = ResManager.UnpackAsync(dir + "\\none.res", dir + "\\s.res", dir + "\\p", dir + "\\s"); e.MoveNext();) { }
        Assert.Equal("", done);
        Assert.Equal(1f, last);
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dir, "p")));
        Assert.Equal(new[] { "x.txt", "y.png" }, Directory.GetFileSystemEntries(Path.Combine(dir, "s")).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(dir, "s", "x.txt")));
        Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(dir, "s", "y.png")));
    }

    /// <summary>A .res cut short in its header or in its data stops the open with the unpack message.</summary>
    [Theory]
    [InlineData(10)]
    [InlineData(-1)]
    public void TruncatedResStopsTheOpen(int cut)
    {
        var res = Res(("a.wav", Wav(1)));
        var output = Run(@"StringValue ""ran"" PrintLine End", "", ("t.res", res.Take(cut > 0 ? cut : res.Length + cut).ToArray()));
        Assert.StartsWith("[MessageBox] 汉语言图形化编程软件: 导入资源文件时遇到了问题。\n", output);
        Assert.DoesNotContain("ran", output);
    }

    /// <summary>
    /// A named player plays, pauses, seeks, loops and takes a new sound; an .mp3 cannot decode here (no ACM codecs) and
    /// becomes the 1 s silent clip; a one-shot sound plays for its length, then is gone.
    /// </summary>
    [Fact]
    public void Sounds()
    {
        var output = Run(@"
            StringValue ""$PROG/one.wav"" Value #50 PlaySoundOne
            StringValue ""p"" StringValue ""$PROG/a.wav"" Value #50 Value #0 CreateSoundPlayer
            StringValue ""p"" GetSoundPlayerLength PrintLine
            StringValue ""p"" GetSoundPlayerVolume PrintLine
            StringValue ""p"" GetSoundPlayerLoop PrintLine
            Value #0.5 Delay
            StringValue ""p"" GetSoundPlayerTime Value #10 Multiply Round PrintLine
            StringValue ""p"" SoundPlayerStop
            Value #0.5 Delay
            StringValue ""p"" GetSoundPlayerTime Value #10 Multiply Round PrintLine
            StringValue ""p"" Value #1 SetSoundPlayerTime
            StringValue ""p"" Value #20 SetSoundPlayerVolume
            StringValue ""p"" Value #1 SetSoundPlayerLoop
            StringValue ""p"" SoundPlayerPlay
            Value #1.5 Delay
            StringValue ""p"" GetSoundPlayerTime Value #10 Multiply Round PrintLine
            StringValue ""p"" GetSoundPlayerVolume Round PrintLine
            StringValue ""p"" GetSoundPlayerLoop PrintLine
            StringValue ""p"" StringValue ""$PROG/b.mp3"" SetSoundPlayerSound
            StringValue ""p"" GetSoundPlayerLength PrintLine
            End", "wait 20\nshow _SoundOne_1\nwait 60\nshow _SoundOne_1\n",
            ("a.wav", Wav(2)), ("one.wav", Wav(1)), ("b.mp3", Mp3));
        Assert.Equal("2\n50\n0\n_SoundOne_1: (off screen)\n_SoundOne_1: (no text)\n5\n5\n[action] no object _SoundOne_1\n" +
            "5\n20\n1\n1\n", output);
    }

    /// <summary>Four silent MPEG-1 layer III frames (128 kbit/s, 44.1 kHz, 417 bytes each).</summary>
    static readonly byte[] Mp3 = Enumerable.Range(0, 4 * 417)
        .Select(i => (byte)(i % 417 == 0 ? 0xFF : i % 417 == 1 ? 0xFB : i % 417 == 2 ? 0x90 : i % 417 == 3 ? 0x64 : 0)).ToArray();

    /// <summary>
    /// Movie players: the ready event (its sub named in upper case) gets the player's name; time runs while playing
    /// and stops on MoviePlayerStop; a new movie starts again from 0. The stand-in knows no length (0).
    /// </summary>
    [Fact]
    public void MoviePlayers()
    {
        var output = Run(@"
            StringValue ""m"" Value #0 Value #0 Tuple2 Value #32 Value #18 Tuple2 StringValue ""$PROG/a.mp4"" Value #40 Value #0
            StringValue ""OnReady"" BeginCreateMoviePlayer
            StringValue ""n"" Value #0 Value #0 Tuple2 Value #32 Value #18 Tuple2 StringValue ""$PROG/a.mp4"" Value #100 Value #1
            CreateMoviePlayer
            Value #0.5 Delay
            StringValue ""n"" GetMoviePlayerTime Value #10 Multiply Round PrintLine
            StringValue ""n"" MoviePlayerStop
            Value #0.5 Delay
            StringValue ""n"" GetMoviePlayerTime Value #10 Multiply Round PrintLine
            StringValue ""n"" MoviePlayerPlay
            StringValue ""n"" Value #0 SetMoviePlayerLoop
            StringValue ""n"" Value #30 SetMoviePlayerVolume
            Value #0.5 Delay
            StringValue ""n"" GetMoviePlayerTime Value #10 Multiply Round PrintLine
            StringValue ""n"" GetMoviePlayerVolume Round PrintLine
            StringValue ""n"" GetMoviePlayerLoop PrintLine
            StringValue ""n"" GetMoviePlayerLength PrintLine
            StringValue ""n"" StringValue ""$PROG/b.mp4"" SetMoviePlayerMovie
            Value #0.5 Delay
            StringValue ""n"" GetMoviePlayerTime Value #10 Multiply Round PrintLine
            End
            sub:onready
            Sub Alloc 1
            StringValue ""ready "" LocalReference 0 StrAdd PrintLine
            LocalReference 0 GetMoviePlayerVolume PrintLine
            PopGoto 1", "", ("a.mp4", new byte[1]), ("b.mp4", new byte[1]));
        Assert.Equal("ready m\n40\n5\n5\n10\n30\n0\n0\n5\n", output);
    }

    /// <summary>Prints the vector argument with each part rounded: sub pv.</summary>
    const string PrintVector = @"
            sub:pv
            Sub Alloc 1
            LocalReference 0 V3X Round Str StringValue "","" StrAdd LocalReference 0 V3Y Round StrAdd StringValue "","" StrAdd
            LocalReference 0 V3Z Round StrAdd PrintLine
            PopGoto 1";

    /// <summary>A one-triangle red model in the text form NovModel.Read reads (line count, then tagged lines).</summary>
    static readonly byte[] Nvm = Encoding.ASCII.GetBytes(
        "8\na:0,0,0\nd:1\nc:255,0,0,255\nu:3\nv:0,0,0,0,0,1,0,0\nv:1,0,0,0,0,1,1,0\nv:0,1,0,0,0,1,0,1\nj:0,1,2\n");

    /// <summary>
    /// Bodies from a .nvm model: position, rotation, move, attach/detach, scale; a body named like the model file is not
    /// taken for a loaded model; a deleted body's position and axis read as 0,0,0; a file that does not parse gives an
    /// empty body and nothing else. The file's numbers read back under a decimal comma.
    /// </summary>
    [Fact]
    public void Bodies()
    {
        var output = Run(@"
            StringValue ""a"" StringValue ""$PROG/box.nvm"" Value #1 Value #2 Value #3 Tuple3 CreateBody
            PushPos @r1 StringValue ""pv"" StringValue ""a"" GetBodyPosition CallSub r1:
            StringValue ""a"" Value #0 Value #0 Value #0 Tuple3 SetBodyPosition
            StringValue ""a"" Value #90 SetBodyRotationY
            PushPos @r2 StringValue ""pv"" StringValue ""a"" Value #0 Value #0 Value #1 Tuple3 GetBodyAxis CallSub r2:
            StringValue ""a"" Value #0 Value #0 Value #1 Tuple3 BodyMove
            PushPos @r3 StringValue ""pv"" StringValue ""a"" GetBodyPosition CallSub r3:
            StringValue ""a"" Value #90 BodyRotateY
            StringValue ""a"" Value #1 Value #0 Value #0 Tuple3 Value #90 BodyRotate
            PushPos @r4 StringValue ""pv"" StringValue ""a"" Value #0 Value #0 Value #1 Tuple3 GetBodyAxis CallSub r4:
            StringValue ""b"" StringValue ""$PROG/box.nvm"" Value #0 Value #0 Value #5 Tuple3 CreateBody
            StringValue ""b"" StringValue ""a"" BodyAttach
            StringValue ""a"" Value #2 SetBodyScaleA
            StringValue ""a"" Value #0 Value #1 Value #0 Tuple3 BodyMove
            PushPos @r5 StringValue ""pv"" StringValue ""b"" GetBodyPosition CallSub r5:
            StringValue ""b"" BodyDetach
            StringValue ""a"" Value #2 BodyScaleA
            StringValue ""a"" Value #1 Value #1 Value #1 Tuple3 SetBodyScaleV3
            StringValue ""a"" Value #1 Value #2 Value #1 Tuple3 BodyScaleV3
            PushPos @r6 StringValue ""pv"" StringValue ""b"" GetBodyPosition CallSub r6:
            StringValue ""box.nvm"" StringValue ""$PROG/box.nvm"" Value #0 Value #0 Value #0 Tuple3 CreateBody
            StringValue ""c"" StringValue ""$PROG/box.nvm"" Value #7 Value #0 Value #0 Tuple3 CreateBody
            PushPos @r7 StringValue ""pv"" StringValue ""box.nvm"" GetBodyPosition CallSub r7:
            StringValue ""a"" DeleteBody
            PushPos @r8 StringValue ""pv"" StringValue ""a"" GetBodyPosition CallSub r8:
            PushPos @r9 StringValue ""pv"" StringValue ""a"" Value #0 Value #0 Value #1 Tuple3 GetBodyAxis CallSub r9:
            StringValue ""d"" StringValue ""$PROG/bad.nvm"" Value #0 Value #0 Value #0 Tuple3 CreateBody
            End" + PrintVector, "wait 30\nshow bad\n", ("box.nvm", Nvm), ("bad.nvm", new byte[] { 120 }));
        Assert.Equal("1,2,3\n1,0,0\n1,0,0\n0,-1,0\n-1,0,9\n-1,0,9\n0,0,0\n0,0,0\n0,0,0\n[action] no object bad\n", output);
        var culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var ms = new MemoryStream();
            var w = new StreamWriter(ms);
            new NovModel { Axis = new UnityEngine.Vector3(0.5f, 0, 0) }.Write(w);
            w.Flush();
            ms.Position = 0;
            Assert.Equal(0.5f, NovModel.Read(new StreamReader(ms)).Axis.x);
        }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }

    /// <summary>
    /// The camera: first person, its axis, world to screen and back, walking with W when allowed, third person around a
    /// target that is not the origin; turning the head up and third person both stop at the pole.
    /// </summary>
    [Fact]
    public void Camera()
    {
        var output = Run(@"
            PushPos @r1 StringValue ""pv"" GetCameraPosition CallSub r1:
            Value #0 Value #0 Value #-10 Tuple3 Value #0 Value #0 Value #0 Tuple3 SetCamera1P
            Value #0 Delay
            PushPos @r2 StringValue ""pv"" Value #0 Value #0 Value #1 Tuple3 GetCameraAxis CallSub r2:
            Value #0 Value #0 Value #0 Tuple3 CameraPositionToScreen PrintLine
            PushPos @r3 StringValue ""pv"" Value #640 Value #360 Tuple2 CameraScreenToDirecion CallSub r3:
            Value #2 AllowCameraWalk
            Value #1 Delay
            PushPos @r4 StringValue ""pv"" GetCameraPosition CallSub r4:
            Value #2 AllowCameraHead Value #1 Delay
            PushPos @r7 StringValue ""pv"" GetCameraTarget CallSub r7:
            Value #5 Value #0 Value #0 Tuple3 Value #90 Value #0 Value #10 SetCamera3P
            PushPos @r5 StringValue ""pv"" GetCameraPosition CallSub r5:
            PushPos @r6 StringValue ""pv"" GetCameraTarget CallSub r6:
            GetCameraView PrintLine
            Value #5 Value #0 Value #0 Tuple3 Value #90 Value #120 Value #10 SetCamera3P
            PushPos @r8 StringValue ""pv"" GetCameraPosition CallSub r8:
            End" + PrintVector, "wait 20\nkey W\nmouse 640,100\nwait 60\nmouse 640,700\n");
        Assert.Equal("0,20,-40\n0,0,1\n640,360\n0,0,1\n0,0,-8\n0,10,-8\n5,0,10\n5,0,0\n1.57079637,0,10\n5,10,0\n", output);
    }

    /// <summary>
    /// EasyNet on UDP 11028 of 127.0.0.1 and a raw port (the program sends to itself on both); the raw handler echoes what
    /// it got to a test peer. The player runs 400 frames, then quits; the peer listens until then.
    /// </summary>
    [Fact]
    public void Network()
    {
        using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            int port, peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
            using (var free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            byte[] echo = null;
            var done = false;
            var talk = new Thread(() =>
            {
                peer.Client.ReceiveTimeout = 300;
                for (var until = DateTime.Now.AddSeconds(60); echo == null && !done && DateTime.Now < until;)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    try { echo = peer.Receive(ref from); } catch (SocketException) { }
                }
            });
            talk.Start();
            var output = Run(@"
                StringValue ""127.0.0.1"" ConnectEasyNet
                StringValue ""OnEasy"" HandleReceiveEasyNet
                Value #$PORT StringValue ""OnRaw"" HandleReceiveNet
                StringValue ""127.0.0.1"" Value #$PORT Value #1 Value #2 Value #3 Group 3 SendNet
                StringValue ""127.0.0.1"" Value #3 Value #1234 SendEasyNet
                StringValue ""127.0.0.1"" Value #4 Value #1 Value #2 Value #3 Value #4 Group 4 SendEasyNet4
                End
                sub:oneasy
                Sub Alloc 1 StringValue ""easy "" LocalReference 0 StrAdd PrintLine PopGoto 1
                sub:onraw
                Sub Alloc 1 StringValue ""raw "" LocalReference 0 StrAdd PrintLine
                StringValue ""127.0.0.1"" Value #$PEER LocalReference 0 SendNet PopGoto 1"
                .Replace("$PORT", port.ToString()).Replace("$PEER", peerPort.ToString()), "wait 400\nquit\n");
            done = true;
            talk.Join();
            Assert.Equal("easy 3,1234\neasy 4,67305985\n", output.Replace("raw 1,2,3\n", ""));
            Assert.Contains("raw 1,2,3\n", output);
            Assert.Equal(new byte[] { 1, 2, 3 }, echo);
        }
    }

    /// <summary>
    /// Shell runs a command; CopyText/PasteText go through the user32 stand-in's clipboard; a key literal (a KeyCode
    /// value, A = 97) is pressed by SendKeyDown; SendMouseMoveTo moves the mouse to (100,200) of the 1280x720 screen in
    /// mouse_event's absolute 0..65535 units; SendKeys needs a display for WinForms,
    /// so here it fails, is logged, and the program goes on.
    /// </summary>
    [Fact]
    public void SystemJobs()
    {
        var output = Run(@"
            Value #97 SendKeyDown
            Value #100 Value #200 Tuple2 SendMouseMoveTo
            StringValue ""/bin/sh"" StringValue ""$PROG/mk.sh hello"" Shell
            Value #1 Delay
            StringValue ""out.txt"" ReadFile PrintLine
            StringValue ""你好 clip"" CopyText
            PasteText PrintLine
            StringValue ""abc"" SendKeys
            StringValue ""end"" PrintLine
            End", "", ("mk.sh", Encoding.ASCII.GetBytes("echo $1 > $(dirname $0)/out.txt\n")));
        Assert.Equal("[keybd_event] vk=65 scan=0 down\n[mouse_event] flags=0x8001 dx=5119 dy=18204 data=0\nhello\n你好 clip\nend\n", output);
        Assert.Contains("System.Windows.Forms.XplatUI", PlayerRun.Errors);
    }

    static readonly string PluginDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "examples", "Plugin");

    /// <summary>A start folder whose Plugins hold the example plugin, its descriptor and the given descriptors.</summary>
    static string PluginStart(params (string name, string text)[] descriptors)
    {
        var start = PlayerRun.NewStart();
        var plugins = Path.Combine(start, "Plugins");
        var config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
        File.Copy(Path.Combine(PluginDir, "bin", config, "net48", "Plugin.dll"), Path.Combine(plugins, "Plugin.dll"));
        File.Copy(Path.Combine(PluginDir, "Plugin.txt"), Path.Combine(plugins, "Plugin.txt"));
        foreach (var d in descriptors) File.WriteAllText(Path.Combine(plugins, d.name), d.text);
        return start;
    }

    /// <summary>The example plugin's descriptor binds Twice to 1000, which a program then runs; an unreadable
    /// descriptor (here a dangling link) gives its message box and the others still load.</summary>
    [Fact]
    public void PluginOpcodeRuns()
    {
        var start = PluginStart();
        Process.Start("ln", "-s /nonexistent/none " + Path.Combine(start, "Plugins", "bad.txt")).WaitForExit();
        var output = PlayerRun.Start(start, Asm.Write(Path.Combine(start, "prog", "t.hpp"), "Value #21 1000 PrintLine End"));
        Assert.Equal($"[MessageBox] 汉语言图形化编程工具: 无法读取{start}\\Plugins/bad.txt文件。\n42\n", output);
    }

    /// <summary>
    /// LoadPlugins's text, shown once in a message box when the player starts, for a missing DLL, a type the DLL does not
    /// hold, a line that is no declaration, a DLL that is no assembly and a binding to a method the type lacks; the
    /// example plugin's own binding still runs.
    /// </summary>
    [Fact]
    public void PluginErrors()
    {
        var start = PluginStart(("m.txt", "*执行\nNone.dll|X.Y\n"), ("w.txt", "*执行\nPlugin.dll|ExamplePlugin.Nope\nPlugin.dll\n"),
            ("j.txt", "*执行\nJunk.dll|X.Y\n"), ("Junk.dll", "junk"), ("n.txt", "*执行\nPlugin.dll|ExamplePlugin.Doubler\n*外观\n1002|Nope\n"));
        var output = PlayerRun.Start(start, Asm.Write(Path.Combine(start, "prog", "t.hpp"), "Value #21 1000 PrintLine End"));
        Assert.Equal(1, output.Split('\n').Count(l => l.StartsWith("[MessageBox] 汉语言图形化编程工具: ")));
        Assert.EndsWith("\n42\n", output);
        Assert.Contains("\\Plugins/m.txt\n第2行：无法加载None.dll文件。找不到该函数库文件。None.dll|X.Y\n", output);
        Assert.Contains("\\Plugins/w.txt\n第2行：无法加载Plugin.dll中的ExamplePlugin.Nope类型。该类型的格式不正确。Plugin.dll|ExamplePlugin.Nope\n" +
            "第3行：外部函数库的声明格式不正确。Plugin.dll\n", output);
        Assert.Contains("\\Plugins/j.txt\n第2行：无法加载Junk.dll中的X.Y类型。找不到该类型。Junk.dll|X.Y\n", output);
        Assert.Contains("\\Plugins/n.txt\n第4行：无法找到类型中指定名称的解释程序。\n", output);
    }
}
