/*
 * Key-code enumeration block that supplies fixed key labels and a parallel list of Number64 values
 * through ItemList and ValueList. Both lists are static, so every instance shares them. The label
 * at each index names the value at the same index and carries that number in parentheses, so
 * 空格(32) at index 1 pairs with 32. OnCompose only sets the block size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;

/// <summary>
/// 按键码枚举积木
/// </summary>
public class KeyIndex: DragEnumeration
{
  /// <summary>
  /// Display labels, paired with values only by position, so their order must match values entry
  /// for entry.
  /// </summary>
  static string[] items =
  {
    "回车(13)", "空格(32)", "退格(8)", 
    "TAB(9)", "↑(273)", "↓(274)", 
    "←(276)", "→(275)", "左Ctrl(306)", 
    "右Ctrl(305)", "左Alt(308)", "右Alt(307)",
    "左Shift(304)", "右Shift(303)", "Insert(277)",
    "Delete(127)", "Home(278)", "End(279)",
    "PageUp(280)", "PageDown(281)", "F1(282)",
    "F2(283)", "F3(284)", "F4(285)",
    "F5(286)", "F6(287)", "F7(288)",
    "F8(289)", "F9(290)", "F10(291)",
    "F11(292)", "F12(293)", "1(49)",
    "2(50)", "3(51)", "4(52)",
    "5(53)", "6(54)", "7(55)",
    "8(56)", "9(57)", "0(48)",
    "A(97)", "B(98)", "C(99)",
    "D(100)", "E(101)", "F(102)",
    "G(103)", "H(104)", "I(105)",
    "J(106)", "K(107)", "L(108)",
    "M(109)", "N(110)", "O(111)",
    "P(112)", "Q(113)", "R(114)",
    "S(115)", "T(116)", "U(117)",
    "V(118)", "W(119)", "X(120)",
    "Y(121)", "Z(122)",
  };
  /// <summary>
  /// Values are stored as IMemory so they can be handed out as block contents. Adding a key means
  /// adding a label and a value at the same index in both lists.
  /// </summary>
  static List<IMemory> values = new List<IMemory>()
  {
    (Number64)13, (Number64)32, (Number64)8,
    (Number64)9, (Number64)273, (Number64)274,
    (Number64)276, (Number64)275, (Number64)306,
    (Number64)305, (Number64)308, (Number64)307,
    (Number64)304, (Number64)303, (Number64)277,
    (Number64)127, (Number64)278, (Number64)279,
    (Number64)280, (Number64)281, (Number64)282,
    (Number64)283, (Number64)284, (Number64)285,
    (Number64)286, (Number64)287, (Number64)288,
    (Number64)289, (Number64)290, (Number64)291,
    (Number64)292, (Number64)293, (Number64)49,
    (Number64)50, (Number64)51, (Number64)52,
    (Number64)53, (Number64)54, (Number64)55,
    (Number64)56, (Number64)57, (Number64)48,
    (Number64)97, (Number64)98, (Number64)99,
    (Number64)100, (Number64)101, (Number64)102,
    (Number64)103, (Number64)104, (Number64)105,
    (Number64)106, (Number64)107, (Number64)108,
    (Number64)109, (Number64)110, (Number64)111,
    (Number64)112, (Number64)113, (Number64)114,
    (Number64)115, (Number64)116, (Number64)117,
    (Number64)118, (Number64)119, (Number64)120,
    (Number64)121, (Number64)122,
  };
  /// <summary>
  /// Fixed block size of 135 by 30.
  /// </summary>
  public override void OnCompose()
  {
    (transform as RectTransform).sizeDelta = new Vector2(135, 30);
  }

  public override string[] ItemList => items;

  public override List<IMemory> ValueList => values;
}
