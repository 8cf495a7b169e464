/*
 * Records a block created loose on the canvas. The constructor saves its serialized text, name and
 * anchored position. OnDo rebuilds it from the text under the same name and at the same position,
 * and OnUndo finds it by name and destroys it.
 */
using UnityEngine;

public class CreateToFree : Operate {
    private string SerializedData;
    private string CreatedName;
    private Vector2 CreatedPosition;

    public CreateToFree(DragExpression Drag) {
        SerializedData = DragManager.ToText(Drag);
        CreatedName = Drag.name;
        CreatedPosition = (Drag.transform as RectTransform).anchoredPosition;
    }

    protected override void OnDo() {
        DragExpression Drag = DragManager.FromText(SerializedData);
        Drag.gameObject.name = CreatedName;
        Drag.Compose();
        (Drag.transform as RectTransform).anchoredPosition = CreatedPosition;
    }

    protected override void OnUndo() {
        GameObject Drag = GameObject.Find(CreatedName);
        if (Drag != null) {
            DragExpression DragExpression = Drag.GetComponent<DragExpression>();
            Object.Destroy(Drag);
        }
    }
}
