/*
 * Axis enumeration block with six labels paired by index with six Vector3N64 direction values,
 * e.g. 上(Y+) with Vector3N64.Up. OnCompose sets its size to 100 by 30.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;

/// <summary>
/// Vector3轴
/// </summary>
public class V3Axis : DragEnumeration
{
  static string[] items =
  {
    "上(Y+)", "下(Y-)", "前(Z+)", "后(Z-)", "左(X-)", "右(X+)"
  };
  /// <summary>
  /// Keep these in the same order as items, since the two lists are matched by position.
  /// </summary>
  static List<IMemory> values = new List<IMemory>()
  {
    Vector3N64.Up,
    Vector3N64.Down,
    Vector3N64.Forward,
    Vector3N64.Backward,
    Vector3N64.Left,
    Vector3N64.Right,
  };
  public override void OnCompose()
  {
    (transform as RectTransform).sizeDelta = new Vector2(100, 30);
  }

  public override string[] ItemList => items;

  public override List<IMemory> ValueList => values;
}
