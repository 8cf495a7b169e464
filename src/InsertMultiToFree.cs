/*
 * Records a run of inserted rows being lifted out of a parent's list as one loose multi block. The
 * constructor keeps each row's serialized text, plus the multi block's text, object name, multi
 * name and position, the parent's name and the first row's index. OnDo rebuilds the loose multi
 * block and removes the run's rows from the parent. OnUndo destroys the multi block by name and
 * rebuilds each row back into the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InsertMultiToFree : Operate {
    private List<string> SrcSerializedData;
    private string DestSerializedData;
    private string ParentName;
    private int InsertIndex;
    private Vector2 FreePosition;
    private string CreatedName;
    private string MultiName;

    public InsertMultiToFree(string[] src, IMulti im, string P, int II) {
        SrcSerializedData = new List<string>();
        SrcSerializedData.AddRange(src);
        // Reads the multi block as it stands, so the constructor runs after that block has been
        // built.
        DestSerializedData = DragManager.ToText(im.getDrag);
        MultiName = im.MultiName;
        CreatedName = im.getDrag.gameObject.name;
        FreePosition = (im.getDrag.transform as RectTransform).anchoredPosition;

        ParentName = P;
        InsertIndex = II;
    }

    protected override void OnDo() {
        IMulti deserializedIM = DragManager.FromText(DestSerializedData).GetComponent<IMulti>();
        deserializedIM.MultiName = MultiName;
        // As in the other multi operations here, the rebuilt block has its slots cleared, its C0
        // child text set to the multi name and its old object name restored, so later lookups by
        // name reach it.
        DragManager.ClearMultiSlots(deserializedIM.getDrag);
        deserializedIM.getDrag.transform.Find("C0").GetComponent<Text>().text = deserializedIM.MultiName;
        deserializedIM.getDrag.gameObject.name = CreatedName;
        deserializedIM.getDrag.Compose();
        (deserializedIM.getDrag.transform as RectTransform).anchoredPosition = FreePosition;
        GameObject InsertParent = GameObject.Find(ParentName);
        if (InsertParent != null) {
            DragExpression DragParent = InsertParent.GetComponent<DragExpression>();
            // One removal is made per saved row, always at InsertIndex. This relies on each
            // rejection moving the next row up.
            for (int i = 0; i < SrcSerializedData.Count; i++) {
                DragExpression DeletedDrag = DragParent.InsertSlots[InsertIndex];
                DragParent.InsertSlots.OnReject(DeletedDrag);
                Object.Destroy(DeletedDrag);
            }
        }
    }

    protected override void OnUndo() {
        DragExpression Drag = GameObject.Find(CreatedName).GetComponent<DragExpression>();
        if (Drag != null) {
            Object.Destroy(Drag.gameObject);
        }
        GameObject InsertParent = GameObject.Find(ParentName);
        if (InsertParent != null) {
            DragExpression DragParent = InsertParent.GetComponent<DragExpression>();
            // Going from the last saved row to the first at a fixed index restores the first
            // order. Each text is read with FromTexts, and only the first block it yields is
            // inserted.
            for (int i = SrcSerializedData.Count - 1; i >= 0; i--) {
                DragExpression[] Drags = DragManager.FromTexts(SrcSerializedData[i]);
                InsertEmpty Target = DragParent.InsertSlots.Inserts[InsertIndex];
                if (Target != null) {
                    DragParent.InsertSlots.OnInsert(Target, Drags[0], true);
                }
            }
        }
    }
}
