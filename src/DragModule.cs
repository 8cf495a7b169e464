/*
 * A palette entry in the module list: pressing it selects module Index through
 * DragManager.SelectModule, and hovering shows a tooltip from NameText and ToolTipContent. The
 * colour, GameObject dictionary and compose list fields are only stored here, and Start and Update
 * are empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// DragModule 作为拖拽组件容器的基类，提供通用属性与交互。
/// </summary>
public class DragModule : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
{
    public Text NameText;
    public Image ComImage;
    public int Index;
    public string ToolTipContent;
    public Color ComColor;
    public Color BackColor;
	public Dictionary<string,GameObject> DragGO;
	public List<int> ComposeInfo;

    public void OnPointerDown(PointerEventData eventData)
    {
        DragManager.SelectModule(Index);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ToolTipManager.OnModuleEnter(transform as RectTransform, NameText.text, ToolTipContent);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
