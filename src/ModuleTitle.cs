/*
 * Shows a tooltip while the pointer is over this element. On enter, a non-empty TipText is written
 * to both tooltip text fields, and the tip pops up to the right of this element's rect. On exit,
 * the tip is hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ModuleTitle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public RectTransform Shape {
        get { return GetComponent<RectTransform>(); }
    }
    public string TipText;

    public void OnPointerEnter(PointerEventData eventData) {
        string t = TipText;
        if (t.Length > 0) {
            ToolTipManager.myTipText.text = t;
            ToolTipManager.myTipContentText.text = t;
            ToolTipManager.PopupRight(Shape, 0, 20);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        ToolTipManager.Popdown();
    }

    private void Start() {

    }

    private void Update() {

    }
}
