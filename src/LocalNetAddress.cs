/*
 * Block that shows the local network address and holds it as an MString once DragManager reports
 * it ready. If the address is already ready, Start fills it at once. Otherwise Start shows a
 * waiting text and Update polls every frame until the address can be filled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using December;

/// <summary>
/// 获取本地网络地址的Token
/// </summary>
public class LocalNetAddress: DragSolver
{
  public Text AddressText;
  /// <summary>
  /// Set after the first fill so that Update stops rewriting the text and Content.
  /// </summary>
  bool ready;
  public override void OnCompose()
  {
    (transform as RectTransform).sizeDelta = new Vector2(130, 30);
  }
  // Start is called before the first frame update
  public void Start()
  {
    if (DragManager.AddressIsReady)
    {
      AddressText.text = DragManager.LocalNetAddress.ToString();
      Content = new MString(DragManager.LocalNetAddress.ToString());
      ready = true;
    }
    else
    {
      AddressText.text = "正在获取IP地址";
    }
  }
  public void Update()
  {
    if(!ready && DragManager.AddressIsReady)
    {
      AddressText.text = DragManager.LocalNetAddress.ToString();
      Content = new MString(DragManager.LocalNetAddress.ToString());
      ready = true;
    }
  }
}
