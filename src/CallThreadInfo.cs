/*
 * Bundles one call's time, index, optional event name and memory lists; the given lists are stored
 * as passed, not copied.
 */
using December;
using System.Collections.Generic;

public class CallThreadInfo
{
    public int CallIndex;
    public List<IMemory> Memory;
    public List<int> MemoryIndex;
    public string CallEventName;
    public float CallTime;

    public CallThreadInfo(float time, int index, List<IMemory> mem, List<int> memi = null, string keyword = "")
    {
        CallTime = time;
        CallIndex = index;
        if (mem != null)
        {
            Memory = mem;
        }
        else
        {
            // A null memory list becomes a new empty list.
            Memory = new List<IMemory>();
        }

        if (memi != null)
        {
            MemoryIndex = memi;
        }
        else
        {
            // A null index list starts as a single entry of 0.
            MemoryIndex = new List<int> { 0 };
        }

        CallEventName = keyword;
    }
}
