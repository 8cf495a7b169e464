/*
 * Serializable description of one block kind: name, token index, source block, row layout, slot
 * types, tooltip and compile callback.
 */
using System;
using LitJson;
using UnityEngine;
using December;

/// <summary>
/// DragData 是单个拖拽拼合模块的数据结构
/// </summary>
[Serializable]
public class DragData
{
    public string Name;
    public long Index;
    public DragExpression Src;
    public ComposeType[][] Style;
    public long[] Slots;
    public string Tip;
    public DragManager.CompileHandler OnCompile;
}
