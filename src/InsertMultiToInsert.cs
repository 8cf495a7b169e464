using UnityEngine;

/// <summary>
/// Undoable move of Count consecutive rows from one parent's insert list to another's.
/// </summary>
public class InsertMultiToInsert : Operate {
    private string FromParentName;
    private string ToParentName;
    private int FromInsertIndex;
    private int ToInsertIndex;
    private int Count;

    public InsertMultiToInsert(string FromP, int FromII, int ToII, string ToP, int c) {
        FromParentName = FromP;
        ToParentName = ToP;
        FromInsertIndex = FromII;
        ToInsertIndex = ToII;
        Count = c;
    }

    protected override void OnDo() {
        GameObject FromP = GameObject.Find(FromParentName);
        GameObject ToP = GameObject.Find(ToParentName);
        if (FromP != null && ToP != null) {
            DragExpression FromParent = FromP.GetComponent<DragExpression>();
            DragExpression ToParent = ToP.GetComponent<DragExpression>();
            // Moved last to first, each into the same target index, so the run keeps its order on
            // the destination.
            for (int i = Count - 1; i >= 0; i--) {
                // The source is read at FromInsertIndex + i from the end, so earlier indices stay
                // valid while later rows leave.
                DragExpression Drag = FromParent.InsertSlots[FromInsertIndex + i];
                FromParent.InsertSlots.OnReject(Drag);
                ToParent.InsertSlots.OnInsert(ToParent.InsertSlots.Inserts[ToInsertIndex], Drag, true);
            }
        }
    }

    protected override void OnUndo() {
        GameObject FromP = GameObject.Find(FromParentName);
        GameObject ToP = GameObject.Find(ToParentName);
        if (FromP != null && ToP != null) {
            DragExpression FromParent = FromP.GetComponent<DragExpression>();
            DragExpression ToParent = ToP.GetComponent<DragExpression>();
            // The reverse walk mirrors OnDo, putting each row back at FromInsertIndex so the
            // original order returns.
            for (int i = Count - 1; i >= 0; i--) {
                DragExpression Drag = ToParent.InsertSlots[ToInsertIndex + i];
                ToParent.InsertSlots.OnReject(Drag);
                FromParent.InsertSlots.OnInsert(FromParent.InsertSlots.Inserts[FromInsertIndex], Drag, true);
            }
        }
    }
}
