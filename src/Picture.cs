/*
 * Picture resource block. OnLoad reads the named file from the private folder, or else the shared
 * folder, into a texture, shows it as a thumbnail with its size and name, and keeps the name as
 * Content. If no file loads, it stores MEmpty, destroys the texture and shows a question image.
 */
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
    Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
    RectTransform thumbRect = ThumbImage.rectTransform;
    bool ok = false;
    void LoadTexture(string filename)
    {
      byte[] byteTexture = File.ReadAllBytes(filename);
      texture.LoadImage(byteTexture);
      // The longer side becomes 32 and the other side keeps the aspect ratio; e.g. 64 by 32 gives
      // a ratio of 2 and a 32 by 16 thumbnail, and 32 by 64 gives 16 by 32.
      float ratio = ((float)texture.width / texture.height);
      if (ratio > 1)
      {
        thumbRect.sizeDelta = new Vector2(32, 32 / ratio);
      }
      else
      {
        thumbRect.sizeDelta = new Vector2(32 * ratio, 32);
      }
      NameText.text = $"{texture.width}*{texture.height}\n{v.AsString}";
      ThumbImage.texture = texture;
      // Set last, so a read that throws leaves ok false and the block falls back to unset.
      ok = true;
    }
    try
    {
      string privateFile = DragManager.PrivatePath(DragManager.myFilename) + "\\" + v.AsString;
      if (File.Exists(privateFile))
      {
        LoadTexture(privateFile);
      }
      else
      {
        string sharedFile = DragManager.SharedPath(DragManager.myFilename) + "\\" + v.AsString;
        if (File.Exists(sharedFile))
        {
          LoadTexture(sharedFile);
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
      Content = new MEmpty();
      // Free the texture created above, since it is not shown.
      Destroy(texture);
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
