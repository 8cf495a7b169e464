/*
 * Records a block moved from a parent's insert list into one of another parent's fixed slots. The
 * source row comes from the caller. The constructor finds the target slot by scanning the target
 * parent, so it runs after the move. OnDo rejects the block from the source list and attaches it
 * to the empty placeholder at that slot index. OnUndo detaches it and inserts it back at the
 * source row.
 */
using UnityEngine;

public class InsertToSlot : Operate {
    private string DragName;
    private string FromParentName;
    private string ToParentName;
    private int FromInsertIndex;
    private int ToSlotIndex;

    public InsertToSlot(DragExpression Drag, string FromP, int FromII, DragExpression ToP) {
        DragName = Drag.name;
        FromParentName = FromP;
        ToParentName = ToP.gameObject.name;
        FromInsertIndex = FromII;
        ToSlotIndex = 0;
        // There is no break, so the last matching slot wins. If nothing matches, ToSlotIndex stays
        // 0.
        for (int i = 0; i < ToP.Slots.Count; i++) {
            if (ToP.Slots[i] == Drag) {
                ToSlotIndex = i;
            }
        }
    }

    protected override void OnDo() {
        GameObject InsertDrag = GameObject.Find(DragName);
        GameObject FromP = GameObject.Find(FromParentName);
        GameObject ToP = GameObject.Find(ToParentName);
        if (InsertDrag != null && FromP != null && ToP != null) {
            DragExpression Drag = InsertDrag.GetComponent<DragExpression>();
            DragExpression FromParent = FromP.GetComponent<DragExpression>();
            DragExpression ToParent = ToP.GetComponent<DragExpression>();
            FromParent.InsertSlots.OnReject(Drag);
            // The Empties entry at ToSlotIndex is the placeholder for the slot the constructor
            // found.
            ToParent.OnAttach(ToParent.Empties[ToSlotIndex], Drag, true);
        }
    }

    protected override void OnUndo() {
        GameObject InsertDrag = GameObject.Find(DragName);
        GameObject FromP = GameObject.Find(FromParentName);
        GameObject ToP = GameObject.Find(ToParentName);

        if (InsertDrag != null && FromP != null && ToP != null) {
            DragExpression Drag = InsertDrag.GetComponent<DragExpression>();
            DragExpression FromParent = FromP.GetComponent<DragExpression>();
            DragExpression ToParent = ToP.GetComponent<DragExpression>();
            // Undo takes the steps of OnDo in reverse: the block leaves the fixed slot first, then
            // goes back into the source list at FromInsertIndex.
            ToParent.OnDetach(Drag);
            FromParent.InsertSlots.OnInsert(FromParent.InsertSlots.Inserts[FromInsertIndex], Drag, true);
        }
    }
}
