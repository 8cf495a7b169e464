/*
 * Adapts a Unity button to the interpreter's ControlBase: Text and Align go to the caption,
 * Picture and Color go to the background image.
 */
using December;
using UnityEngine;
using UnityEngine.UI;

public class ButtonControl : ControlBase
{
    public Text ForeText;
    public RawImage BackGround;
    public Button Command;

    public override string Text { get => ForeText.text; set => ForeText.text = value; }
    public TextAnchor Align { get => ForeText.alignment; set => ForeText.alignment = value; }

    public override Texture Picture
    {
        get => BackGround.texture;
        set => BackGround.texture = value;
    }

    public override Color Color
    {
        get => BackGround.color;
        set => BackGround.color = value;
    }
}
