/*
 * Records a block created straight into one of a parent's fixed slots. The constructor saves the
 * block's text and name, the parent's name and the slot it now fills. OnDo rebuilds the block and
 * attaches it to the empty placeholder at that index. OnUndo detaches whatever fills that slot and
 * destroys it.
 */
using UnityEngine;

public class CreateToSlot : Operate {
    private string SerializedData;
    private string CreatedName;
    private string ParentName;
    private int SlotIndex;

    public CreateToSlot(DragExpression Drag, DragExpression P) {
        SerializedData = DragManager.ToText(Drag);
        CreatedName = Drag.name;
        ParentName = P.name;
        SlotIndex = 0;
        // There is no break, so the last matching slot wins. For example, a block in the second
        // slot gives 1. If nothing matches, SlotIndex stays 0.
        for (int i = 0; i < P.Slots.Count; i++) {
            if (P.Slots[i] == Drag) {
                SlotIndex = i;
            }
        }
    }

    protected override void OnDo() {
        DragExpression Drag = DragManager.FromText(SerializedData);
        Drag.gameObject.name = CreatedName;
        GameObject P = GameObject.Find(ParentName);
        if (P != null) {
            DragExpression p = P.GetComponent<DragExpression>();
            Empty Target = p.Empties[SlotIndex];
            if (Target != null) {
                p.OnAttach(Target, Drag, true);
            }
        }
    }

    protected override void OnUndo() {
        GameObject P = GameObject.Find(ParentName);
        if(P != null) {
            DragExpression p = P.GetComponent<DragExpression>();
            DragExpression Drag = p.Slots[SlotIndex];
            p.OnDetach(Drag);
            Object.Destroy(Drag);
        }
    }
}
