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
            // Content and the input text are both set so the stored value and the shown text agree
            // before the change handler runs.
            Drag.Content = AfterValue;
            Drag.ContentInput.text = AfterValue.AsString;
            Drag.OnValueChanging();
        }
    }

    protected override void OnUndo() {
        GameObject ChangedDrag = GameObject.Find(ChangedName);
        if (ChangedDrag != null) {
            DragExpression Drag = ChangedDrag.GetComponent<DragExpression>();
            Drag.Content = BeforeValue;
            Drag.ContentInput.text = BeforeValue.AsString;
            Drag.OnValueChanging();
        }
    }
}
