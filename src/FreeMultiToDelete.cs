/*
 * Records deleting a loose multi block. The constructor keeps the caller's serialized text,
 * position and multi name. OnUndo rebuilds the block from these. OnDo destroys the object whose
 * name OnUndo last stored.
 */
using UnityEngine;

public class FreeMultiToDelete : Operate {
    private string MultiDragName = "";
    private string SerializedData;
    private Vector2 FreePosition;
    private string MultiName;

    public FreeMultiToDelete(string data, Vector2 pos, string name) {
        SerializedData = data;
        FreePosition = pos;
        MultiName = name;
    }

    protected override void OnDo() {
        DragExpression MultiDrag = GameObject.Find(MultiDragName).GetComponent<DragExpression>();
        if (MultiDrag != null) {
            Object.Destroy(MultiDrag.gameObject);
        }
    }

    protected override void OnUndo() {
        IMulti Drag = DragManager.FromText(SerializedData).GetComponent<IMulti>();
        Drag.MultiName = MultiName;
        // Holds the rebuilt object's own name, so that the next OnDo finds and destroys this
        // instance.
        MultiDragName = Drag.getDrag.gameObject.name;
        DragManager.ClearMultiSlots(Drag.getDrag);
        Drag.getDrag.transform.Find("C0").GetComponent<UnityEngine.UI.Text>().text = Drag.MultiName;
        Drag.getDrag.Compose();
        (Drag.getDrag.transform as RectTransform).anchoredPosition = FreePosition;
    }
}
