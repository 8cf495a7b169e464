/*
 * A clickable placeholder in an expression's slot. When its parent is a placed expression rather
 * than a palette source, a click clones the sample for defaultType into that parent, attaches the
 * clone in this place and issues a CreateToSlot operation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Empty : DragExpression
{
    internal static Color EnableColor = new Color(0.5f, 1f, 0.5f, 1f);
    internal static Color DisableColor = new Color(1f, 0.5f, 0.5f, 1f);
    internal static Color DefaultColor = new Color(1, 1, 1, 1);

    public long defaultType;
    public bool isReference;
    public override void OnDestroy()
    {
        // Leaves both DragManager registries before the object itself is destroyed.
        DragManager.AllEmpties.Remove(this);
        DragManager.AllDrags.Remove(this);
        Destroy(gameObject);
    }
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (Parent != null && !Parent.isDragSrc)
        {
            CreateDefault(defaultType);
        }
    }
    public void CreateDefault(long Token)
    {
        // Passing true keeps the clone's world position while it is parented under Parent.
        GameObject obj = GameObject.Instantiate(DragManager.AllDragData[Token].Src.gameObject, Parent.transform, true);
        DragExpression drag = obj.GetComponent<DragExpression>();

        drag.isDragSrc = false;
        drag.canDrag = true;
        drag.Parent = Parent;
        obj.SetActive(true);
        obj.transform.SetAsLastSibling();

        drag.OnCreate(DragManager.AllDragData[Token].Src, true);
        Parent.OnAttach(this, drag, true);
        // The operation is issued only after the clone has been attached to Parent.
        Operate.Do(new CreateToSlot(drag, Parent));
    }
    // Start is called before the first frame update
    public void Start()
    {

    }
}
