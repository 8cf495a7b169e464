/*
 * Draws a screen-measuring overlay: two grid layers, coordinate labels cloned from four template
 * Texts, and a readout of the pointer position and of any control under it. Start takes FrontEdge
 * from FrontGrid before the first OnResized, because OnResized measures label positions from
 * FrontEdge.rect. Show and Hide switch the grids and every cloned label together. Update works
 * only while Visible; it rebuilds the labels whenever the screen size changes and writes the
 * readout into GridText. ControlList is filled from outside and may be null or empty, in which
 * case only the pointer line is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class GridManager : MonoBehaviour
{
    public GameObject BackGrid;
    public RectTransform BackEdge;
    public GameObject FrontGrid;
    public RectTransform FrontEdge;
    public Text GridText;
    bool Visible;
    public SortedDictionary<string, ControlBase> ControlList;
    public Text SrcGridToken0;
    public Text SrcGridToken1;
    public Text SrcGridToken2;
    public Text SrcGridToken3;
    /// <summary>
    /// Holds every label cloned by OnResized, so Show, Hide and the next OnResized can reach all of
    /// them.
    /// </summary>
    public List<Text> AllTokens = new List<Text>();

    public void Show()
    {
        Visible = true;
        BackGrid.SetActive(true);
        FrontGrid.SetActive(true);
        foreach (var token in AllTokens)
        {
            token.gameObject.SetActive(true);
        }

    }
    public void Hide()
    {
        Visible = false;
        BackGrid.SetActive(false);
        FrontGrid.SetActive(false);
        foreach (var token in AllTokens)
        {
            token.gameObject.SetActive(false);
        }
    }
    public void OnResized()
    {
        // Old labels are destroyed first, so each resize leaves one set rather than a growing
        // pile.
        foreach (var token in AllTokens) Destroy(token.gameObject);
        AllTokens.Clear();
        BackEdge.anchoredPosition = new Vector2(0, -Screen.height);
        FrontEdge.anchoredPosition = new Vector2(0, -Screen.height);
        var rect = FrontEdge.rect;
        // Pixel labels run every 500 units along the bottom, starting at 500: a 1920-wide rect
        // gets 500, 1000 and 1500.
        for (float x = 500; x < rect.width; x += 500)
        {
            var g = Instantiate(SrcGridToken0.gameObject, FrontEdge);
            var t = g.transform as RectTransform;
            var token = g.GetComponent<Text>();
            token.text = x.ToString();
            t.anchoredPosition = new Vector2(x, -rect.height);
            AllTokens.Add(token);

        }
        // Vertical pixel labels start at 0 and are placed up from -rect.height by their own value.
        for (float y = 0; y < rect.height; y += 500)
        {
            var g = Instantiate(SrcGridToken1.gameObject, FrontEdge);
            var t = g.transform as RectTransform;
            var token = g.GetComponent<Text>();
            token.text = y.ToString();
            t.anchoredPosition = new Vector2(0, -rect.height + y);
            AllTokens.Add(token);

        }
        // Ten percent labels, 0% to 90%, each a tenth of the width apart: with width 1920 the 30%
        // label sits at x 576.
        for (int x = 0; x < 10; x++)
        {
            var g = Instantiate(SrcGridToken2.gameObject, FrontEdge);
            var t = g.transform as RectTransform;
            var token = g.GetComponent<Text>();
            token.text = $"{x * 10}%";
            t.anchoredPosition = new Vector2(rect.width / 10 * x, rect.height);
            AllTokens.Add(token);

        }
        for (int y = 0; y < 10; y++)
        {
            var g = Instantiate(SrcGridToken3.gameObject, FrontEdge);
            var t = g.transform as RectTransform;
            var token = g.GetComponent<Text>();
            token.text = $"{y * 10}%";
            t.anchoredPosition = new Vector2(0, rect.height / 10 * y);
            AllTokens.Add(token);

        }
    }
    // Start is called before the first frame update
    void Start()
    {
        FrontEdge = FrontGrid.transform as RectTransform;
        OnResized();
        lastMousePosition = Input.mousePosition;
    }
    /// <summary>
    /// Starts at (0,0), so the first visible frame always counts as a resize and rebuilds the
    /// labels.
    /// </summary>
    Vector2Int lastRes;
    Vector3 lastMousePosition;
    // Update is called once per frame
    void Update()
    {

        if (Visible)
        {
            var rs = new Vector2Int(Screen.width, Screen.height);
            if (rs != lastRes)
            {
                lastRes = rs;
                OnResized();
            }
            var mousePosition = Input.mousePosition;
            // Skips rebuilding the text while the pointer is where it was at Start (lastMousePosition
            // is not updated), so the text from the previous frame stays on screen.
            if (mousePosition == lastMousePosition)
            {
                return;
            }
            var MStr = new StringBuilder();
            if (ControlList != null && ControlList.Count > 0)
            {

                foreach (var control in ControlList.Values)
                {
                    if (RectTransformUtility.RectangleContainsScreenPoint(control.thisRect, Input.mousePosition))
                    {
                        // Position and size are also given as percentages of the screen to one
                        // decimal, and the rotation is rounded to whole degrees.
                        MStr.AppendLine($"{control.Name} 参考点:{control.PivotAbs} 位置:{control.Position}({control.Position.x / Screen.width * 100f:0.0}%,{control.Position.y / Screen.height * 100f:0.0}%)  尺寸:{control.Size}({control.Size.x/Screen.width*100f:0.0}%,{control.Size.y/Screen.height*100f:0.0}%) 旋转:{Mathf.RoundToInt(control.Rotation)}°");
                    }
                }
            }

            var rect = FrontEdge.rect;
            var x = (int)mousePosition.x;
            // Screen y grows upward, so it is flipped to count down from the top: with height
            // 1080, a pointer at screen y 1080 reads as 0.
            var y = (int)(rect.height - mousePosition.y);
            // Percent to one decimal: x 960 of width 1920 gives 960/1920*1000 = 500, rounded, then
            // /10 = 50%.
            float rx = Mathf.Round((float)x / rect.width * 1000) / 10;
            float ry = Mathf.Round((float)y / rect.height * 1000) / 10;
            MStr.AppendLine($"当前 鼠标位置 x:{x}({rx}%) y:{y}({ry}%)");

            GridText.text = MStr.ToString();
        }
    }
}
