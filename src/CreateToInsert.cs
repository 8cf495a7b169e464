/*
 * Records a block created straight into a parent's insert list. The constructor saves the block's
 * text and name, the parent's name and the row the block now holds, so it runs after the insert.
 * OnDo rebuilds the block and inserts it at that row. OnUndo removes whatever holds that row and
 * destroys it.
 */
using UnityEngine;

public class CreateToInsert : Operate {
    private string SerializedData;
    private string CreatedName;
    private string ParentName;
    private int InsertIndex;

    public CreateToInsert(DragExpression Drag, DragExpression P) {
        SerializedData = DragManager.ToText(Drag);
        CreatedName = Drag.name;
        ParentName = P.name;
        InsertIndex = 0;
        // Finds the row the new block holds, stopping at the first match. For example, a block at
        // the third row gives 2. If the block is not found, InsertIndex stays 0.
        for (int i = 0; i < P.InsertSlots.SlotCount; i++) {
            if (P.InsertSlots[i] == Drag) {
                InsertIndex = i;
                break;
            }
        }
    }

    protected override void OnDo() {
        DragExpression Drag = DragManager.FromText(SerializedData);
        Drag.gameObject.name = CreatedName;
        GameObject pG = GameObject.Find(ParentName);
        if (pG != null) {
            DragExpression p = pG.GetComponent<DragExpression>();
            InsertEmpty Target = p.InsertSlots.Inserts[InsertIndex];
            if (Target != null) {
                p.InsertSlots.OnInsert(Target, Drag, true);
            }
        }
    }

    protected override void OnUndo() {
        GameObject P = GameObject.Find(ParentName);
        if(P != null) {
            DragExpression p = P.GetComponent<DragExpression>();
            DragExpression Drag = p.InsertSlots[InsertIndex];
            p.InsertSlots.OnReject(Drag);
            Object.Destroy(Drag);
        }
    }
}
