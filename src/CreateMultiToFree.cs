/*
 * Records a loose multi block being created, so it can be undone and redone. The constructor
 * snapshots the block's serialized text, multi name, object name and anchored position. OnDo
 * rebuilds the block from that text and restores each of those. OnUndo finds the block by name and
 * destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateMultiToFree : Operate {
    private string SerializedData;
    private string CreatedName;
    private string MultiName;
    private Vector2 CreatedPosition;

    public CreateMultiToFree(IMulti im) {
        SerializedData = DragManager.ToText(im.getDrag);
        MultiName = im.MultiName;
        CreatedName = im.getDrag.gameObject.name;
        CreatedPosition = (im.getDrag.transform as RectTransform).anchoredPosition;
    }

    protected override void OnDo() {
        IMulti deserializedIM = DragManager.FromText(SerializedData).GetComponent<IMulti>();
        deserializedIM.MultiName = MultiName;
        // The rebuilt block has its slots cleared and its C0 child text set to the saved multi
        // name. It then takes back the old object name, so that later operations that look it up
        // by name find this instance.
        DragManager.ClearMultiSlots(deserializedIM.getDrag);
        deserializedIM.getDrag.transform.Find("C0").GetComponent<Text>().text = deserializedIM.MultiName;
        deserializedIM.getDrag.gameObject.name = CreatedName;
        deserializedIM.getDrag.Compose();
        (deserializedIM.getDrag.transform as RectTransform).anchoredPosition = CreatedPosition;
    }

    protected override void OnUndo() {
        GameObject Drag = GameObject.Find(CreatedName);
        if (Drag != null) {
            DragExpression DragExpression = Drag.GetComponent<DragExpression>();
            Object.Destroy(Drag);
        }
    }
}
