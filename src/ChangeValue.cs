using UnityEngine;
using December;

/// <summary>
/// Undoable edit of one block's value, found again by its GameObject name, so the name must stay
/// unique and unchanged between do and undo.
/// </summary>
public class ChangeValue : Operate {
    private string ChangedName;
    private IMemory BeforeValue = null;
    private IMemory AfterValue = null;

    public ChangeValue(DragExpression Drag, IMemory Before, IMemory After) {
        ChangedName = Drag.gameObject.name;
        BeforeValue = Before;
        AfterValue = After;
    }

    protected override void OnDo() {
        GameObject ChangedDrag = GameObject.Find(ChangedName);
        if (ChangedDrag != null) {
            DragExpression Drag = ChangedDrag.GetComponent<DragExpression>();
            // OnLoad shows the value the block's own way (input text, dropdown choice, colour); a dropdown
            // with a value list loads by index, and a copy keeps later edits out of the history.
            Drag.OnLoad(Drag is DragEnumeration e && e.ValueList != null ? (Number64)e.ValueList.IndexOf(AfterValue) : AfterValue.Clone());
        }
    }

    protected override void OnUndo() {
        GameObject ChangedDrag = GameObject.Find(ChangedName);
        if (ChangedDrag != null) {
            DragExpression Drag = ChangedDrag.GetComponent<DragExpression>();
            Drag.OnLoad(Drag is DragEnumeration e && e.ValueList != null ? (Number64)e.ValueList.IndexOf(BeforeValue) : BeforeValue.Clone());
        }
    }
}
