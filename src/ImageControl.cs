/*
 * Image control that maps Picture and Color onto one RawImage, so setting either changes what that
 * image shows.
 */
using UnityEngine.UI;
using UnityEngine;
using December;

public class ImageControl : ControlBase
{
    public override Texture Picture
    {
        get { return PictureBox.texture; }
        set { PictureBox.texture = value; }
    }
    public override UnityEngine.Color Color { get { return PictureBox.color; } set { PictureBox.color = value; } }
    public RawImage PictureBox;
}
