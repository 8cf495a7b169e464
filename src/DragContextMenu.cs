/*
 * Builds a context menu over a dragged element. Start looks up the menu and its item rects by name
 * under a "DragContextMenu" object and hides them. Show then aligns a backdrop to
 * DragManager.MainRect and lists only the items its flags select. Start must run before Show,
 * because Show uses the rects that Start fills in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class DragContextMenu:MonoBehaviour
{
    public List<RectTransform> ItemRects = new List<RectTransform>();
    public RectTransform MenuEdge;
    public RectTransform BackRect;


    public RectTransform BreakRect;
    public RectTransform CopyRect;
    public RectTransform DeleteRect;

   

    public void Start()
    {
        // GameObject.Find returns only active objects, so the menu object must be active when
        // Start runs.
        MenuEdge = (GameObject.Find("DragContextMenu").transform as RectTransform);
        BreakRect = (MenuEdge.Find("BreakItem") as RectTransform);
        CopyRect = (MenuEdge.Find("CopyItem") as RectTransform);
        DeleteRect = (MenuEdge.Find("DeleteItem") as RectTransform);

        BackRect= (MenuEdge.Find("ContextBackRect") as RectTransform);

        // Everything starts hidden; Show shows the items its flags name and hides the others.
        BreakRect.gameObject.SetActive(false);
        CopyRect.gameObject.SetActive(false);
        DeleteRect.gameObject.SetActive(false);
        BackRect.gameObject.SetActive(false);

    }
    /// <summary>
    /// Each value is a separate bit, so several items can be combined with | in one call to Show.
    /// </summary>
    public enum ContextFlag
    {
        Break = 1,
        Copy = 2,
        Delete = 4,

    }

    public void Show(ContextFlag cf)
    {
        Vector3[] BackCorners=new Vector3[4];
        Vector3[] MainCorners = new Vector3[4];
        BackRect.GetWorldCorners(BackCorners);
        DragManager.MainRect.GetWorldCorners(MainCorners);

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order, so
        // the x shift lines up the left edges and the y shift lines up the top edges.
        var DisX = MainCorners[0].x - BackCorners[0].x;

        var DisY = MainCorners[2].y - BackCorners[2].y;

        BackRect.anchoredPosition += new Vector2(DisX,DisY);
        BackRect.sizeDelta = DragManager.MainRect.sizeDelta;
        BackRect.gameObject.SetActive(true);
        // Items stack downward from y = -5, 40 units apart. With Break and Delete set, Break sits
        // at -5 and Delete at -45, MaxY ends at -85, and the menu becomes 90 high.
        var MaxY = -5f;
        if ((cf & ContextFlag.Break) > 0)
        {
            BreakRect.anchoredPosition = new Vector2(5, MaxY);
            BreakRect.gameObject.SetActive(true);
            MaxY -= 40;
        }
        else BreakRect.gameObject.SetActive(false);
        if ((cf & ContextFlag.Copy) > 0)
        {
            CopyRect.anchoredPosition = new Vector2(5, MaxY);
            CopyRect.gameObject.SetActive(true);
            MaxY -= 40;
        }
        else CopyRect.gameObject.SetActive(false);
        if ((cf & ContextFlag.Delete) > 0)
        {
            DeleteRect.anchoredPosition = new Vector2(5, MaxY);
            DeleteRect.gameObject.SetActive(true);
            MaxY -= 40;
        }
        else DeleteRect.gameObject.SetActive(false);
        MenuEdge.sizeDelta = new Vector2(160, -MaxY+5);

    }

    void Update()
    {
        
    }
   
    
}
