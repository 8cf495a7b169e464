// Stands in for the user at mouse and keyboard: reads actions, one a line, and delivers them as Unity's event system would.
//
// Actions (NAME is a GameObject's name, active objects first, or NAME/CHILD for a child by path; x,y are screen pixels from the bottom-left corner;
// a button is left, right or middle, left when left out; each action runs one frame after it unless noted):
//   point NAME            move the mouse onto NAME (pointer exit/enter)
//   mouse x,y             move the mouse to a screen point (pointer exit/enter; drags what is held)
//   down [NAME] [button]  press a mouse button on NAME (or where the mouse is)
//   up [NAME] [button]    release it on NAME (or where the mouse is): pointer up, click, drop, end of drag
//   click [NAME] [button] down and up on NAME, a frame each
//   drag NAME TO [button] press on NAME, move in steps (a frame each) to the object TO or the point x,y, release
//   type NAME text…       put the text into the input field on or under NAME (value changed, end edit), or choose the
//                         option with that text in the dropdown on or under NAME
//   key KEY [down|up]     press and release a key (a KeyCode name: A, Return, Space, UpArrow, F1, Alpha1 …), a frame each;
//                         with down or up only press it (held until up) or only release it
//   wait N                run N frames (a frame is 1/60 s)
//   show NAME             print the texts, pictures and tints of NAME and the objects under it, and whether
//                         NAME is hidden or off screen (no frame)
//   quit                  end
// Empty lines and lines starting with # are skipped. Actions given together run back to back, so let the program
// run with wait first. A yes/no message box takes the next input line as its answer (y or 是 is yes), so write the
// answer after the action or wait that brings the box up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Actions
{
    readonly TextWriter output;
    readonly Action frame;
    PointerEventData pointer;
    GameObject hovered;
    bool dragging;

    /// <summary>
    /// frame runs one frame of the start (EngineLoop.Frame and whatever the start does after it); output takes the
    /// texts of show and the complaints about unknown actions or objects.
    /// </summary>
    public Actions(TextWriter output, Action frame)
    {
        this.output = output;
        this.frame = frame;
    }

    /// <summary>
    /// Performs one action line; false for quit.
    /// </summary>
    public bool Do(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return true;
        var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        string verb = parts[0].ToLowerInvariant(), arg = parts.Length > 1 ? parts[1] : null;
        GameObject go = null;
        if (arg != null && (verb == "point" || verb == "drag" || verb == "show" || verb == "type" ||
            ((verb == "down" || verb == "up" || verb == "click") && ButtonOf(arg) == null)))
        {
            go = Find(arg);
            if (go == null)
            {
                output.WriteLine($"[action] no object {arg}");
                return true;
            }
        }
        var button = ButtonOf(parts.Last()) ?? PointerEventData.InputButton.Left;
        switch (verb)
        {
            case "point":
                MoveTo(CentreOf(go), go);
                frame();
                break;
            case "mouse":
                if (!TryPoint(arg, out var p)) goto default;
                MoveTo(p, null);
                frame();
                break;
            case "down":
                if (go != null) MoveTo(CentreOf(go), go);
                Press(button);
                frame();
                break;
            case "up":
                if (go != null) MoveTo(CentreOf(go), go);
                Release(button);
                frame();
                break;
            case "click":
                if (go != null) MoveTo(CentreOf(go), go);
                Press(button);
                frame();
                Release(button);
                frame();
                break;
            case "drag":
            {
                if (parts.Length < 3) goto default;
                var to = TryPoint(parts[2], out var end) ? null : Find(parts[2]);
                if (to != null) end = CentreOf(to);
                else if (!TryPoint(parts[2], out end))
                {
                    output.WriteLine($"[action] no object {parts[2]}");
                    return true;
                }
                var start = CentreOf(go);
                MoveTo(start, go);
                Press(button);
                frame();
                const int steps = 5;
                for (var i = 1; i <= steps; i++)
                {
                    MoveTo(Vector2.Lerp(start, end, (float)i / steps), i == steps ? to : null);
                    frame();
                }
                Release(button);
                frame();
                break;
            }
            case "type":
            {
                var field = Under(go).Select(o => o.GetComponent<InputField>()).FirstOrDefault(f => f != null);
                var dropdown = Under(go).Select(o => o.GetComponent<Dropdown>()).FirstOrDefault(d => d != null);
                if (field == null && dropdown != null)
                {
                    var option = line.Substring(line.IndexOf(arg, parts[0].Length, StringComparison.Ordinal) + arg.Length).Trim();
                    dropdown.value = dropdown.options.FindIndex(o => o.text == option);
                    frame();
                    break;
                }
                if (field == null)
                {
                    output.WriteLine($"[action] no input field on {arg}");
                    return true;
                }
                var text = line.Substring(line.IndexOf(arg, parts[0].Length, StringComparison.Ordinal) + arg.Length).Trim();
                // As Unity's event system does, an exception in a handler is logged and the actions go on.
                try { field.text = text; field.onEndEdit.Invoke(text); }
                catch (Exception e) { Debug.LogError(e); }
                frame();
                break;
            }
            case "key":
                if (arg == null || !Enum.IsDefined(typeof(KeyCode), arg)) goto default;
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg);
                if (parts.Length < 3 || parts[2] == "down") Input.SetKey(key, true);
                if (parts.Length < 3) frame();
                if (parts.Length < 3 || parts[2] == "up") Input.SetKey(key, false);
                frame();
                break;
            case "wait":
                if (!int.TryParse(arg, out var n)) goto default;
                for (var i = 0; i < n; i++) frame();
                break;
            case "show":
                Show(go);
                break;
            case "quit":
                return false;
            default:
                output.WriteLine($"[action] cannot do: {line}");
                break;
        }
        return true;
    }

    /// <summary>
    /// The object of that name, an active one before an inactive one; null if there is none. NAME/CHILD/… is a child by path.
    /// </summary>
    public static GameObject Find(string name)
    {
        var slash = name.IndexOf('/');
        if (slash > 0) return Find(name.Substring(0, slash))?.transform.Find(name.Substring(slash + 1))?.gameObject;
        GameObject inactive = null;
        foreach (var go in EngineLoop.AllObjects)
        {
            if (go.name != name) continue;
            if (go.activeInHierarchy) return go;
            if (inactive == null) inactive = go;
        }
        return inactive;
    }

    /// <summary>
    /// The object and every object under it.
    /// </summary>
    static IEnumerable<GameObject> Under(GameObject root)
    {
        return EngineLoop.AllObjects.Where(o =>
        {
            for (var t = o.transform; t != null; t = t.parent)
                if (t == root.transform) return true;
            return false;
        });
    }

    void Show(GameObject go)
    {
        var any = false;
        var corners = new Vector3[4];
        (go.transform as RectTransform)?.GetWorldCorners(corners);
        if (!go.activeInHierarchy) output.WriteLine($"{go.name}: (hidden)");
        else if (go.transform is RectTransform && (corners.All(c => c.x <= 0) || corners.All(c => c.x >= Screen.width) ||
            corners.All(c => c.y <= 0) || corners.All(c => c.y >= Screen.height)))
            output.WriteLine($"{go.name}: (off screen)");
        foreach (var o in Under(go))
        {
            // Pictures and tints other than plain white show too, and the sprite of an Image.
            var raw = o.GetComponent<RawImage>();
            var sprite = o.GetComponent<Image>()?.sprite;
            var text = o.GetComponent<InputField>()?.text ?? o.GetComponent<Text>()?.text;
            if (raw != null && (raw.texture != null || raw.color != Color.white))
                text = $"[picture {(raw.texture == null ? "none" : raw.texture.width + "x" + raw.texture.height)} {raw.color}]" + text;
            if (sprite != null) text = $"[sprite {sprite.name}]" + text;
            if (text == null) continue;
            output.WriteLine($"{o.name}: {text.Replace("\n", "\\n")}");
            any = true;
        }
        if (!any) output.WriteLine($"{go.name}: (no text)");
    }

    static PointerEventData.InputButton? ButtonOf(string word)
    {
        switch (word)
        {
            case "left": return PointerEventData.InputButton.Left;
            case "right": return PointerEventData.InputButton.Right;
            case "middle": return PointerEventData.InputButton.Middle;
            default: return null;
        }
    }

    static bool TryPoint(string text, out Vector2 p)
    {
        p = Vector2.zero;
        var xy = text?.Split(',');
        if (xy == null || xy.Length != 2 || !float.TryParse(xy[0], out var x) || !float.TryParse(xy[1], out var y)) return false;
        p = new Vector2(x, y);
        return true;
    }

    /// <summary>
    /// The screen point at the middle of a UI object (its world position otherwise).
    /// </summary>
    static Vector2 CentreOf(GameObject go)
    {
        if (go.transform is RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return (corners[0] + corners[2]) / 2;
        }
        return go.transform.position;
    }

    /// <summary>
    /// The topmost raycast target at a screen point.
    /// </summary>
    static GameObject HitAt(PointerEventData data)
    {
        var hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(data, hits);
        return hits.Count > 0 ? hits[0].gameObject : null;
    }

    /// <summary>
    /// Moves the mouse; the object under it is target when given, else the topmost raycast target. A held button drags.
    /// </summary>
    void MoveTo(Vector2 p, GameObject target)
    {
        if (pointer == null) pointer = new PointerEventData(EventSystem.current);
        var last = (Vector2)Input.mousePosition;
        Input.mousePosition = new Vector3(p.x, p.y, 0);
        pointer.position = p;
        pointer.delta = p - last;
        if (target == null) target = HitAt(pointer);
        if (pointer.pointerDrag != null && pointer.delta != Vector2.zero)
        {
            if (!dragging)
            {
                ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.beginDragHandler);
                dragging = true;
            }
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.dragHandler);
        }
        Hover(target);
    }

    /// <summary>
    /// Pointer exit to the objects left and pointer enter to the objects entered, each of the chains up to the common parent.
    /// </summary>
    void Hover(GameObject target)
    {
        if (target == hovered) return;
        var oldChain = Chain(hovered);
        var newChain = Chain(target);
        foreach (var o in oldChain.Where(o => !newChain.Contains(o)))
            ExecuteEvents.Execute(o, pointer, ExecuteEvents.pointerExitHandler);
        hovered = target;
        pointer.pointerEnter = target;
        foreach (var o in newChain.Where(o => !oldChain.Contains(o)))
            ExecuteEvents.Execute(o, pointer, ExecuteEvents.pointerEnterHandler);
    }

    static List<GameObject> Chain(GameObject go)
    {
        var chain = new List<GameObject>();
        for (var t = go?.transform; t != null; t = t.parent) chain.Add(t.gameObject);
        return chain;
    }

    void Press(PointerEventData.InputButton button)
    {
        if (pointer == null) MoveTo(Input.mousePosition, null);
        Input.SetMouseButton((int)button, true);
        pointer.button = button;
        pointer.delta = Vector2.zero;
        pointer.clickCount = 1;
        pointer.pointerPress = ExecuteEvents.ExecuteHierarchy(hovered, pointer, ExecuteEvents.pointerDownHandler)
            ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hovered);
        pointer.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hovered);
        dragging = false;
    }

    void Release(PointerEventData.InputButton button)
    {
        if (pointer == null) MoveTo(Input.mousePosition, null);
        Input.SetMouseButton((int)button, false);
        pointer.button = button;
        if (pointer.pointerPress != null)
            ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
        if (!dragging && pointer.pointerPress != null && pointer.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(hovered))
            ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerClickHandler);
        if (dragging)
        {
            if (hovered != null) ExecuteEvents.ExecuteHierarchy(hovered, pointer, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.endDragHandler);
        }
        pointer.pointerPress = null;
        pointer.pointerDrag = null;
        dragging = false;
    }
}

/// <summary>
/// Standard input read a byte at a time, so a line left for a message box (user32's stand-in reads the same input)
/// is not taken early.
/// </summary>
public static class ActionInput
{
    [StructLayout(LayoutKind.Sequential)]
    struct PollFd { public int fd; public short events; public short revents; }

    [DllImport("libc", SetLastError = true)]
    static extern int poll(ref PollFd fds, uint nfds, int timeout);

    [DllImport("libc", SetLastError = true)]
    static extern IntPtr read(int fd, byte[] buf, IntPtr count);

    /// <summary>
    /// True when a line (or the end of input) can be read, waiting at most timeoutMs.
    /// </summary>
    public static bool Ready(int timeoutMs)
    {
        var fd = new PollFd { fd = 0, events = 1 };
        return poll(ref fd, 1, timeoutMs) > 0;
    }

    /// <summary>
    /// The next line without its end, or null at the end of input.
    /// </summary>
    public static string ReadLine()
    {
        var bytes = new List<byte>();
        var b = new byte[1];
        long r;
        while ((r = (long)read(0, b, (IntPtr)1)) == 1 && b[0] != '\n') bytes.Add(b[0]);
        if (r != 1 && bytes.Count == 0) return null;
        return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
    }
}
