/*
 * Records a loose block dropped into a parent's insert list. The constructor finds the row by
 * scanning the parent for the block, so it runs after the drop. OnDo inserts the named block at
 * that row. OnUndo rejects whatever holds that row and puts it back at the saved loose position.
 */
using UnityEngine;

public class FreeToInsert : Operate {
    private Vector2 FreePosition;
    private string FreeName;
    private string ParentName;
    private int InsertIndex;

    public FreeToInsert(DragExpression Drag, DragExpression P, Vector2 FromP) {
        FreeName = Drag.name;
        FreePosition = FromP;
        ParentName = P.name;
        InsertIndex = 0;
        // There is no break, so a later match would replace an earlier one. For example, a block
        // now in the second row gives 1. If no row holds the block, InsertIndex stays 0.
        for (int i = 0; i < P.InsertSlots.SlotCount; i++) {
            if (P.InsertSlots[i] == Drag) {
                InsertIndex = i;
            }
        }
    }

    protected override void OnDo() {
        GameObject FreeDrag = GameObject.Find(FreeName);
        GameObject P = GameObject.Find(ParentName);
        if (P != null && FreeDrag != null) {
            DragExpression Drag = FreeDrag.GetComponent<DragExpression>();
            DragExpression p = P.GetComponent<DragExpression>();
            InsertEmpty Target = P.GetComponent<DragExpression>().InsertSlots.Inserts[InsertIndex];
            p.InsertSlots.OnInsert(Target, Drag, true);
        }
    }

    protected override void OnUndo() {
        GameObject P = GameObject.Find(ParentName);
        if (P != null) {
            DragExpression p = P.GetComponent<DragExpression>();
            DragExpression Drag = p.InsertSlots[InsertIndex];
            p.InsertSlots.OnReject(Drag);
            Drag.Position = FreePosition;
        }
    }
}
