using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hover tooltip for a breakpoint marker.
/// </summary>
public class BreakPointToken : MonoBehaviour, IPointerEnterHandler
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        string tip = ToolTipManager.Say("断点", "程序运行到这里时会暂停。");
        // Both tip text fields get the same string so either display shows it.
        ToolTipManager.myTipText.text = tip;
        ToolTipManager.myTipContentText.text = tip;
        // Opens to the right of the marker, offset 20 units vertically.
        ToolTipManager.PopupRight(transform as RectTransform, 0f, 20f);
    }
}

/// <summary>
/// Hover tooltip for the marker of the line about to run.
/// </summary>
public class RunningPointToken : MonoBehaviour, IPointerEnterHandler
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        string tip = ToolTipManager.Say("即将运行", "即将运行这一行程序。");
        ToolTipManager.myTipText.text = tip;
        ToolTipManager.myTipContentText.text = tip;
        ToolTipManager.PopupRight(transform as RectTransform, 0f, 20f);
    }
}
