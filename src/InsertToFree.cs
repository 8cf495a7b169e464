/*
 * Records a block pulled out of a parent's insert list and dropped loose. The caller supplies the
 * parent's name, the row the block left and its new position. OnDo rejects the named block from
 * the parent and sets that position. OnUndo inserts the block back at the saved row.
 */
using UnityEngine;

public class InsertToFree : Operate {
    private string DragName;
    private string FromParentName;
    private Vector2 FreePosition;
    private int FromInsertIndex;

    public InsertToFree(DragExpression Drag, string FromP, int FromII, Vector2 ToPosition) {
        DragName = Drag.name;
        FromParentName = FromP;
        FreePosition = ToPosition;
        FromInsertIndex = FromII;
    }

    protected override void OnDo() {
        GameObject InsertDrag = GameObject.Find(DragName);
        GameObject FromP = GameObject.Find(FromParentName);
        // The block and the parent are looked up by name on each call, because other operations
        // here destroy and rebuild objects under the same names. If either is missing, nothing
        // changes.
        if (InsertDrag != null && FromP != null) {
            DragExpression Drag = InsertDrag.GetComponent<DragExpression>();
            DragExpression FromParent = FromP.GetComponent<DragExpression>();
            FromParent.InsertSlots.OnReject(Drag);
            Drag.Position = FreePosition;
        }
    }

    protected override void OnUndo() {
        GameObject InsertDrag = GameObject.Find(DragName);
        GameObject FromP = GameObject.Find(FromParentName);

        if (InsertDrag != null && FromP != null) {
            DragExpression Drag = InsertDrag.GetComponent<DragExpression>();
            DragExpression FromParent = FromP.GetComponent<DragExpression>();
            FromParent.InsertSlots.OnInsert(FromParent.InsertSlots.Inserts[FromInsertIndex], Drag, true);
        }
    }
}
