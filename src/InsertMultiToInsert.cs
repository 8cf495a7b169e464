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
            // The indices were taken with the whole run out of its list (the same list when moving within one), so
            // every row leaves first; then they go in last to first at the same target index, keeping their order.
            var Drags = new DragExpression[Count];
            for (int i = 0; i < Count; i++) {
                Drags[i] = FromParent.InsertSlots[FromInsertIndex];
                FromParent.InsertSlots.OnReject(Drags[i]);
            }
            for (int i = Count - 1; i >= 0; i--)
                ToParent.InsertSlots.OnInsert(ToParent.InsertSlots.Inserts[ToInsertIndex], Drags[i], true);
        }
    }

    protected override void OnUndo() {
        GameObject FromP = GameObject.Find(FromParentName);
        GameObject ToP = GameObject.Find(ToParentName);
        if (FromP != null && ToP != null) {
            DragExpression FromParent = FromP.GetComponent<DragExpression>();
            DragExpression ToParent = ToP.GetComponent<DragExpression>();
            // Mirrors OnDo: the whole run leaves, then goes back at FromInsertIndex.
            var Drags = new DragExpression[Count];
            for (int i = 0; i < Count; i++) {
                Drags[i] = ToParent.InsertSlots[ToInsertIndex];
                ToParent.InsertSlots.OnReject(Drags[i]);
            }
            for (int i = Count - 1; i >= 0; i--)
                FromParent.InsertSlots.OnInsert(FromParent.InsertSlots.Inserts[FromInsertIndex], Drags[i], true);
        }
    }
}
