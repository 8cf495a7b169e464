/*
 * Base component for script-driven UI controls: it exposes name, visibility and RectTransform
 * geometry in y-down coordinates, plus virtual Text, Picture, Color and Value members for
 * subclasses to override. Scripts bind subroutine names to pointer events through the Set and
 * Remove methods, which keep thisEvents and an EventTrigger in step. When a pointer event fires,
 * the matching handler queues one CallThreadInfo per bound subroutine on the shared static
 * interpreter. It then records a keyword in TriggeredEvents, so repeats are skipped while the
 * keyword stays there.
 */
using December;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
public class ControlBase : MonoBehaviour
{
    /// <summary>
    /// Shared by every control; the pointer handlers use its TriggeredEvents, TaskIndices, RunTime
    /// and AllEntries, so it must be set before any bound event fires.
    /// </summary>
    public static Interpreter thisInterpreter;
    #region 标准属性
    public string Name { get { return gameObject.name; } set { gameObject.name = value; } }
    /// <summary>
    /// Reads activeSelf, so a control under an inactive parent can still report true.
    /// </summary>
    public bool Visible { get { return gameObject.activeSelf; } set { gameObject.SetActive(value); } }
    public RectTransform thisRect;
    /// <summary>
    /// Flips y so scripts measure downward: Position (10, 20) stores anchoredPosition (10, -20) and
    /// reads back as (10, 20).
    /// </summary>
    public Vector2 Position
    {
        get
        {
            return new Vector2(thisRect.anchoredPosition.x, - thisRect.anchoredPosition.y);
        }
        set
        {
            thisRect.anchoredPosition = new Vector2(value.x, - value.y);
        }
    }
    public Vector2 Size { get { return thisRect.sizeDelta; } set { thisRect.sizeDelta = value; } }
    /// <summary>
    /// The setter replaces the whole local rotation with a z-only angle in degrees, clearing any x
    /// or y tilt.
    /// </summary>
    public float Rotation { 
        get 
        { 
            return thisRect.localEulerAngles.z; 
        } 
        set 
        { 
            thisRect.localEulerAngles = new Vector3(0, 0, value); 
        } 
    }
    /// <summary>
    /// Normalized pivot with y flipped like Position: Pivot (0, 0) means the top-left corner and
    /// sets the rect pivot to (0, 1).
    /// </summary>
    public Vector2 Pivot
    {
        get
        {
            return new Vector2(thisRect.pivot.x,1 - thisRect.pivot.y);
        }
        set
        {
            thisRect.pivot = new Vector2(value.x, 1 - value.y);
        }
    }
    public Vector2 PivotAbs
    {
        get
        {
            return new Vector2(thisRect.anchoredPosition.x, -thisRect.anchoredPosition.y);
        }
        set
        {
            Vector2 diff = new Vector2(value.x - thisRect.anchoredPosition.x, value.y + thisRect.anchoredPosition.y);
            // Assumes the pivot starts at (0, 1); with size 200x100 and diff (50, 25) the pivot
            // becomes (0.25, 0.75). Zero width or height divides by zero.
            thisRect.pivot = new Vector2(diff.x / thisRect.sizeDelta.x, 1 - diff.y / thisRect.sizeDelta.y);
            // Shifting the anchored position by the same offset cancels the move that the pivot
            // change causes, so the rectangle keeps its place and only the point it rotates about
            // moves.
            thisRect.anchoredPosition += new Vector2(diff.x, -diff.y);
        }
    }
    public void BringToFront()
    {
        thisRect.SetAsLastSibling();
    }
    public void TakeToBack()
    {
        thisRect.SetAsFirstSibling();
    }
    /// <summary>
    /// Defaults for controls without the feature: getters return empty, null, black or zero, and
    /// setters do nothing.
    /// </summary>
    public virtual string Text { get { return ""; } set { } }
    public virtual Texture Picture { get { return null; } set { } }
    public virtual UnityEngine.Color Color { get { return UnityEngine.Color.black; } set { } }
    public virtual Number64 Value { get { return Number64.Zero; } set { } }
    public virtual void OnProgramPause() { }
    public virtual void OnProgramPlay() { }
    #endregion
    #region 触摸系统
    public EventTrigger thisTriggers;
    /// <summary>
    /// Pairs of pointer event type and subroutine name; one type may carry several names, and the
    /// Set methods keep each pair unique.
    /// </summary>
    public List<(EventTriggerType, string)> thisEvents;
    public delegate void OnEventHandler(BaseEventData pd);
    /// <summary>
    /// Creates the EventTrigger on demand and adds an entry for a type only when thisEvents has no
    /// pair of that type yet, which is why the Set methods call it before adding their pair:
    /// binding "A" then "B" to PointerDown yields one entry, whose handler queues both.
    /// </summary>
    protected void AddTriggersListener(EventTriggerType ett, OnEventHandler Method)
    {
        if (thisTriggers == null)
        {
            thisTriggers = gameObject.AddComponent<EventTrigger>();
            thisTriggers.triggers = new List<EventTrigger.Entry>();
        }
        if (thisEvents == null)
        {
            thisEvents = new List<(EventTriggerType, string)>();
        }
        if (!thisEvents.Exists(e => e.Item1 == ett))
        {
            UnityEngine.Events.UnityAction<BaseEventData> act = new UnityEngine.Events.UnityAction<BaseEventData>(Method);
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = ett;
            entry.callback.AddListener(act);
            thisTriggers.triggers.Add(entry);
        }
    }
    /// <summary>
    /// Drops the trigger entry for a type once thisEvents has no pair of that type left, so it must
    /// run after the pair is removed; when no entries remain, the EventTrigger component is
    /// destroyed.
    /// </summary>
    protected void RemoveTriggersListener(EventTriggerType ett)
    {
        if (!thisEvents.Exists(e => e.Item1 == ett))
        {
            EventTrigger.Entry entry = thisTriggers.triggers.Find(e => e.eventID == ett);
            thisTriggers.triggers.Remove(entry);
        }
        if (thisTriggers.triggers.Count == 0)
        {
            Destroy(thisTriggers);
        }
    }
    public void SetMouseDownEvent(string subname)
    {
        AddTriggersListener(EventTriggerType.PointerDown, OnControlMouseDown);
        if (!thisEvents.Contains((EventTriggerType.PointerDown, subname)))
        {
            thisEvents.Add((EventTriggerType.PointerDown, subname));
        }
    }
    public void SetMouseUpEvent(string subname)
    {
        AddTriggersListener(EventTriggerType.PointerUp, OnControlMouseUp);
        if (!thisEvents.Contains((EventTriggerType.PointerUp, subname)))
        {
            thisEvents.Add((EventTriggerType.PointerUp, subname));
        }
    }
    public void SetMouseEnterEvent(string subname)
    {
        AddTriggersListener(EventTriggerType.PointerEnter, OnControlMouseEnter);
        if (!thisEvents.Contains((EventTriggerType.PointerEnter, subname)))
        {
            thisEvents.Add((EventTriggerType.PointerEnter, subname));
        }
    }
    public void SetMouseExitEvent(string subname)
    {
        AddTriggersListener(EventTriggerType.PointerExit, OnControlMouseExit);
        if (!thisEvents.Contains((EventTriggerType.PointerExit, subname)))
        {
            thisEvents.Add((EventTriggerType.PointerExit, subname));
        }
    }
    public void RemoveMouseDownEvent(string subname)
    {
        // A control that never had a mouse event set has no event list or trigger to remove from.
        if (thisEvents == null) return;
        // Only the named pair goes, so other subroutines on the same event keep running and the
        // trigger entry stays.
        if (thisEvents.Contains((EventTriggerType.PointerDown, subname)))
        {
            thisEvents.Remove((EventTriggerType.PointerDown, subname));
        }
        RemoveTriggersListener(EventTriggerType.PointerDown);
    }
    public void RemoveMouseUpEvent(string subname)
    {
        if (thisEvents == null) return;
        if (thisEvents.Contains((EventTriggerType.PointerUp, subname)))
        {
            thisEvents.Remove((EventTriggerType.PointerUp, subname));
        }
        RemoveTriggersListener(EventTriggerType.PointerUp);
    }
    public void RemoveMouseEnterEvent(string subname)
    {
        if (thisEvents == null) return;
        if (thisEvents.Contains((EventTriggerType.PointerEnter, subname)))
        {
            thisEvents.Remove((EventTriggerType.PointerEnter, subname));
        }
        RemoveTriggersListener(EventTriggerType.PointerEnter);
    }
    public void RemoveMouseExitEvent(string subname)
    {
        if (thisEvents == null) return;
        if (thisEvents.Contains((EventTriggerType.PointerExit, subname)))
        {
            thisEvents.Remove((EventTriggerType.PointerExit, subname));
        }
        RemoveTriggersListener(EventTriggerType.PointerExit);
    }

    /// <summary>
    /// Queues each PointerDown subroutine as a new call whose single argument is the control's
    /// name, all tagged with a keyword such as "Btn_MouseDown"; while TriggeredEvents holds that
    /// keyword, further presses queue nothing. The other three handlers follow the same steps.
    /// </summary>
    public void OnControlMouseDown(BaseEventData pd)
    {
        string thisKeyword = Name + "_MouseDown";
        if (!thisInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
        {
            foreach(var item in thisEvents.Where(e=>e.Item1==EventTriggerType.PointerDown))
            {
                thisInterpreter.TaskIndices.Add(new CallThreadInfo(thisInterpreter.RunTime, thisInterpreter.AllEntries[item.Item2], new List<IMemory> { new MString(Name) }, keyword: thisKeyword));
            }
            thisInterpreter.TriggeredEvents.Add(thisKeyword, 0);
        }
    }
    public void OnControlMouseUp(BaseEventData pd)
    {
        string thisKeyword = Name + "_MouseUp";
        if (!thisInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
        {
            foreach (var item in thisEvents.Where(e => e.Item1 == EventTriggerType.PointerUp))
            {
                thisInterpreter.TaskIndices.Add(new CallThreadInfo(thisInterpreter.RunTime, thisInterpreter.AllEntries[item.Item2], new List<IMemory> { new MString(Name) }, keyword: thisKeyword));
            }
            thisInterpreter.TriggeredEvents.Add(thisKeyword, 0);
        }
    }
    public void OnControlMouseEnter(BaseEventData pd)
    {
        string thisKeyword = Name + "_MouseEnter";
        if (!thisInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
        {
            foreach (var item in thisEvents.Where(e => e.Item1 == EventTriggerType.PointerEnter))
            {
                thisInterpreter.TaskIndices.Add(new CallThreadInfo(thisInterpreter.RunTime, thisInterpreter.AllEntries[item.Item2], new List<IMemory> { new MString(Name) }, keyword: thisKeyword));
            }
            thisInterpreter.TriggeredEvents.Add(thisKeyword, 0);
        }
    }
    public void OnControlMouseExit(BaseEventData pd)
    {
        string thisKeyword = Name + "_MouseExit";
        if (!thisInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
        {
            foreach (var item in thisEvents.Where(e => e.Item1 == EventTriggerType.PointerExit))
            {
                thisInterpreter.TaskIndices.Add(new CallThreadInfo(thisInterpreter.RunTime, thisInterpreter.AllEntries[item.Item2], new List<IMemory> { new MString(Name) }, keyword: thisKeyword));
            }
            thisInterpreter.TriggeredEvents.Add(thisKeyword, 0);
        }
    }
    #endregion
}
