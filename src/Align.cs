/*
 * Enumeration dropdown block whose layout step fixes its size at 120 by 30.
 */
using UnityEngine;

/// <summary>
/// Align 是固定尺寸的下拉选择组件
/// </summary>
public class Align : DragEnumeration
{
    public override void OnCompose()
    {
        (transform as RectTransform).sizeDelta = new Vector2(120f, 30f);
    }
}
