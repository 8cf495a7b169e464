/*
 * Records a multi block being unpacked into a parent's insert list. OnDo rebuilds the block from
 * its serialized text, clears its slots and unpacks it at InsertIndex of the parent found by name.
 * OnUndo removes InsertCount rows starting at that index.
 */
using UnityEngine;

public class CreateMultiToInsert : Operate {
    private string SerializedData;
    private string ParentName;
    private int InsertIndex;
    private int InsertCount;


    public CreateMultiToInsert(string data, string parent, int pindex, int pcount) {
        SerializedData = data;
        ParentName = parent;
        InsertIndex = pindex;
        InsertCount = pcount;
    }

    protected override void OnDo() {
        IMulti im = DragManager.FromText(SerializedData).GetComponent<IMulti>();
        DragManager.ClearMultiSlots(im.getDrag);
        DragExpression P = GameObject.Find(ParentName).GetComponent<DragExpression>();
        DragManager.UnpackMultiDrag(im, P, P.InsertSlots.Inserts[InsertIndex]);
    }

    protected override void OnUndo() {
        GameObject InsertParent = GameObject.Find(ParentName);
        if (InsertParent != null) {
            DragExpression DragParent = InsertParent.GetComponent<DragExpression>();
            for(int i = 0; i < InsertCount; i++) {
                // Every pass reads the same index. This relies on each rejection moving the next
                // row up, so that a run of, e.g., three rows is taken out in three passes.
                DragExpression DeletedDrag = DragParent.InsertSlots[InsertIndex];
                DragParent.InsertSlots.OnReject(DeletedDrag);
                Object.Destroy(DeletedDrag);
            }
        }
    }
}
