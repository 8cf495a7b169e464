/*
 * Drives a vertical Scrollbar as a script control: Value maps to the scrollbar's position, and the
 * Handle image carries the control's picture and colour. OnScroll queues one interpreter call per
 * registered subroutine name, each given the control's name. It also records its keyword in
 * TriggeredEvents, so later scrolls queue nothing while that entry remains. Setting Value from
 * code raises amSilence around the change, so the scroll callback it fires triggers no event.
 */
using System;
using System.Linq;
using System.Dynamic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using December;

public class VScrollButtonControl : ControlBase
{
    public override Texture Picture
    {
        get
        {
            return Handle.texture;
        }
        set
        {
            Handle.texture = value;
        }
    }
    public override Color Color
    {
        get
        {
            return Handle.color;
        }
        set
        {
            Handle.color = value;
        }
    }
    public override Number64 Value
    {
        get
        {
            return thisScroll.value;
        }
        set
        {
            amSilence = true;
            // Unity's Scrollbar raises its change callback synchronously inside this setter, which
            // is why the flag is set before and cleared after.
            thisScroll.value = (float)value;
            amSilence = false;
        }
    }
    public void SetHandleSize(Vector2 size)
    {
        thisScroll.handleRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
        thisScroll.handleRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        // The sliding area is pinned to the top with its height being the control's height minus
        // the handle's: a 200-tall control with a 40-tall handle leaves 160 of travel.
        SlidingRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, thisRect.sizeDelta.y - size.y);
    }
    public void OnScroll(float a)
    {
        if (!amSilence)
        {
            string thisKeyword = $"{Name}úScroll";
            if (!thisInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
            {
                foreach (string subname in thisScrollEvents)
                {
                    thisInterpreter.TaskIndices.Add(new CallThreadInfo(
                    thisInterpreter.RunTime,
                    thisInterpreter.AllEntries[subname],
                    new List<IMemory> { new MString(Name) },
                    null, thisKeyword));
                }
                // Recorded after all calls are queued, so one scroll queues each name once and
                // further scrolls add nothing while the keyword stays recorded.
                thisInterpreter.TriggeredEvents.Add(thisKeyword, 0);
            }
        }
    }
    public RawImage Handle;
    public Scrollbar thisScroll;
    public RectTransform SlidingRect;
    bool amSilence = false;
    public List<string> thisScrollEvents;
    public void SetScrollEvent(string subname)
    {
        // Duplicates are skipped, so each subroutine runs at most once per scroll event.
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
