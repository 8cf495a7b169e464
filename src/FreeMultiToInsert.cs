/*
 * Records a loose multi block being unpacked into a parent's insert list. OnDo finds the multi
 * block by the name in MultiDragName and unpacks it at InsertIndex of the parent. OnUndo removes
 * the InsertCount unpacked rows at that index. It then rebuilds the loose multi block from its
 * text, multi name and position, and stores the new object's name.
 */
using UnityEngine;

public class FreeMultiToInsert : Operate {
    private string SerializedData;
    private string ParentName;
    private int InsertIndex;
    private int InsertCount;
    private Vector2 FreePosition;
    private string MultiName;
    private string MultiDragName = "";

    public FreeMultiToInsert(string data, string parent, int pindex, int pcount, Vector2 pos, string name) {
        SerializedData = data;
        ParentName = parent;
        InsertIndex = pindex;
        InsertCount = pcount;
        FreePosition = pos;
        MultiName = name;
    }

    protected override void OnDo() {
        IMulti im = GameObject.Find(MultiDragName).GetComponent<DragExpression>() as IMulti;
        DragExpression P = GameObject.Find(ParentName).GetComponent<DragExpression>();
        DragManager.UnpackMultiDrag(im, P, P.InsertSlots.Inserts[InsertIndex]);
    }

    protected override void OnUndo() {
        GameObject InsertParent = GameObject.Find(ParentName);
        if (InsertParent != null) {
            DragExpression DragParent = InsertParent.GetComponent<DragExpression>();
            for (int i = 0; i < InsertCount; i++) {
                // Every pass reads the same index, relying on each rejection moving the following
                // row up into it.
                DragExpression DeletedDrag = DragParent.InsertSlots[InsertIndex];
                DragParent.InsertSlots.OnReject(DeletedDrag);
                Object.Destroy(DeletedDrag);
            }
        }
        IMulti Drag = DragManager.FromText(SerializedData).GetComponent<IMulti>();
        Drag.MultiName = MultiName;
        // Keeps this rebuilt instance's name so that the following OnDo unpacks it.
        MultiDragName = Drag.getDrag.gameObject.name;
        DragManager.ClearMultiSlots(Drag.getDrag);
        Drag.getDrag.transform.Find("C0").GetComponent<UnityEngine.UI.Text>().text = Drag.MultiName;
        Drag.getDrag.Compose();
        (Drag.getDrag.transform as RectTransform).anchoredPosition = FreePosition;
    }
}
