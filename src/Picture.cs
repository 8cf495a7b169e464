using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;

/// <summary>
/// 图像Token，用于获取资源图片路径
/// 资源选取器选择的图像存储到本地一个指定路径，并送给该积木
/// </summary>
public class Picture: DragSolver
{
  public RawImage ThumbImage;
  public Text NameText;

  public override void OnCompose()
  {
    (transform as RectTransform).sizeDelta = new Vector2(160, 50);
  }

  public override void OnLoad(IMemory v)
  {
    // The 2x2 size is a placeholder; LoadImage resizes the texture to the image.
    Texture2D tmpt2d = new Texture2D(2, 2, TextureFormat.ARGB32, false);
    RectTransform trt = ThumbImage.rectTransform;
    bool ok = false;
    void LoadTexture(string filename)
    {
      byte[] byteTexture = File.ReadAllBytes(filename);
      tmpt2d.LoadImage(byteTexture);
      // Aspect ratio keeps the thumbnail inside 32x32; e.g. 64x32 gives 32x16.
      float xy = ((float)tmpt2d.width / tmpt2d.height);
      if (xy > 1)
      {
        trt.sizeDelta = new Vector2(32, 32 / xy);
      }
      else
      {
        trt.sizeDelta = new Vector2(32 * xy, 32);
      }
      NameText.text = $"{tmpt2d.width}*{tmpt2d.height}\n{v.AsString}";
      ThumbImage.texture = tmpt2d;
      // Set only after a full load, so a read or decode exception leaves ok false.
      ok = true;
    }
    try
    {
      // Private folder takes priority over the shared folder.
      string pvfile = DragManager.PrivatePath(DragManager.myFilename) + "\\" + v.AsString;
      if (File.Exists(pvfile))
      {
        LoadTexture(pvfile);
      }
      else
      {
        string shfile = DragManager.SharedPath(DragManager.myFilename) + "\\" + v.AsString;
        if (File.Exists(shfile))
        {
          LoadTexture(shfile);
        }
      }
    }
    catch{}
    if (ok)
    {
      Content = v;
    }
    else
    {
      // On failure the content is emptied and a placeholder icon shown.
      Content = new MEmpty();
      Destroy(tmpt2d);
      NameText.text = "图片资源\n未设置";
      ThumbImage.texture = DragManager.myResManager.PictureQuestion;
    }
  }
  
  /// <summary>
  /// 打开资源管理器
  /// </summary>
  public void OnClick()
  {
    DragManager.myResManager.OnSelectPicture(this);
  }

}
