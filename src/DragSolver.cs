/*
 * Base block for value-producing tokens: the constructor marks it as a drag source that can be
 * dragged, with DragSolver as both its kind and its base kind. In debug mode, pointing at a block
 * whose kind is Reference or LocalReference shows a tooltip with the variable's current value. The
 * value is looked up by lower-cased name in the interpreter's name lists and memory. Every other
 * case falls through to the base handler.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;


/// <summary>
/// 用于解释参与计算类型的Token
/// </summary>
public class DragSolver: DragExpression
{
  public DragSolver()
  {
    TokenIndex = TokenEnum.DragSolver;
    BaseTokenIndex = TokenEnum.DragSolver;
    isDragSrc = true;
    canDrag = true;
  }
  /// <summary>
  /// 鼠标指到这个积木上
  /// </summary>
  /// <param name="eventData"></param>
  public override void OnPointerEnter(PointerEventData eventData)
  {
    if (DragManager.AmDebugging)
    {
      if(TokenIndex == TokenEnum.Reference)
      {
        // Global names and myMemory share one index, so the name's position in ReferenceNames is
        // the memory slot to read.
        int i = DragManager.myInterpreter.ReferenceNames.FindIndex(n => n == Content.AsString.ToLower());
        // A name that is not listed, or is listed but has no memory slot yet, gets the
        // no-valid-value text instead.
        if(i > -1 && i < DragManager.myInterpreter.myMemory.Count)
        {
          ToolTipManager.myTipText.text = ToolTipManager.Say("全局变量:" + Content.AsString, DragManager.myInterpreter.myMemory[i].ToString());
        }
        else
        {
          ToolTipManager.myTipText.text = ToolTipManager.Say("全局变量:" + Content.AsString, "此时这个变量没有有效值。");
        }
        ToolTipManager.myTipContentText.text = ToolTipManager.myTipText.text;
        ToolTipManager.PopupRight(Shape, 0, 20);
        // Return here so the base handler does not replace the variable tooltip.
        return;
      }
      else if (TokenIndex == TokenEnum.LocalReference)
      {
        ToolTipManager.myTipText.text = "局部变量:" + Content.AsString;
        // Only the innermost local scope is searched, from the base of its frame; Peek throws if the scope stack is empty.
        int i = DragManager.myInterpreter.LocalReferenceNames.Peek().FindIndex(n => n == Content.AsString.ToLower());
        // Turn the scope-relative index into an absolute slot by adding the frame base; e.g. index
        // 2 with a base of 10 reads myLocalMemory[12]. A result of -1 stays -1.
        if (i > -1) i += DragManager.myInterpreter.myLocalIndex.Last();
        if (i > -1 && i < DragManager.myInterpreter.myLocalMemory.Count)
        {
          ToolTipManager.myTipText.text = ToolTipManager.Say("局部变量:" + Content.AsString, DragManager.myInterpreter.myLocalMemory[i].ToString());
        }
        else
        {
          ToolTipManager.myTipText.text = ToolTipManager.Say("局部变量:" + Content.AsString, "此时这个变量没有有效值。");
        }
        ToolTipManager.myTipContentText.text = ToolTipManager.myTipText.text;
        ToolTipManager.PopupRight(Shape, 0, 20);
        return;
      }
    }
    base.OnPointerEnter(eventData);
  }

}
