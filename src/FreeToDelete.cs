/*
 * Records deleting a loose block. The constructor saves its serialized text, its name and the
 * position given by the caller. OnDo finds the block by name and destroys it. OnUndo rebuilds it
 * from the text under the old name at that position.
 */
using UnityEngine;

public class FreeToDelete : Operate {
    private string SerializedData;
    private string DeletedName;
    private Vector2 FromPosition;

    public FreeToDelete(DragExpression Drag, Vector2 P) {
        SerializedData = DragManager.ToText(Drag);
        DeletedName = Drag.name;
        FromPosition = P;
    }

    protected override void OnDo() {
        GameObject FreeDrag = GameObject.Find(DeletedName);
        if (FreeDrag != null) {
            DragExpression Drag = FreeDrag.GetComponent<DragExpression>();
            Object.Destroy(FreeDrag);
        }
    }

    protected override void OnUndo() {
        DragExpression Drag = DragManager.FromText(SerializedData);
        Drag.gameObject.name = DeletedName;
        Drag.Position = FromPosition;
    }
}
