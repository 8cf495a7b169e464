// The player's start: does Unity's part for April2 (scene, frames, the user's input) and prints the print area as it changes.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

static class Player
{
    static PrintEcho echo;
    static bool lineOpen;

    /// <summary>
    /// mono Player.exe [program.hpp] — April2 reads the command line itself. Actions come from standard input (see
    /// Actions.cs; `show Drawing2D` prints what the 2D drawing overlay drew in the last frame); frames run at 60 a
    /// second while no action is waiting. With the input at its end the player ends once the program has nothing left
    /// to do.
    /// </summary>
    static void Main()
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        SceneBuilder.BuildPlayer();
        SceneBuilder.AddApril2();
        echo = new PrintEcho(GameObject.Find("PrintText").GetComponent<Text>());
        var actions = new Actions(Console.Out, Frame);
        var inputOpen = true;
        var idle = 0;
        while (true)
        {
            if (inputOpen && ActionInput.Ready(10))
            {
                var line = ActionInput.ReadLine();
                if (line == null) inputOpen = false;
                else if (line.Trim() == "show Drawing2D")
                    foreach (var l in Drawing2D.Frame.DefaultIfEmpty("(nothing)")) Console.WriteLine("Drawing2D: " + l);
                else if (!actions.Do(line)) break;
                continue;
            }
            Frame();
            if (!inputOpen)
            {
                idle = Stopped() ? idle + 1 : 0;
                if (idle >= 30) break;
            }
        }
        if (lineOpen) Console.WriteLine();
        Environment.Exit(0);
    }

    /// <summary>
    /// One frame, then whatever the print area gained since the last one.
    /// </summary>
    static void Frame()
    {
        EngineLoop.Frame(1 / 60f);
        var added = echo.Added();
        if (added.Length > 0)
        {
            Console.Write(added);
            lineOpen = !added.EndsWith("\n");
        }
    }

    /// <summary>
    /// Nothing is opening and the program is stopped, or paused, or waits for input, or has no thread left to run
    /// and nothing but the user could start one.
    /// </summary>
    static bool Stopped()
    {
        var it = April2.myInterpreter;
        if (it == null) return true;
        if (April2.FileProgressDialog.DialogRect.gameObject.activeSelf) return false;
        return !it.AmRunning || it.AmPause || it.AmBusy || it.Index >= it.Program.Count ||
            (it.Index == -1 && it.TaskIndices.Count == 0 && (it.Networks.MClient == null || it.Networks.MClient.Count == 0));
    }
}
