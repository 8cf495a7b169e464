/*
 * A drop gap inside an InsertGroup; OnCreate names it uniquely, registers it with DragManager and
 * links it to the group and that group's Parent, and OnDestroy removes the registration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InsertEmpty : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static Color EnableColor = new Color(0.5f, 1f, 0.5f, 1f);
    public static Color DisableColor = new Color(1f, 0.5f, 0.5f, 1f);
    public static Color DefaultColor = new Color(1, 1, 1, 0);
    public InsertGroup InsertParent;
    public DragExpression Parent;

    internal void OnCreate(InsertGroup ig) {
        // The counter rises before naming, so each call takes the next number.
        DragManager.InsertID++;
        gameObject.name = $"Insert{DragManager.InsertID}";
        DragManager.AllInserts.Add(this);
        InsertParent = ig;
        Parent = ig.Parent;
        transform.SetParent(ig.transform);
    }
    /// <summary>
    /// Reads the group's fold state, so OnCreate must have run first.
    /// </summary>
    public bool AmFolded { get { return InsertParent.AmFolded; } }
    internal void OnDestroy()
    {
        DragManager.AllInserts.Remove(this);
        Destroy(gameObject);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
