/*
 * Records a block moved from one parent's insert list to another's, or within one list. The source
 * row comes from the caller. The constructor finds the target row by scanning the target parent,
 * so it runs after the move. OnDo rejects the block from the source and inserts it at the target
 * row; OnUndo does the reverse.
 */
using UnityEngine;

public class InsertToInsert : Operate {
    private string DragName;
    private string FromParentName;
    private string ToParentName;
    private int FromInsertIndex;
    private int ToInsertIndex;

    public InsertToInsert(DragExpression Drag, string FromP, int FromII, DragExpression ToP) {
        DragName = Drag.name;
        FromParentName = FromP;
        ToParentName = ToP.gameObject.name;
        FromInsertIndex = FromII;
        ToInsertIndex = 0;
        // If no row matches, ToInsertIndex stays 0. For example, a block now at the third row of
        // ToP gives 2.
        for (int i = 0; i < ToP.InsertSlots.SlotCount; i++) {
            if (ToP.InsertSlots[i] == Drag) {
                ToInsertIndex = i;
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
            // The block leaves its source before it is inserted, so when both parents are one list
            // the target index applies to that list with the block already out. For example,
            // moving row 0 of four rows to row 2: removal leaves three rows, and inserting at 2
            // puts the block at row 2.
            FromParent.InsertSlots.OnReject(Drag);
            ToParent.InsertSlots.OnInsert(ToParent.InsertSlots.Inserts[ToInsertIndex], Drag, true);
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
            ToParent.InsertSlots.OnReject(Drag);
            FromParent.InsertSlots.OnInsert(FromParent.InsertSlots.Inserts[FromInsertIndex], Drag, true);
        }
    }
}
