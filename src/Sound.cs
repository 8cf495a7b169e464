using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;
#if !UNITY_IOS
using NAudio.Wave;
#endif

/// <summary>
/// 声音Token，用于获取一个声音资源路径
/// </summary>
public class Sound: DragSolver
{
  public RawImage ThumbImage;
  public Text NameText;

  public override void OnCompose()
  {
    (transform as RectTransform).sizeDelta = new Vector2(160, 50);
  }

  public override void OnLoad(IMemory v)
  {
    bool ok = false;
    try
    {
      if (File.Exists(DragManager.PrivatePath(DragManager.myFilename) + "\\" + v.AsString))
      {
        ok = true;
      }
      else if (File.Exists(DragManager.SharedPath(DragManager.myFilename) + "\\" + v.AsString))
      {
        ok = true;
      }
    }
    catch { }
    if (ok)
    {
      Content = v;
      NameText.text = "声音资源\n" + v.AsString;
      ThumbImage.texture = DragManager.myResManager.SoundIcon;
    }
    else
    {
      Content = new MEmpty();
      NameText.text = "声音资源\n未设置";
      ThumbImage.texture = DragManager.myResManager.SoundQuestion;
    }
  }
  /// <summary>
  /// 打开资源管理器选取声音文件
  /// </summary>
  public void OnClick()
  {
    DragManager.myResManager.OnSelectSound(this);
  }
}
