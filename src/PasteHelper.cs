using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Handles pointer presses but does nothing yet; Default is not read anywhere in this class.
/// </summary>
public class PasteHelper : MonoBehaviour, IPointerDownHandler {

    public DragExpression Default;

    public void OnPointerDown (PointerEventData eventData) {
        
    }

    // Use this for initialization
    void Start () {
        
    }

    // Update is called once per frame
    void Update () {
        
    }
}
