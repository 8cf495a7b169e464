/*
 * Records a loose block moved on the canvas. The start position comes from the caller and the end
 * position from the block as it stands, so the constructor must run after the move. OnDo and
 * OnUndo find the block by name and set the end or start position.
 */
using UnityEngine;

public class FreeToFree : Operate {
    private Vector2 FromPosition;
    private Vector2 ToPosition;
    private string FreeName;

    public FreeToFree(DragExpression Drag, Vector2 FromP) {
        FreeName = Drag.name;
        FromPosition = FromP;
        ToPosition = Drag.Position;
    }

    protected override void OnDo() {
        GameObject FreeDrag = GameObject.Find(FreeName);
        if (FreeDrag != null) {
            DragExpression Drag = FreeDrag.GetComponent<DragExpression>();
            Drag.Position = ToPosition;
        }
    }

    protected override void OnUndo() {
        GameObject FreeDrag = GameObject.Find(FreeName);
        if (FreeDrag != null) {
            DragExpression Drag = FreeDrag.GetComponent<DragExpression>();
            Drag.Position = FromPosition;
        }
    }
}
