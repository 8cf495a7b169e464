/*
 * Records a loose block dropped into one of a parent's fixed slots. The constructor finds which
 * slot now holds it, so it runs after the drop. OnDo attaches the named block to the empty
 * placeholder at that index. OnUndo detaches whatever fills the slot and returns it to the saved
 * loose position.
 */
using UnityEngine;

public class FreeToSlot : Operate {
    private Vector2 FreePosition;
    private string FreeName;
    private string ParentName;
    private int SlotIndex;

    public FreeToSlot(DragExpression Drag, DragExpression P, Vector2 FreeP) {
        FreeName = Drag.name;
        ParentName = P.name;
        FreePosition = FreeP;
        SlotIndex = 0;
        // The slot index is found by matching the block against P's slots. For example, the second
        // slot gives 1. If nothing matches, SlotIndex stays 0.
        for (int i = 0; i < P.Slots.Count; i++) {
            if (P.Slots[i] == Drag) {
                SlotIndex = i;
            }
        }

    }

    protected override void OnDo() {
        GameObject FreeDrag = GameObject.Find(FreeName);
        GameObject P = GameObject.Find(ParentName);
        if (P != null && FreeDrag != null) {
            DragExpression Drag = FreeDrag.GetComponent<DragExpression>();
            DragExpression p = P.GetComponent<DragExpression>();
            Empty Target = P.GetComponent<DragExpression>().Empties[SlotIndex];
         p.OnAttach(Target, Drag, true);
        }
    }

    protected override void OnUndo() {
        GameObject P = GameObject.Find(ParentName);
        if (P != null) {
            DragExpression p = P.GetComponent<DragExpression>();
            DragExpression Drag = p.Slots[SlotIndex];
            p.OnDetach(Drag);
            Drag.Position = FreePosition;
        }
    }
}
