/*
 * Keeps one global undo/redo history of edits to DragExpression objects. Each subclass stores
 * object names, slot indices and, for a deletion, serialized text, then looks the objects up again
 * with GameObject.Find when it is undone or redone. The static list and OperateIndex act as a
 * cursor: entries up to OperateIndex are applied, and entries after it can be redone. Clear must
 * run first because it is the only code that creates the list, and OnDone fires after every change
 * to the history.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public abstract class Operate {

    public string Name;
    public static UnityEvent OnDone = new UnityEvent();
    /// <summary>
    /// While false, Undo, Redo and Do do nothing, and CanUndo and CanRedo both report false.
    /// </summary>
    public static bool Ready;
    public static List<Operate> AllOperates;
    /// <summary>
    /// A value of -1 means no entry is applied. With 3 entries and index 1, entry 2 can be redone
    /// and entries 1 and 0 can be undone.
    /// </summary>
    public static int OperateIndex;

    abstract protected void OnDo();
    abstract protected void OnUndo();

    /// <summary>
    /// Name defaults to the concrete subclass name, for example "SlotToFree".
    /// </summary>
    public Operate() { Name = GetType().Name; }

    /// <summary>
    /// Releases every recorded entry before emptying the list and resets the cursor to -1, so both
    /// Undo and Redo become unavailable.
    /// </summary>
    public static void Clear () {
        if (AllOperates == null) {
            AllOperates = new List<Operate>();
        }
        else {
            foreach (Operate o in AllOperates) { o.Release(); }
            AllOperates.Clear();
        }
        OperateIndex = -1;
        OnDone.Invoke();
    }

    public static bool CanRedo { get { return Ready && OperateIndex < AllOperates.Count-1; } }
    public static bool CanUndo { get { return Ready && OperateIndex >= 0; } }

    /// <summary>
    /// Runs the OnUndo of the entry at the cursor, then moves the cursor back so that entry becomes
    /// the next one to redo.
    /// </summary>
    public static void Undo() {
        if (Ready && CanUndo) {
            DragManager.Unfolded(AllOperates[OperateIndex].OnUndo);   // folded blocks are found too
            OperateIndex--;
            OnDone.Invoke();
        }
    }

    /// <summary>
    /// Applies the entry just after the cursor, then advances the cursor onto it.
    /// </summary>
    public static void Redo() {
        if (Ready && CanRedo) {
            DragManager.Unfolded(AllOperates[OperateIndex+1].OnDo);
            OperateIndex++;
            OnDone.Invoke();
        }
    }

    /// <summary>
    /// Records o without calling its OnDo, so the change must already be applied; only Redo runs
    /// OnDo. Any redoable entries are discarded. Example: with 5 entries and index 2, entries 4 and
    /// 3 are released and removed, o is added at index 3, and the cursor becomes 3.
    /// </summary>
    public static void Do(Operate o) {
        if(Ready) {
            // The loop walks backward, so each RemoveAt only shifts entries it has already
            // visited.
            for(int i = AllOperates.Count-1; i > OperateIndex; i--) {
                AllOperates[i].Release();
                AllOperates.RemoveAt(i);
            }
            AllOperates.Add(o);
            OperateIndex = AllOperates.Count-1;
            OnDone.Invoke();
        }
    }

    /// <summary>
    /// Called when Clear or Do drops an entry from the history. The default does nothing.
    /// </summary>
    public virtual void Release () { }
}   //Operate

/// <summary>
/// Deletion of the expression held in a parent's slot. Undo rebuilds that expression from text and
/// puts it back into the same slot.
/// </summary>
public class SlotToDelete : Operate {

    string SerializedData;
    string DeletedName;
    int SlotIndex;
    string ParentName;

    public SlotToDelete (DragExpression Drag, string P, int SI) {
        // The expression is serialized here, while it still exists, because OnDo destroys it.
        SerializedData = DragManager.ToText(Drag);
        DeletedName  = Drag.name;
        ParentName = P;
        SlotIndex = SI;
    }

    protected override void OnDo () {
        // If no object with the parent's name exists, neither the detach nor the destroy happens.
        GameObject P = GameObject.Find(ParentName);
        if(P != null) {
            var Drag = P.GetComponent<DragExpression>().Slots[SlotIndex];
            P.GetComponent<DragExpression>().OnDetach(Drag);
            MonoBehaviour.Destroy(Drag);
        }

    }

    protected override void OnUndo () {

        DragExpression Drag = DragManager.FromText(SerializedData);
        // The rebuilt object gets the old name back, so other entries that look it up by name
        // still find it.
        Drag.gameObject.name = DeletedName;

        GameObject P = GameObject.Find(ParentName);
        if(P != null) {
            var Parent = P.GetComponent<DragExpression>();
            var Empty = Parent.Empties[SlotIndex];
            // If the slot has no empty placeholder, the rebuilt expression stays unattached.
            if(Empty != null) {
                Parent.OnAttach(Empty, Drag, true);
            }
        }
    }
}   //SlotToDelete

/// <summary>
/// Move of an expression out of a parent's slot to a free position. Undo attaches it again at the
/// same slot index.
/// </summary>
public class SlotToFree : Operate {

    string DragName;
    string FromParentName;
    Vector2 FreePosition;
    int FromSlotIndex;

    public SlotToFree (DragExpression Drag, string FromP, int FromSI, Vector2 ToPosition) {
        DragName = Drag.name;
        FromParentName = FromP;
        FreePosition = ToPosition;
        FromSlotIndex = FromSI;
    }

    protected override void OnDo () {
        GameObject Drag = GameObject.Find(DragName);
        GameObject FromParent = GameObject.Find(FromParentName);
        if(Drag != null && FromParent != null) {
            DragExpression dragexp = Drag.GetComponent<DragExpression>();
            DragExpression fromp = FromParent.GetComponent<DragExpression>();
            fromp.OnDetach(dragexp);
            dragexp.Position = FreePosition;
        }
    }

    protected override void OnUndo () {
        GameObject Drag = GameObject.Find (DragName);
        GameObject FromParent = GameObject.Find(FromParentName);
        if(Drag != null && FromParent != null) {
            DragExpression dragexp = Drag.GetComponent<DragExpression>();
            DragExpression fromp = FromParent.GetComponent<DragExpression>();
            fromp.OnAttach(fromp.Empties[FromSlotIndex], dragexp, true);
        }
    }
}   //SlotToFree

/// <summary>
/// Move of an expression from a parent's slot into another expression's insert list.
/// </summary>
public class SlotToInsert : Operate {

    string DragName;
    string FromParentName;
    string ToParentName;
    int FromSlotIndex;
    int ToInsertIndex;

    public SlotToInsert (DragExpression Drag, string FromP, int FromSI, DragExpression ToP) {
        DragName = Drag.name;
        FromParentName = FromP;
        ToParentName = ToP.gameObject.name;
        FromSlotIndex = FromSI;
        ToInsertIndex = 0;
        // The expression must already be in ToP's insert list. The last index that matches is
        // kept, and 0 is used if none matches. Example: a match at 2 of 4 slots gives 2.
        for(int i=0; i<ToP.InsertSlots.SlotCount; i++) {
            if(ToP.InsertSlots[i] == Drag) { ToInsertIndex = i; }
        }
    }

    protected override void OnDo () {
        GameObject Drag = GameObject.Find(DragName);
        GameObject FromParent = GameObject.Find(FromParentName);
        GameObject ToParent = GameObject.Find(ToParentName);
        if(Drag != null && FromParent != null && ToParent != null) {
            DragExpression dragexp = Drag.GetComponent<DragExpression>();
            DragExpression fromp = FromParent.GetComponent<DragExpression>();
            DragExpression top = ToParent.GetComponent<DragExpression>();
            fromp.OnDetach(dragexp);
            top.InsertSlots.OnInsert(top.InsertSlots.Inserts[ToInsertIndex], dragexp, true);
        }
    }

    protected override void OnUndo () {
        GameObject Drag = GameObject.Find(DragName);
        GameObject FromParent = GameObject.Find(FromParentName);
        GameObject ToParent = GameObject.Find(ToParentName);
        if(Drag != null && FromParent != null && ToParent != null) {
            DragExpression dragexp = Drag.GetComponent<DragExpression>();
            DragExpression fromp = FromParent.GetComponent<DragExpression>();
            DragExpression top = ToParent.GetComponent<DragExpression>();
            // The steps of OnDo run in reverse order here: the expression leaves the insert list
            // first, then returns to its old slot.
            top.InsertSlots.OnReject(dragexp);
            fromp.OnAttach(fromp.Empties[FromSlotIndex], dragexp, true);
        }
    }
}   //SlotToInsert

/// <summary>
/// Move of an expression from one parent's slot to another parent's slot.
/// </summary>
public class SlotToSlot : Operate {

    string DragName;
    string FromParentName;
    string ToParentName;
    int FromSlotIndex;
    int ToSlotIndex;

    public SlotToSlot (DragExpression Drag, string FromP, int FromSI, DragExpression ToP) {
        DragName = Drag.name;
        FromParentName = FromP;
        ToParentName = ToP.gameObject.name;
        FromSlotIndex = FromSI;
        ToSlotIndex = 0;
        // As in SlotToInsert, the target slot is found by searching, and 0 is used if the
        // expression is not there.
        for(int i=0; i<ToP.Slots.Count; i++) {
            if(ToP.Slots[i] == Drag) { ToSlotIndex = i; }
        }
    }

    protected override void OnDo () {
        GameObject Drag = GameObject.Find (DragName);
        GameObject FromParent = GameObject.Find(FromParentName);
        GameObject ToParent = GameObject.Find(ToParentName);
        if(Drag != null && FromParent != null && ToParent != null) {
            DragExpression dragexp = Drag.GetComponent<DragExpression>();
            DragExpression fromp = FromParent.GetComponent<DragExpression>();
            DragExpression top = ToParent.GetComponent<DragExpression>();
            fromp.OnDetach(dragexp);
            top.OnAttach(top.Empties[ToSlotIndex], dragexp, true);
        }
    }

    protected override void OnUndo () {
        GameObject Drag = GameObject.Find(DragName);
        GameObject FromParent = GameObject.Find(FromParentName);
        GameObject ToParent = GameObject.Find(ToParentName);
        if(Drag != null && FromParent != null && ToParent != null) {
            DragExpression dragexp = Drag.GetComponent<DragExpression>();
            DragExpression fromp = FromParent.GetComponent<DragExpression>();
            DragExpression top = ToParent.GetComponent<DragExpression>();
            top.OnDetach(dragexp);
            fromp.OnAttach(fromp.Empties[FromSlotIndex], dragexp, true);
        }
    }
}   //SlotToSlot
