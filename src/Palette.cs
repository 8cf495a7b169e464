/*
 * Colour block whose Content is an MColor, with a pop-up editor made of a spectrum square (hue
 * across, saturation up), a value bar, and R, G, B, A and H, S, V fields. HSV runs 0 to 240 and
 * RGBA runs 0 to 255. OnClick raises the block, stretches the backdrop over the main area, places
 * the panel and snapshots the colour in LastContent. Each edit handler changes Content, then
 * UpdateColor rewrites the fields and UpdatePos moves the pointers. Closing through OnBackClick
 * passes a ChangeValue from the snapshot to the current colour to Operate.Do when they differ.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;

/// <summary>
/// 颜色
/// </summary>
public class Palette: DragSolver
{
  // EditPanel
  public MColor LastContent;
  public RectTransform thisRect, PanelRect, BackRect, SpectumRect, ValueRect, SpactumPointer, ValuePointer;
  public InputField InputR, InputG, InputB, InputA, InputH, InputS, InputV;
  public Image SpectumImage, ColorSample;
  public Text ColorSampleText;
  public override void OnCompose()
  {
    thisRect.sizeDelta = new Vector2(155, 30);
  }
  public override void OnLoad(IMemory v)
  {
    // An MColor is used as given, an MGroup is converted by FromGroup, and any other value is read
    // as a number through FromN64.
    if(v is MColor)
    {
      Content = v as MColor;
    }
    else if (v is MGroup)
    {
      Content = MColor.FromGroup(v as MGroup);
    }
    else
    {
      Content = MColor.FromN64(v.AsNumber);
    }
    // Take the snapshot through Clone; OnBackClick uses this as the old value when it compares and
    // records a change.
    LastContent = Content.Clone() as MColor;

    UpdateColor();
  }
  public void UpdateColor()
  {
    MColor m = Content as MColor;
    // Assigning m here relies on an implicit conversion from MColor to Unity's Color.
    ColorSample.color = m;
    ColorSampleText.text = string.Format("{0},{1},{2},{3}", m.R, m.G, m.B, m.A);
    InputR.text = m.R.ToString();
    InputG.text = m.G.ToString();
    InputB.text = m.B.ToString();
    InputA.text = m.A.ToString();
    MGroup hsv = m.ToHsv();
    // HSV values are rounded for display only; Content keeps the unrounded colour.
    InputH.text = Number64.Round(hsv[0].AsNumber).ToString();
    InputS.text = Number64.Round(hsv[1].AsNumber).ToString();
    InputV.text = Number64.Round(hsv[2].AsNumber).ToString();
  }
  public void UpdatePos()
  {
    MGroup hsv = (Content as MColor).ToHsv();
    float h = (float)hsv[0].AsNumber;
    float s = (float)hsv[1].AsNumber;
    float v = (float)hsv[2].AsNumber;
    // Value spans 0 to 240, so grey is a level from 0 to 1; e.g. v=120 gives 0.5.
    float grey = v / 240f;
    // The value pointer runs from y -240 at v=0 up to 0 at v=240; e.g. v=60 places it at -180.
    ValuePointer.anchoredPosition = new Vector2(0, -240 + v);
    SpectumImage.color = new Color(grey, grey, grey, 1);
    // Hue sets x and saturation sets y on the same 0 to 240 scale, so full saturation is the top
    // edge.
    SpactumPointer.anchoredPosition = new Vector2(h, -240 + s);
  }
  public void SetHSV(Number64 h, Number64 s, Number64 v)
  {
    // Alpha is carried over from the current colour; only hue, saturation and value change.
    Content = MColor.FromHsva(h, s, v, (Content as MColor).A);
  }

  public override string Serial()
  {
    // The colour is written through Content's string form after the v: key.
    return $"t:{TokenName} x:{Shape.position.x} y:{Shape.position.y} d:{gameObject.name} v:{Content}";
  }
  
  public Palette()
  {
    // Start as opaque white, with LastContent taken from it.
    Content = new MColor(255, 255, 255, 255);
    LastContent = Content.Clone() as MColor;
    BaseTokenIndex = TokenEnum.DragSolver;
  }

  /// <summary>
  /// Sync the fields and pointers with the colour the block has at start, whether default or
  /// loaded.
  /// </summary>
  private void Start()
  {
    // EditPanel
    thisRect = GetComponent<RectTransform>();
    UpdateColor();
    UpdatePos();
  }


  /// <summary>
  /// 点击颜色样板
  /// </summary>

  public void OnClick()
  {
    DragExpression lp = this;
    while (true)
    {
      // Walk up the parent chain and move each ancestor to last sibling, so the panel draws above
      // the other blocks.
      lp = lp.Parent;
      if (lp == null) break;
      (lp.transform as RectTransform).SetAsLastSibling();
    }
    thisRect.SetAsLastSibling();
    Vector3[] backCorners = new Vector3[4], mainCorners = new Vector3[4];
    BackRect.GetWorldCorners(backCorners);
    DragManager.MainRect.GetWorldCorners(mainCorners);
    // GetWorldCorners returns bottom-left, top-left, top-right and bottom-right, so this aligns
    // the backdrop's left and top edges with the main area before giving it the same size.
    float mx = mainCorners[0].x - backCorners[0].x, my = mainCorners[2].y - backCorners[2].y;
    BackRect.anchoredPosition += new Vector2(mx, my);
    BackRect.sizeDelta = DragManager.MainRect.sizeDelta;

    PanelRect.anchoredPosition = new Vector2(10, -30);
    Vector3[] corners = new Vector3[4];
    PanelRect.GetWorldCorners(corners);
    // If the panel's bottom-right corner passes the main area's right edge, shift the panel left
    // by the overflow; e.g. 50 units past moves it by -50. If the corner passes the bottom edge,
    // move the panel up a fixed 360.
    float mx2 = corners[3].x > mainCorners[3].x ? mainCorners[3].x - corners[3].x : 0;
    float my2 = corners[3].y < mainCorners[3].y ? 360 : 0;
    PanelRect.anchoredPosition += new Vector2(mx2, my2);
    PanelRect.gameObject.SetActive(true);
    BackRect.gameObject.SetActive(true);

    // Snapshot on every opening, so closing compares against the colour shown when the panel
    // opened.
    LastContent = Content.Clone() as MColor;
    UpdateColor();
  }
  /// <summary>
  /// 点击调色板背后区域关闭调色板
  /// </summary>
  public void OnBackClick()
  {
    if (Content as MColor != LastContent)
    {
      Operate.Do(new ChangeValue(this, LastContent, Content.Clone()));   // a copy: the R/G/B/A edits change Content in place
    }
    PanelRect.gameObject.SetActive(false);
    BackRect.gameObject.SetActive(false);
  }
  public void OnSpectumDown()
  {
    MGroup hsv = (Content as MColor).ToHsv();
    Vector2 localPos;
    RectTransformUtility.ScreenPointToLocalPointInRectangle(SpectumRect, Input.mousePosition, null, out localPos);

    // Offset the point by 16, clamp both axes to 0 to 240 and flip y so that downward is positive;
    // e.g. local (100, -50) gives (84, 34), which means hue 84 and saturation 206.
    Vector2 xy = new Vector2(Mathf.Clamp(localPos.x - 16, 0, 240), Mathf.Clamp(-localPos.y - 16, 0, 240));
    SpactumPointer.anchoredPosition = new Vector2(xy.x, -xy.y);
    float h = xy.x, s = 240 - xy.y;
    // The current value is kept.
    SetHSV(h, s, hsv[2].AsNumber);
    UpdateColor();
  }
  public void OnValueDown()
  {
    MGroup hsv = (Content as MColor).ToHsv();
    float h = (float)hsv[0].AsNumber
      , s = (float)hsv[1].AsNumber
      , v = (float)hsv[2].AsNumber;

    Vector2 localPos;
    RectTransformUtility.ScreenPointToLocalPointInRectangle(ValueRect, Input.mousePosition, null, out localPos);

    Vector2 xy = new Vector2(Mathf.Clamp(localPos.x - 16, 0, 240), Mathf.Clamp(-localPos.y - 16, 0, 240));
    ValuePointer.anchoredPosition = new Vector2(0, -xy.y);
    // Only the vertical position counts; e.g. y 40 gives v 200 and a spectrum grey of about 0.83.
    v = 240 - xy.y;
    float grey = v / 240f;
    SpectumImage.color = new Color(grey, grey, grey, 1);
    SetHSV(h, s, v);
    UpdateColor();
  }

  public void OnREdit()
  {
    // Empty or non-numeric text keeps the channel; UpdateColor writes its value back.
    if (int.TryParse(InputR.text, out int r)) (Content as MColor).R = Mathf.Clamp(r, 0, 255);
    // Both refreshes follow every channel edit so the HSV fields and the pointers track the new
    // RGB values.
    UpdateColor();
    UpdatePos();
  }
  public void OnGEdit()
  {
    if (int.TryParse(InputG.text, out int g)) (Content as MColor).G = Mathf.Clamp(g, 0, 255);
    UpdateColor();
    UpdatePos();
  }
  public void OnBEdit()
  {
    if (int.TryParse(InputB.text, out int b)) (Content as MColor).B = Mathf.Clamp(b, 0, 255);
    UpdateColor();
    UpdatePos();
  }
  public void OnAEdit()
  {
    if (int.TryParse(InputA.text, out int a)) (Content as MColor).A = Mathf.Clamp(a, 0, 255);
    UpdateColor();
    UpdatePos();
  }
  public void OnHSVEdit()
  {
    // HSV fields use the 0 to 240 range of the spectrum, not degrees or percent.
    // Empty or non-numeric text keeps the colour; UpdateColor writes the fields back.
    if (int.TryParse(InputH.text, out int h) && int.TryParse(InputS.text, out int s) && int.TryParse(InputV.text, out int v))
      SetHSV(Mathf.Clamp(h, 0, 240), Mathf.Clamp(s, 0, 240), Mathf.Clamp(v, 0, 240));
    UpdateColor();
    UpdatePos();
  }

  /// <summary>
  /// 忽略输入事件
  /// </summary>

  public void OnEmpty()
  {

  }

}
