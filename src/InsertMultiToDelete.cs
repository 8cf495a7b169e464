/*
 * Records deleting a run of rows from a parent's insert list. The constructor keeps the run's
 * serialized text, the parent's name and the first row's index. OnUndo rebuilds every block from
 * the text and inserts them back at that row. OnDo removes as many rows from that row as the last
 * OnUndo put back.
 */
using UnityEngine;

public class InsertMultiToDelete : Operate {
    private string SerializedData;
    private string ParentName;
    private int InsertIndex;
    /// <summary>
    /// Number of rows OnDo removes. It is set only in OnUndo, from the number of rebuilt blocks, so
    /// it is 0 until an undo has run.
    /// </summary>
    private int InsertCount;

    public InsertMultiToDelete(string data, string P, int II) {
        SerializedData = data;

        ParentName = P;
        InsertIndex = II;
    }

    protected override void OnDo() {
        GameObject InsertParent = GameObject.Find(ParentName);
        if (InsertParent != null) {
            DragExpression DragParent = InsertParent.GetComponent<DragExpression>();
            for (int i = 0; i < InsertCount; i++) {
                DragExpression DeletedDrag = DragParent.InsertSlots[InsertIndex];
                DragParent.InsertSlots.OnReject(DeletedDrag);
                Object.Destroy(DeletedDrag);
            }
        }
    }

    protected override void OnUndo() {
        DragExpression[] Drags = DragManager.FromTexts(SerializedData);
        InsertCount = Drags.Length;
        GameObject InsertParent = GameObject.Find(ParentName);
        if (InsertParent != null) {
            DragExpression DragParent = InsertParent.GetComponent<DragExpression>();
            // Inserting last to first at one fixed index keeps the first order. For blocks A, B,
            // C: C goes in, then B ahead of it, then A ahead of both.
            for(int i = Drags.Length - 1; i >= 0; i--) {
                InsertEmpty Target = DragParent.InsertSlots.Inserts[InsertIndex];
                if (Target != null) {
                    DragParent.InsertSlots.OnInsert(Target, Drags[i], true);
                }
            }
        }
    }
}
