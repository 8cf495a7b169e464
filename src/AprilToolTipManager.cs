/*
 * Drives one shared tooltip for the run panel's command buttons. Each pointer-enter handler writes
 * a title and a description, then PopupRight refits the text sizes, places the tooltip beside the
 * button, pulls it back inside April2.CanvasEdge and restarts a countdown. Update counts that down
 * and hides the tooltip by moving it off-screen at zero. Start fills the static references, so it
 * must run before any popup.
 */
using UnityEngine;
using UnityEngine.UI;
using December;

public class AprilToolTipManager : MonoBehaviour
{
    static internal RectTransform myTipRect;
    static internal RectTransform myBorderRect;
    static internal Text myTipText;
    static internal Text myTipContentText;

    internal RectTransform myProjectCom;
    internal RectTransform myRestartCom;
    internal RectTransform myPauseCom;
    internal RectTransform myStopCom;
    internal RectTransform myCloseProjectCom;

    static internal RectTransform PanelRect;
    /// <summary>
    /// Seconds a tooltip stays up after each popup.
    /// </summary>
    static public float CoolDown = 10;
    static internal float myCoolDown;

    static internal ContentSizeFitter myFitter;
    static internal ContentSizeFitter myContentFitter;

    /// <summary>
    /// The fitters are refreshed before placement so Trim measures the new size. A button at y =
    /// 300 with height 40 and OffsetY -120 puts the tooltip at y = 220.
    /// </summary>
    static public void PopupRight(RectTransform Tiper, float OffsetY = 0, float OffsetX = 20)
    {
        // 提示内容长度自适应
        myContentFitter.SetLayoutHorizontal();
        myContentFitter.SetLayoutVertical();

        // 标题长度自适应
        myFitter.SetLayoutHorizontal();
        myFitter.SetLayoutVertical();

        // 设置标题位置
        float x = Tiper.position.x + OffsetX;
        float y = Tiper.position.y + Tiper.rect.height + OffsetY;
        myTipRect.position = new Vector3(x, y, 0);

        // 剪切
        Trim();

        // 重新计时
        myCoolDown = CoolDown;
    }

    /// <summary>
    /// Anchors to the parent's top-left corner, so the offsets are measured from there; unlike
    /// PopupRight, it does not call Trim.
    /// </summary>
    static public void PopupAt(float OffsetY = -15, float OffsetX = 20)
    {
        // 提示内容长度自适应
        myContentFitter.SetLayoutHorizontal();
        myContentFitter.SetLayoutVertical();

        // 标题长度自适应
        myFitter.SetLayoutHorizontal();
        myFitter.SetLayoutVertical();

        // 设置标题位置
        float x = OffsetX;
        float y = OffsetY;
        myTipRect.anchorMin = new Vector2(0, 1);
        myTipRect.anchorMax = new Vector2(0, 1);
        myTipRect.anchoredPosition = new Vector3(x, y, 0);

        // 重新计时
        myCoolDown = CoolDown;
    }

    /// <summary>
    /// Hides by moving far off-screen rather than disabling the object.
    /// </summary>
    static public void Popdown()
    {
        myTipRect.position = new Vector3(-1000, -200);
    }

    public void OnRunRectEnter()
    {
        Popdown();
    }

    /// <summary>
    /// Unity's world corners run bottom-left, top-left, top-right, bottom-right. Overflow to the
    /// right shifts left, and bottom overflow is checked before top; the left edge is not checked.
    /// A border right edge at 1100 against a canvas edge at 1024 shifts the tooltip by -76.
    /// </summary>
    static private void Trim()
    {
        Vector3[] ps = new Vector3[4];
        April2.CanvasEdge.GetWorldCorners(ps);

        Vector3[] rs = new Vector3[4];

        myBorderRect.GetWorldCorners(rs);
        float OffsetX = 0;
        float OffsetY = 0;
        if (rs[3].x > ps[3].x)
        {
            // 超出右框
            OffsetX = ps[3].x - rs[3].x;
        }
        if (rs[3].y < ps[3].y)
        {
            // 超出下框
            OffsetY = ps[3].y - rs[3].y;
        }
        else if (rs[1].y > ps[1].y)
        {
            // 超出上框
            OffsetY = ps[1].y - rs[1].y;
        }
        myTipRect.anchoredPosition += new Vector2(OffsetX, OffsetY);
        myBorderRect.GetWorldCorners(rs);
    }

    public void OnRestartComEnter()
    {
        myTipText.text = Say("重新开始", "重新开始运行当前的程序。");
        myTipContentText.text = myTipText.text;
        PopupRight(myRestartCom, -120, 0);
    }

    public void OnPauseComEnter()
    {
        myTipText.text = Say("暂停/继续", "暂停/继续运行当前的程序。");
        myTipContentText.text = myTipText.text;
        PopupRight(myPauseCom, -120, 0);
    }

    public void OnStopComEnter()
    {
        myTipText.text = Say("停止", "停止并关闭当前的程序。");
        myTipContentText.text = myTipText.text;
        PopupRight(myStopCom, -120, 0);
    }

    public void OnCloseProjectComEnter()
    {
        Debug.Log(myTipRect.localPosition);
        myTipText.text = Say("关闭工程列表", "关闭工程文件列表界面。");
        myTipContentText.text = myTipText.text;
        PopupRight(myCloseProjectCom, 70, -50);
    }
    public void OnProjectComEnter()
    {
        Debug.Log(myTipRect.localPosition);
        myTipText.text = Say("工程文件列表", "显示工程中的所有程序。");
        myTipContentText.text = myTipText.text;
        PopupRight(myProjectCom, -120, 0);
    }

    public void OnComExit()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        myTipRect = gameObject.GetComponent<RectTransform>();
        myTipText = gameObject.GetComponent<Text>();
        myFitter = myTipText.GetComponent<ContentSizeFitter>();
        myTipContentText = myTipRect.Find("TipText").GetComponent<Text>();
        myContentFitter = myTipContentText.GetComponent<ContentSizeFitter>();
        myBorderRect = myTipRect.Find("TipBorder") as RectTransform;
        PanelRect = (GameObject.Find("RunPanel").transform as RectTransform);
        myProjectCom = (GameObject.Find("ProjectCom").transform as RectTransform);
        myPauseCom = (GameObject.Find("PauseCom").transform as RectTransform);
        myRestartCom = (GameObject.Find("RestartCom").transform as RectTransform);
        myStopCom = (GameObject.Find("StopCom").transform as RectTransform);
        myCloseProjectCom = (GameObject.Find("ExitProjectCom").transform as RectTransform);
    }

    /// <summary>
    /// Rich text: the title on its own line at size 24, then the content.
    /// </summary>
    static public string Say(string Title, string Content)
    {
        return "<size=24>" + Title + "</size>\n" + Content;
    }

    // Update is called once per frame
    public void Update()
    {
        // The countdown only runs while positive, so Popdown fires once per popup.
        if (myCoolDown > 0)
        {
            myCoolDown -= Time.deltaTime;
            if (myCoolDown <= 0)
            {
                Popdown();
            }
        }
    }
}
