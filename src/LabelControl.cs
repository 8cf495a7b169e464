/*
 * Label control: Text and Align go to the foreground Text component, while Color tints the
 * background RawImage rather than the text.
 */
using December;
using UnityEngine;
using UnityEngine.UI;

public class LabelControl : ControlBase
{
    public override string Text { get { return ForeText.text; } set { ForeText.text = value; } }
    public TextAnchor Align { get { return ForeText.alignment; } set { ForeText.alignment = value; } }
    public override UnityEngine.Color Color { get { return BackGround.color; } set { BackGround.color = value; } }
    public Text ForeText;
    public RawImage BackGround;
}
