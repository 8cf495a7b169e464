/*
 * Model resource block. OnLoad keeps the given name as Content only if a file of that name exists
 * in the private folder, or else in the shared folder, for the current file. Otherwise it stores
 * MEmpty and shows a question-mark icon. OnClick hands the block to the resource manager so a
 * model can be chosen.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;

/// <summary>
/// 模型Token，用于获取一个模型资源路径
/// 3D模型资源路径从资源管理器中获取后存储到积木对应的位置
/// </summary>
public class Model: DragSolver
{
  public RawImage ThumbImage;
  public Text NameText;

  public override void OnCompose()
  {
    (transform as RectTransform).sizeDelta = new Vector2(160, 50);
  }

  public override void OnLoad(IMemory v)
  {
    bool fileIsReady = false;
    try
    {
      if (File.Exists(DragManager.PrivatePath(DragManager.myFilename) + "\\" + v.AsString))
      {
        fileIsReady = true;
      }
      else if (File.Exists(DragManager.SharedPath(DragManager.myFilename) + "\\" + v.AsString))
      {
        fileIsReady = true;
      }
    }
    catch { }

    if (fileIsReady)
    {
      Content = v;
      NameText.text = "模型资源\n" + v.AsString;
      ThumbImage.texture = DragManager.myResManager.ModelIcon;
    }
    else
    {
      Content = new MEmpty();
      NameText.text = "模型资源\n未设置";
      ThumbImage.texture = DragManager.myResManager.ModelQuestion;
    }
  }
  /// <summary>
  /// 打开资源管理器
  /// </summary>
  public void OnClick()
  {
    DragManager.myResManager.OnSelectModel(this);
  }

}
