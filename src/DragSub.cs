using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;

/// <summary>
/// 子程序定义
/// </summary>
public class DragSub: DragSolver
{
  
  public DragSub()
  {
    TokenIndex = TokenEnum.Sub;
    BaseTokenIndex = TokenEnum.Sub;
    isDragSrc = true;
    canDrag = true;
  }

  /// <summary>
  /// Returns the next free line number after this sub and all nested slots, or -1 when numbering is
  /// off.
  /// </summary>
  public override int RefreshLine(int l)
  {
    myLine = l;
    if (l >= 0)
      DragManager.AllCatalog[l] = this;
    // Line 0 and negative lines show no number.
    LineNumber.text = l > 0 ? l.ToString() : "";
    // Nested lines start one after the sub, e.g. sub at 5 numbers its first child 6; a
    // negative line passes -1 down.
    int nextLine = l >= 0 ? l + 1 : -1;
    if (InsertSlots != null)
      foreach (var i in InsertSlots.Slots)
        nextLine = i.RefreshLine(nextLine);
    return nextLine;
  }

}
