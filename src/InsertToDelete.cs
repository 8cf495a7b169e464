/*
 * Records deleting one block from a parent's insert list. The constructor saves the block's
 * serialized text and name, with the parent's name and the row given by the caller. OnDo removes
 * and destroys the block at that row. OnUndo rebuilds it under its old name and inserts it back at
 * the same row.
 */
using UnityEngine;

public class InsertToDelete : Operate {
    private string SerializedData;
    private string DeletedName;
    private string ParentName;
    private int InsertIndex;

    public InsertToDelete(DragExpression Drag, string P, int II) {
        SerializedData = DragManager.ToText(Drag);
        DeletedName = Drag.name;
        ParentName = P;
        InsertIndex = II;
    }

    protected override void OnDo() {
        GameObject pG = GameObject.Find(ParentName);
        if (pG != null) {
            DragExpression p = pG.GetComponent<DragExpression>();
            DragExpression Drag = p.InsertSlots[InsertIndex];
            p.InsertSlots.OnReject(Drag);
            Object.Destroy(Drag);
        }
    }

    protected override void OnUndo() {
        DragExpression Drag = DragManager.FromText(SerializedData);
        Drag.gameObject.name = DeletedName;
        GameObject pG = GameObject.Find(ParentName);
        if(pG != null) {
            DragExpression p = pG.GetComponent<DragExpression>();
            // The target is the Inserts entry at the same index OnDo removed from, which keeps
            // redo and undo paired on one row.
            InsertEmpty Target = p.InsertSlots.Inserts[InsertIndex];
            if (Target != null) {
                p.InsertSlots.OnInsert(Target, Drag, true);
            }
        }
    }
}
