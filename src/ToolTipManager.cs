/*
 * Shows one floating tooltip next to whatever UI element the pointer enters. Start caches the
 * tip's own Text, its child text and fitters, and button rects found by name. Each hover handler
 * builds rich text with Say, sets both texts, and calls a Popup variant. That variant forces a
 * layout pass, places the tip, pushes it back inside DragManager.MainEdge with Trim, and restarts
 * a cooldown. Update runs the cooldown down and then hides the tip with Popdown. The static fields
 * are shared by the static and instance handlers, so Start must run before any popup.
 */
using December;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToolTipManager : MonoBehaviour
{
  /// <summary>
  /// Static so the static popup methods can reach them; they stay null until Start assigns them,
  /// and a popup called earlier throws.
  /// </summary>
  internal static RectTransform myTipRect, myBorderRect;
  internal static Text myTipText, myTipContentText;
  /// <summary>
  /// Looked up by GameObject name in Start; each hover handler anchors the tip to its own button.
  /// </summary>
  internal RectTransform myNewRect, myOpenRect, mySaveRect, mySaveAsRect
    , myUploadRect, myRunRect, myRunOneRect, myPauseRect, myStopRect, 
    myProjectRect, myCompileRect, myPackageRect, myUndoRect, myRedoRect
    , myFindRect, myCopyRect, myCutRect, myDelRect, myResComRect, myClipboardRect
    , myExitProjectRect, myRefreshClipboardRect, myExitClipboardRect, myResRect
    , myLocalResRect, mySharedResRect, myAddResRect, myDeleteResRect,
    myPicResRect, mySoundResRect, myMovieResRect;
  
  /// <summary>
  /// Seconds left before auto-hide; each popup resets it to CoolDown, and a value of 0 or below
  /// means no hide is pending.
  /// </summary>
  internal static float myCoolDown = 0f;
  public static float CoolDown = 15f;
  /// <summary>
  /// myFitter sizes the tip's own Text; myContentFitter sizes the child "TipText".
  /// </summary>
  internal static ContentSizeFitter myFitter, myContentFitter;

  /// <summary>
  /// Does not set any text, so callers fill myTipText and myTipContentText first. For a Tiper at
  /// x=100 with width 40 and the default OffsetX of 20, the tip goes to x=160.
  /// </summary>
  public static void PopupRight(RectTransform Tiper, float OffsetY = 0, float OffsetX = 20)
  {
    if (IsDragging) return;
    // Resizes both fitters now instead of on the next layout pass, so Trim measures the border at
    // the size of the new text.
    myContentFitter.SetLayoutHorizontal();
    myContentFitter.SetLayoutVertical();
    myFitter.SetLayoutHorizontal();
    myFitter.SetLayoutVertical();
    var x = Tiper.position.x + Tiper.rect.width + OffsetX;
    var y = Tiper.position.y + OffsetY;
    myTipRect.position = new Vector3(x, y, 0);
    Trim();
    // Restarts the auto-hide timer on every successful popup.
    myCoolDown = CoolDown;
  }
  /// <summary>
  /// Puts the tip 20 past Tiper's x plus its width, raised by Tiper's height, after copying Content
  /// into both texts.
  /// </summary>
  public static void PopupLeft(RectTransform Tiper, string Content)
  {
    if (IsDragging || DragManager.MultiSelecting) return;
    myTipText.text = Content;
    // Both texts get the same string so each fitter sizes to it.
    myTipContentText.text = myTipText.text;
    myContentFitter.SetLayoutHorizontal();
    myContentFitter.SetLayoutVertical();
    myFitter.SetLayoutHorizontal();
    myFitter.SetLayoutVertical();
    var x = Tiper.position.x + Tiper.rect.width + 20;
    var y = Tiper.position.y + Tiper.rect.height;
    myTipRect.position = new Vector3(x, y, 0);
    Trim();
    myCoolDown = CoolDown;
  }
  /// <summary>
  /// Puts the tip 20 right of Tiper's x and raised by its height; a Tiper at (300,50) with height
  /// 30 puts the tip at (320,80).
  /// </summary>
  public static void Popup(RectTransform Tiper, string Content)
  {
    if (IsDragging || DragManager.MultiSelecting) return;
    myTipText.text = Content;
    myTipContentText.text = myTipText.text;
    myContentFitter.SetLayoutHorizontal();
    myContentFitter.SetLayoutVertical();
    myFitter.SetLayoutHorizontal();
    myFitter.SetLayoutVertical();
    var x = Tiper.position.x + 20;
    var y = Tiper.position.y + Tiper.rect.height;
    myTipRect.position = new Vector3(x, y, 0);
    Trim();
    myCoolDown = CoolDown;
  }
  /// <summary>
  /// Unity's world corners run bottom-left, top-left, top-right, bottom-right, so index 3 is the
  /// bottom-right corner and index 1 is the top-left. Trim first shifts the tip back inside the
  /// window, then moves it vertically off the mouse.
  /// </summary>
  static void Trim()
  {
    Vector3[] _Window = new Vector3[4];
    DragManager.MainEdge.GetWorldCorners(_Window);
    Vector3[] _Corners = new Vector3[4];
    myBorderRect.GetWorldCorners(_Corners);
    var delta = new Vector2(0, 0);
    // Right overflow only: a border right edge at 1100 against a window right edge at 1024 gives
    // delta.x = -76.
    if (_Corners[3].x > _Window[3].x)
      delta.x = _Window[3].x - _Corners[3].x;
    // Bottom overflow wins; the top is checked only when the bottom already fits.
    if (_Corners[3].y < _Window[3].y)
      delta.y = _Window[3].y - _Corners[3].y;
    else if (_Corners[1].y > _Window[1].y)
      delta.y = _Window[1].y - _Corners[1].y;
    myTipRect.anchoredPosition += delta;
    // Re-reads the corners after the shift so the mouse test uses the moved border.
    myBorderRect.GetWorldCorners(_Corners);
    var mouse = (Vector2)Input.mousePosition;
    if(mouse.x > _Corners[1].x && mouse.x < _Corners[3].x 
      && mouse.y > _Corners[3].y && mouse.y < _Corners[1].y)
    {
      // Moves the tip by its own height. It goes up if moving down would drop it below the window,
      // and down otherwise. With a bottom at 100, a top at 160 and a window bottom at 50,
      // 100-60=40 is below 50, so the tip rises 60.
      if(_Corners[3].y - (_Corners[1].y - _Corners[3].y) < _Window[3].y)
        myTipRect.anchoredPosition += new Vector2(0
          , _Corners[1].y - _Corners[3].y);
      else
        myTipRect.anchoredPosition -= new Vector2(0
          , _Corners[1].y - _Corners[3].y);
    }
  }

  /// <summary>
  /// Re-anchors the tip to its parent's top-left corner and sets offsets from there; unlike the
  /// other variants it skips Trim. Callers pass -myMainRect height plus a value. With a main height
  /// of 600 and +90, that gives -510.
  /// </summary>
  public static void PopupAt(float OffsetY = -15, float OffsetX = 20)
  {
    if (IsDragging || DragManager.MultiSelecting) return;
    myContentFitter.SetLayoutHorizontal();
    myContentFitter.SetLayoutVertical();
    myFitter.SetLayoutHorizontal();
    myFitter.SetLayoutVertical();
    myTipRect.anchorMin = new Vector2(0, 1);
    myTipRect.anchorMax = new Vector2(0, 1);
    myTipRect.anchoredPosition = new Vector3(OffsetX, OffsetY, 0);
    myCoolDown = CoolDown;
  }

  /// <summary>
  /// Parks the tip off-screen rather than disabling it, leaving myCoolDown as it is.
  /// </summary>
  public static void Popdown()
  {
    myTipRect.position = new Vector3(-1000, -200);
  }

  /// <summary>
  /// The BaseEventData signature suits an EventTrigger. It must be a PointerEventData, or ped is
  /// null and reading ped.position throws.
  /// </summary>
  public void OnModuleComEnter(BaseEventData bed)
  {
    if (DragManager.MultiSelecting) return;

    var ped = bed as PointerEventData;
    myTipText.text = Say("语句区域", "将语句拖出这个区域，即可创建一个新的语句。\n" +
      "将语句拖回这个区域，即可删除这个语句。");
    myTipContentText.text = myTipText.text;
    // The vertical offset follows the pointer's y; the horizontal offset clears the module panel's
    // width.
    PopupAt(-myMainRect.rect.height + ped.position.y, myModuleRect.rect.width);
  }
  public void OnMainComEnter(BaseEventData bed)
  {
    Popdown();
  }
  public void OnRunRectEnter() => Popdown();
  /// <summary>
  /// Static so module items can call it with their own rect and text; the negative OffsetX pulls
  /// the tip 24 back over Tiper's right edge.
  /// </summary>
  public static void OnModuleEnter(RectTransform Rect, string Title, string Content)
  {
    if (DragManager.MultiSelecting) return;
    myTipText.text = Say(Title, Content);
    myTipContentText.text = myTipText.text;
    PopupRight(Rect, -52, -24);
  }
  public void OnNewComEnter()
  {
    // Popup sets both texts itself, so only the Say result is passed.
    Popup(myNewRect, Say("新建", "新建一个图形化程序。\n小心，未保存的程序会丢失。"));
  }
  public void OnExportComEnter()
  {
    if (DragManager.MultiSelecting) return;
    myTipText.text = Say("重新连接", "重新建立串口通讯。");
    myTipContentText.text = myTipText.text;
    // Offsets are fixed relative to the main panel's size, not to a button.
    PopupAt(-myMainRect.rect.height + 90, myMainRect.rect.width + 45);
  }
  public void OnClearComEnter()
  {
    if (DragManager.MultiSelecting) return;
    myTipText.text = Say("清除记录", "清除通讯记录内容。");
    myTipContentText.text = myTipText.text;
    PopupAt(-myMainRect.rect.height + 25, myMainRect.rect.width + 405);
  }
  public void OnReconnComEnter()
  {
    if (DragManager.MultiSelecting) return;
    myTipText.text = Say("重新连接设备", "重新建立与智能设备的连接。");
    myTipContentText.text = myTipText.text;
    PopupAt(-myMainRect.rect.height + 95, myMainRect.rect.width + 405);
  }
  public void OnRefreshClipboardComEnter()
  {
    if (DragManager.MultiSelecting) return;
    myTipText.text = Say("刷新剪贴板", "当其他窗口修改剪贴板内容时，可以点击这里刷新剪贴板数据。");
    myTipContentText.text = myTipText.text;
    PopupRight(myRefreshClipboardRect, 70, -50);
  }
  public void OnOpenComEnter()
  {
    Popup(myOpenRect, Say("打开", "从文件中打开一个图形化程序。\n小心，未保存的程序会丢失。"));
  }
  public void OnSaveComEnter()
  {
    Popup(mySaveRect, Say("保存", "把这个图形化程序保存到一个文件。\n" +
      "如果是第一次保存的话，会提醒你给这个程序起一个名字。"));
  }
  public void OnSaveAsComEnter()
  {
    Popup(mySaveAsRect, Say("另存为", "把这个图形化程序保存到另一个文件中。\n" +
      "以后再保存的时候是保存在新文件中，除非你再打开旧的文件。"));
  }
  public void OnUploadComEnter()
  {
    Popup(myUploadRect, Say("上载", "把这个图形化程序上载到Steam套件中并运行。\n祝你好运！"));
  }
  public void OnCompileComEnter()
  {
    Popup(myCompileRect, Say("编译导出", "将图形化程序编译输出为可以解释执行的中间代码。\n祝你好运！"));
  }
  public void OnPackageComEnter()
  {
    Popup(myPackageRect, Say("打包", "将图形化程序打包输出为可以执行的程序。\n祝你好运！"));
  }
  public void OnProjectComEnter()
  {
    Popup(myProjectRect, Say("工程目录", "显示工程中的所有程序文件。"));
  }
  public void OnUndoComEnter()
  {
    Popup(myUndoRect, Say("撤销", "撤销一步操作。"));
  }
  public void OnRedoComEnter()
  {
    Popup(myRedoRect, Say("重做", "重做一步撤销的操作。"));
  }
  public void OnFindComEnter()
  {
    Popup(myFindRect, Say("查找", "查找带有相关文字的语句。"));
  }
  public void OnCopyComEnter()
  {
    Popup(myCopyRect, Say("复制", "将选择的语句复制到剪贴板中。\n" +
      "可以将剪贴板中的内容再粘贴到需要的地方。"));
  }
  public void OnCutComEnter()
  {
    Popup(myCutRect, Say("剪切", "将选择的语句剪切到剪贴板中。\n"+
      "可以将剪贴板中的内容再粘贴到需要的地方。"));
  }
  public void OnDelComEnter()
  {
    Popup(myDelRect, Say("删除", "将选择的语句删除。"));
  }
  public void OnClipboardComEnter()
  {
    Popup(myClipboardRect, Say("剪贴板", "显示剪贴板中的语句。\n" +
      "可以将剪贴板中的内容再粘贴到需要的地方。"));
  }
  public void OnResComEnter()
  {
    Popup(myResComRect, Say("资源管理", "显示程序中用到的资源文件。\n" +
      "包括图片、声音、视频等资源文件。\n" +
      "可以与同文件夹下的其他程序共享资源文件。"));
  }
  public void OnLocalResComEnter()
  {
    Popup(myLocalResRect, Say("我的资源", "专属于当前程序的资源文件。"));
  }
  public void OnSharedResComEnter()
  {
    Popup(mySharedResRect, Say("共享资源", "当前文件夹下所有程序都可以访问的资源文件。"));
  }
  public void OnAddResComEnter()
  {
    Popup(myAddResRect, Say("添加资源", "添加一个当前类型的资源文件。"));
  }
  public void OnDelResComEnter()
  {
    Popup(myDeleteResRect, Say("删除资源", "删除当前选择的资源文件。"));
  }
  public void OnPictureResComEnter()
  {
    Popup(myPicResRect, Say("图片资源", "显示图片资源文件列表。"));
  }
  public void OnSoundResComEnter()
  {
    Popup(mySoundResRect, Say("声音资源", "显示声音资源文件列表。"));
  }
  public void OnMovieResComEnter()
  {
    Popup(myMovieResRect, Say("视频资源", "显示视频资源文件列表。"));
  }
  public void OnExitProjectComEnter()
  {
    myTipText.text = Say("关闭工程文件列表", "关闭工程文件列表，返回主界面");
    myTipContentText.text = myTipText.text;
    PopupRight(myExitProjectRect, 70, -50);
  }
  public void OnExitClipboardComEnter()
  {
    myTipText.text = Say("关闭剪贴板", "关闭剪贴板，返回主界面");
    myTipContentText.text = myTipText.text;
    PopupRight(myExitProjectRect, 70, 370);
  }
  /// <summary>
  /// Index must be valid for DragManager.DeleteClipComs, whose entry's transform is used as a
  /// RectTransform.
  /// </summary>
  public static void OnDeleteClipComEnter(int Index)
  {
    myTipText.text = Say("删除项目", "删除掉这个剪贴板项目。");
    myTipContentText.text = myTipText.text;
    PopupRight(DragManager.DeleteClipComs[Index].transform as RectTransform, 5, 10);
  }
  public void OnProjectViewEnter(BaseEventData bed)
  {
    var ped = bed as PointerEventData;
    myTipText.text = Say("工程文件列表", "显示工程中的所有程序。");
    myTipContentText.text = myTipText.text;
    PopupAt(-myMainRect.rect.height + ped.position.y, myModuleRect.rect.width);
  }
  public void OnClipboardViewEnter(BaseEventData bed)
  {
    var ped = bed as PointerEventData;
    myTipText.text = Say("剪贴板", "显示剪贴板里的程序段。");
    myTipContentText.text = myTipText.text;
    PopupAt(-myMainRect.rect.height + ped.position.y, myModuleRect.rect.width);
  }
  public void OnRunComEnter()
  {
    myTipText.text = Say("运行", "开始运行程序。\n祝你好运！");
    myTipContentText.text = myTipText.text;
    PopupRight(myRunRect, -66, -24);
  }
  public void OnRunOneComEnter()
  {
    myTipText.text = Say("单步运行", "运行一行程序。");
    myTipContentText.text = myTipText.text;
    PopupRight(myRunOneRect, -66, -24);
  }
  public void OnPauseComEnter()
  {
    myTipText.text = Say("暂停/继续", "暂停/继续运行程序。");
    myTipContentText.text = myTipText.text;
    PopupRight(myPauseRect, -50, -24);
  }
  public void OnStopComEnter()
  {
    myTipText.text = Say("停止", "停止运行程序。");
    myTipContentText.text = myTipText.text;
    PopupRight(myStopRect, -50, -24);
  }
  /// <summary>
  /// Leaving a button does nothing; the tip stays until the cooldown ends or another handler moves
  /// it.
  /// </summary>
  public void OnComExit()
  {
  }
  /// <summary>
  /// Their sizes serve as reference offsets for PopupAt.
  /// </summary>
  internal RectTransform myModuleRect
    , myMainRect;
  internal RectTransform myRunPanelRect;
  /// <summary>
  /// GameObject.Find only returns active objects and returns null when nothing matches, so each
  /// named object must be active here or its .transform read throws.
  /// </summary>
  void Start()
  {
    myTipRect = transform as RectTransform;
    myTipText = gameObject.GetComponent<Text>();
    myFitter = myTipText.GetComponent<ContentSizeFitter>();

    myTipContentText = myTipRect.Find("TipText").GetComponent<Text>();
    myContentFitter = myTipContentText.GetComponent<ContentSizeFitter>();

    myBorderRect = myTipRect.Find("TipBorder") as RectTransform;
    myNewRect = GameObject.Find("NewCom").transform as RectTransform;
    myOpenRect = GameObject.Find("OpenCom").transform as RectTransform;
    mySaveRect = GameObject.Find("SaveCom").transform as RectTransform;
    mySaveAsRect = GameObject.Find("SaveAsCom").transform as RectTransform;
    myUploadRect = GameObject.Find("UploadCom").transform as RectTransform;
    myProjectRect = GameObject.Find("ProjectCom").transform as RectTransform;
    myUndoRect = GameObject.Find("UndoCom").transform as RectTransform;
    myRedoRect = GameObject.Find("RedoCom").transform as RectTransform;
    myFindRect = GameObject.Find("FindCom").transform as RectTransform;
    myCopyRect = GameObject.Find("CopyCom").transform as RectTransform;
    myCutRect = GameObject.Find("CutCom").transform as RectTransform;
    myDelRect = GameObject.Find("DeleteCom").transform as RectTransform;
    myClipboardRect = GameObject.Find("ClipboardCom").transform as RectTransform;
    myResComRect = GameObject.Find("ResCom").transform as RectTransform;
    myRunRect = GameObject.Find("RunCom").transform as RectTransform;
    myCompileRect = GameObject.Find("CompileCom").transform as RectTransform;
    myPackageRect = GameObject.Find("PackageCom").transform as RectTransform;
    myExitProjectRect = GameObject.Find("ExitProjectCom").transform as RectTransform;
    myExitClipboardRect = GameObject.Find("ExitClipboardCom").transform as RectTransform;
    myRefreshClipboardRect = GameObject.Find("RefreshClipboardCom").transform as RectTransform;
    myRunOneRect = GameObject.Find("DebugRunOneCom").transform as RectTransform;
    myPauseRect = GameObject.Find("PauseCom").transform as RectTransform;
    myStopRect = GameObject.Find("StopCom").transform as RectTransform;
    myLocalResRect = GameObject.Find("MyResCom").transform as RectTransform;
    mySharedResRect = GameObject.Find("SharedResCom").transform as RectTransform;
    myAddResRect = GameObject.Find("AddResCom").transform as RectTransform;
    myDeleteResRect = GameObject.Find("DelResCom").transform as RectTransform;
    myPicResRect = GameObject.Find("PictureResCom").transform as RectTransform;
    mySoundResRect = GameObject.Find("SoundResCom").transform as RectTransform;
    myMovieResRect = GameObject.Find("MovieResCom").transform as RectTransform;

    myModuleRect = GameObject.Find("ModulePanel").transform as RectTransform;
    myMainRect = GameObject.Find("MainPanel").transform as RectTransform;
    myResRect = GameObject.Find("ResourcePanel").transform as RectTransform;

    // Found before SetActive(false), since Find could not locate the panel once it is inactive.
    var RunPanel = GameObject.Find("RunPanel");
    myRunPanelRect = RunPanel.transform as RectTransform;
    RunPanel.SetActive(false);

    // DragManager's run controls must already be assigned when this runs.
    DragManager.RunPauseCom.SetActive(false);
    DragManager.RunStopCom.SetActive(false);
    DragManager.RunOneCom.SetActive(false);
  }
  /// <summary>
  /// An empty Title yields "" even when Content is set; otherwise Say("停止","停止运行程序。") gives
  /// "&lt;size=24&gt;停止&lt;/size&gt;\n停止运行程序。".
  /// </summary>
  public static string Say(string Title, string Content)
  {
    if (Title.Length > 0)
      return "<size=24>" + Title + "</size>\n" + Content;
    else return "";
  }
  public void Update()
  {
    // Counts only while positive, so Popdown fires once when the timer crosses zero. With CoolDown
    // at 15, that is about 15 seconds after the last popup.
    if(myCoolDown > 0)
    {
      myCoolDown -= Time.deltaTime;
      if (myCoolDown <= 0)
        Popdown();
    }
  }
  /// <summary>
  /// While true, PopupRight, PopupLeft, Popup and PopupAt return at once without moving the tip.
  /// </summary>
  internal static bool IsDragging = false;
}
