/*
 * Keyboard event table: scripts map key codes to subroutine names for key down and key up. Update
 * polls each mapped key every frame and queues those subroutines on DragManager's interpreter,
 * passing the key code as a number. AnyKeyDownEvents and AnyKeyUpEvents are reset here but not
 * polled by Update.
 */
using System.Collections.Generic;
using December;
using UnityEngine;

public class KeysControl : MonoBehaviour
{
    public SortedDictionary<KeyCode, List<string>> KeyDownEvents=new SortedDictionary<KeyCode, List<string>>();
    public List<string> AnyKeyDownEvents;

    public SortedDictionary<KeyCode, List<string>> KeyUpEvents=new SortedDictionary<KeyCode, List<string>>();
    public List<string> AnyKeyUpEvents;

    /// <summary>
    /// Clears both key tables and creates the any-key lists when missing, so those lists are
    /// non-null afterwards.
    /// </summary>
    public void Reset()
    {
        KeyDownEvents.Clear();
        KeyUpEvents.Clear();
        if(AnyKeyDownEvents == null)
        {
            AnyKeyDownEvents = new List<string>();
        }
        AnyKeyDownEvents.Clear();
        if (AnyKeyUpEvents == null)
        {
            AnyKeyUpEvents = new List<string>();
        }
        AnyKeyUpEvents.Clear();
    }

    /// <summary>
    /// Appends without a duplicate check, so registering the same name twice for a key queues it
    /// twice per press.
    /// </summary>
    public void SetKeyDownEvent(KeyCode kc,string subname)
    {
        if (!KeyDownEvents.ContainsKey(kc))
        {
            KeyDownEvents.Add(kc, new List<string>());
        }
        KeyDownEvents[kc].Add(subname);
    }
    public void SetKeyUpEvent(KeyCode kc,string subname)
    {
        if (!KeyUpEvents.ContainsKey(kc))
        {
            KeyUpEvents.Add(kc, new List<string>());
        }
        KeyUpEvents[kc].Add(subname);        
    }

    public void Update()
    {
        foreach(var pair in KeyDownEvents)
        {
            if (Input.GetKeyDown(pair.Key))
            {
                string thisKeyword = string.Format("{0}_KeyDown",pair.Key);
                // Keywords come from the KeyCode's enum name, such as "Space_KeyDown"; the key is
                // skipped while TriggeredEvents holds its keyword.
                if (!DragManager.myInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
                {
                    foreach (string event_ in pair.Value)
                    {
                        // The key is passed as its integer KeyCode value wrapped in Number64.
                        DragManager.myInterpreter.TaskIndices.Add(new CallThreadInfo(DragManager.myInterpreter.RunTime, DragManager.myInterpreter.AllEntries[event_], new List<IMemory> { (Number64)(int)pair.Key }, keyword: thisKeyword));
                    }
                }
            }
        }

        foreach (var pair in KeyUpEvents)
        {
            if (Input.GetKeyUp(pair.Key))
            {
                string thisKeyword = string.Format("{0}_KeyUp", pair.Key);
                if (!DragManager.myInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
                {
                    foreach (string event_ in pair.Value)
                    {
                        DragManager.myInterpreter.TaskIndices.Add(new CallThreadInfo(DragManager.myInterpreter.RunTime, DragManager.myInterpreter.AllEntries[event_], new List<IMemory> { (Number64)(int)pair.Key }, keyword: thisKeyword));
                    }
                }
            }
        }
    }
}
