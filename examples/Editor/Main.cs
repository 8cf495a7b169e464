// The editor's start: does Unity's part for DragManager (scene, frames, the user's input) and prints the print area as it changes.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

static class Editor
{
    static PrintEcho echo;

    /// <summary>
    /// mono Editor.exe — actions come from standard input (see Actions.cs), and `tree` prints the program area
    /// (EditorScene.Tree); frames run at 60 a second while no action is waiting. With the input at its end the editor
    /// ends once no program is running.
    /// </summary>
    static void Main()
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        EditorScene.BuildEditor();
        EditorScene.AddEditor();
        echo = new PrintEcho(GameObject.Find("PrintText").GetComponent<Text>());
        var actions = new Actions(Console.Out, Frame);
        var inputOpen = true;
        var idle = 0;
        Frame();
        while (true)
        {
            if (inputOpen && ActionInput.Ready(10))
            {
                var line = ActionInput.ReadLine();
                if (line == null) inputOpen = false;
                else if (line.Trim() == "tree") Console.Write(EditorScene.Tree());
                else if (!actions.Do(line)) break;
                continue;
            }
            Frame();
            if (!inputOpen)
            {
                idle = DragManager.AmDebugging ? 0 : idle + 1;
                if (idle >= 30) break;
            }
        }
        Console.Out.Flush();
        Environment.Exit(0);
    }

    /// <summary>One frame, then whatever the print area gained since the last one.</summary>
    static void Frame()
    {
        EngineLoop.Frame(1 / 60f);
        Console.Write(echo.Added());
    }
}
