/*
 * Scrollbar control whose handle carries the picture and color, whose Value is the scrollbar
 * position, and whose scroll subroutines are queued on the interpreter when OnScroll runs. Setting
 * Value from code raises amSilence around the write, so OnScroll queues nothing if it is called
 * during it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using December;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HScrollButtonControl : ControlBase
{
    public override Texture Picture { get { return Handle.texture; } set { Handle.texture = value; } }
    public override UnityEngine.Color Color { get { return Handle.color; } set { Handle.color = value; } }
    public override Number64 Value { get { return thisScroll.value; } set { amSilence = true; thisScroll.value = (float)value; amSilence = false; } }
    public RawImage Handle;
    public Scrollbar thisScroll;
    public RectTransform SlidingRect;
    /// <summary>
    /// Sizes the handle, then insets SlidingRect from its parent's left edge by the handle width
    /// and gives it the rest of the control's width: a 300-wide control with a 40-wide handle gets
    /// a 260-wide sliding area starting 40 in.
    /// </summary>
    public void SetHandleSize(Vector2 size)
    {
        thisScroll.handleRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
        thisScroll.handleRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        SlidingRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, size.x, thisRect.sizeDelta.x - size.x);
    }

    public List<string> thisScrollEvents;
    bool amSilence;
    public void OnScroll(float a)
    {
        if (!amSilence)
        {
            // Same keyword guard as the pointer handlers, with each scroll subroutine receiving
            // the control's name as its argument.
            string thisKeyword = Name + "ú" + "Scroll";
            if (!thisInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
            {
                foreach (string event_ in thisScrollEvents)
                {
                    thisInterpreter.TaskIndices.Add(new CallThreadInfo(thisInterpreter.RunTime, thisInterpreter.AllEntries[event_], new List<IMemory> { new MString(Name) }, keyword: thisKeyword));
                }
                thisInterpreter.TriggeredEvents.Add(thisKeyword, 0);
            }
        }
    }
    public void SetScrollEvent(string subname)
    {
        if (!thisScrollEvents.Contains(subname))
        {
            thisScrollEvents.Add(subname);
        }
    }
    protected void RemoveScrollEvent(string subname)
    {
        if (thisScrollEvents.Contains(subname))
        {
            thisScrollEvents.Remove(subname);
        }
    }
}
