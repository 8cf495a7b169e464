// Stands in for the editor's Unity scene: the objects DragManager, ToolTipManager and DragContextMenu find by name, wired as the scene wires them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class EditorScene
{
    /// <summary>The palette categories: DragModule.Index is the position, the catalog's module field points here.</summary>
    static readonly string[,] Modules =
    {
        { "基本", "数字、文字、变量、赋值和打印。" }, { "流程", "条件、循环、标签和跳转。" }, { "子程序", "子程序、函数和调用。" },
        { "计算", "算术、比较和逻辑。" }, { "文字", "文字的处理。" }, { "组合", "组合（一列值）和它的操作。" },
        { "向量", "二维和三维向量。" }, { "界面", "控件、颜色和画布。" }, { "绘图", "在画面上画图。" },
        { "事件", "鼠标和键盘。" }, { "媒体", "图片、声音和视频。" }, { "三维", "三维物体和视角。" }, { "系统", "时间、文件、网络和系统。" },
    };

    /// <summary>
    /// Builds the editor's scene on a screen-space canvas named Canvas: the program area (MainPanel, MainField), the palette
    /// (ModulePanel with the category buttons and ModuleContent), the toolbar (ToolPanel), the project, clipboard and
    /// resource panels, the name dialog, the context menu, the player's run objects (SceneBuilder.BuildRun) and the tooltip.
    /// </summary>
    public static GameObject BuildEditor()
    {
        float w = Screen.width, h = Screen.height;
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var canvas = new GameObject("Canvas", typeof(RectTransform));

        // The backgrounds (MainBack, ModuleBack) are siblings under the blocks, so that their hover triggers take no clicks.
        var main = SceneBuilder.Box("MainPanel", canvas.transform, 260, 50, w - 260, h - 50);
        SceneBuilder.Stretch("MainBack", main.transform).AddComponent<RawImage>();
        var field = SceneBuilder.Box("MainField", main.transform, 0, 0, 3000, 3000);
        var running = SceneBuilder.Box("RunningPoint", field.transform, 0, 0, 24, 16);
        running.AddComponent<Image>().raycastTarget = false;
        running.AddComponent<RunningPointToken>();
        SceneBuilder.Box("Hilight", field.transform, 0, 0, 0, 0).AddComponent<Image>().raycastTarget = false;

        var modules = SceneBuilder.Box("ModulePanel", canvas.transform, 0, 50, 260, h - 50);
        SceneBuilder.Stretch("ModuleBack", modules.transform).AddComponent<RawImage>();
        for (int i = 0; i < Modules.GetLength(0); i++)
        {
            var tab = SceneBuilder.ButtonBox(Modules[i, 0], modules.transform, 5 + i % 4 * 63, 5 + i / 4 * 32, 60, 28, Modules[i, 0]);
            var module = tab.AddComponent<DragModule>();
            module.Index = i;
            module.NameText = tab.GetComponentInChildren<Text>();
            module.ToolTipContent = Modules[i, 1];
        }
        SceneBuilder.Box("ModuleContent", modules.transform, 0, 140, 260, 0);

        var tools = SceneBuilder.Box("ToolPanel", canvas.transform, 0, 0, w, 50);
        tools.AddComponent<RawImage>();
        var names = new[] { "NewCom", "OpenCom", "SaveCom", "SaveAsCom", "ProjectCom", "UndoCom", "RedoCom", "CopyCom", "CutCom",
            "DeleteCom", "ClipboardCom", "FindCom", "ResCom", "RunCom", "DebugRunOneCom", "PauseCom", "StopCom", "CompileCom",
            "PackageCom", "UploadCom", "ExportCom" };
        var captions = new[] { "新建", "打开", "保存", "另存", "工程", "撤销", "重做", "复制", "剪切", "删除", "剪贴板", "查找", "资源",
            "运行", "单步", "暂停", "停止", "编译", "打包", "上载", "连接" };
        for (int i = 0; i < names.Length; i++)
            SceneBuilder.ButtonBox(names[i], tools.transform, 5 + i * 50, 5, 45, 40, captions[i]);
        SceneBuilder.PauseImage(tools.transform.Find("PauseCom"));

        var project = Slid("ProjectEdge", canvas.transform);
        SceneBuilder.Box("ProjectFolderText", project.transform, 10, 10, 350, 30).AddComponent<Text>();
        SceneBuilder.ButtonBox("ExitProjectCom", project.transform, 370, 10, 40, 40, "×");
        SceneBuilder.Box("ProjectContent", project.transform, 10, 60, 280, 0);
        var projectTemplates = SceneBuilder.Box("ProjectTemplates", project.transform, 10, 10000, 0, 0);
        SceneBuilder.ButtonBox("SrcProjectItem", projectTemplates.transform, 0, 0, 280, 40, "");

        var clipboard = Slid("ClipboardEdge", canvas.transform);
        SceneBuilder.ButtonBox("ExitClipboardCom", clipboard.transform, 370, 10, 40, 40, "×");
        SceneBuilder.ButtonBox("RefreshClipboardCom", clipboard.transform, 320, 10, 40, 40, "刷新");
        SceneBuilder.Box("ClipboardContent", clipboard.transform, 0, 60, 420, 0);

        var resources = SceneBuilder.Box("ResourcePanel", canvas.transform, -5000, 50, 600, 400);
        resources.AddComponent<RawImage>();
        var resNames = new[] { "MyResCom", "SharedResCom", "AddResCom", "DelResCom", "PictureResCom", "SoundResCom", "MovieResCom" };
        for (int i = 0; i < resNames.Length; i++)
            SceneBuilder.ButtonBox(resNames[i], resources.transform, 5 + i * 50, 5, 45, 40, "");

        var dialog = SceneBuilder.Box("NameDialog", canvas.transform, w / 2 - 200, h / 2 - 60, 400, 120);
        dialog.AddComponent<Image>();
        SceneBuilder.Box("NameTip", dialog.transform, 10, 10, 380, 24).AddComponent<Text>().text = "程序的名字：";
        var input = SceneBuilder.Box("NameInput", dialog.transform, 10, 40, 380, 30);
        input.AddComponent<Image>();
        input.AddComponent<InputField>().textComponent = SceneBuilder.Stretch("NameInputText", input.transform).AddComponent<Text>();
        SceneBuilder.ButtonBox("NameOK", dialog.transform, 230, 78, 75, 34, "确定");
        SceneBuilder.ButtonBox("NameCancel", dialog.transform, 315, 78, 75, 34, "取消");

        var menu = SceneBuilder.Box("DragContextMenu", canvas.transform, 0, 0, 0, 0);
        var back = SceneBuilder.Box("ContextBackRect", menu.transform, 0, 0, 0, 0);
        back.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        back.AddComponent<Button>();
        SceneBuilder.ButtonBox("BreakItem", menu.transform, 5, 5, 150, 35, "断点");
        SceneBuilder.ButtonBox("CopyItem", menu.transform, 5, 45, 150, 35, "复制");
        SceneBuilder.ButtonBox("DeleteItem", menu.transform, 5, 85, 150, 35, "删除");

        SceneBuilder.BuildRun(canvas.transform);

        var tip = SceneBuilder.Box("ToolTip", canvas.transform, 0, 0, 300, 100);
        ((RectTransform)tip.transform).position = new Vector3(-1000, -200, 0);
        var tipText = tip.AddComponent<Text>();
        tipText.raycastTarget = false;
        tip.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        var content = SceneBuilder.Box("TipText", tip.transform, 0, 0, 300, 80).AddComponent<Text>();
        content.raycastTarget = false;
        content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        SceneBuilder.Stretch("TipBorder", tip.transform);

        return canvas;
    }

    /// <summary>
    /// Adds the editor's MonoBehaviours to the scene built by BuildEditor: DragManager first (its Start finds the scene and
    /// builds the blocks before the others start), then the tooltip with its hover triggers, then the context menu.
    /// </summary>
    public static DragManager AddEditor()
    {
        var manager = new GameObject("DragManager").AddComponent<DragManager>();
        var tipManager = GameObject.Find("ToolTip").AddComponent<ToolTipManager>();
        var tips = new Dictionary<string, UnityAction>
        {
            ["NewCom"] = tipManager.OnNewComEnter, ["OpenCom"] = tipManager.OnOpenComEnter, ["SaveCom"] = tipManager.OnSaveComEnter,
            ["SaveAsCom"] = tipManager.OnSaveAsComEnter, ["ProjectCom"] = tipManager.OnProjectComEnter, ["UndoCom"] = tipManager.OnUndoComEnter,
            ["RedoCom"] = tipManager.OnRedoComEnter, ["CopyCom"] = tipManager.OnCopyComEnter, ["CutCom"] = tipManager.OnCutComEnter,
            ["DeleteCom"] = tipManager.OnDelComEnter, ["ClipboardCom"] = tipManager.OnClipboardComEnter, ["FindCom"] = tipManager.OnFindComEnter,
            ["ResCom"] = tipManager.OnResComEnter, ["RunCom"] = tipManager.OnRunComEnter, ["DebugRunOneCom"] = tipManager.OnRunOneComEnter,
            ["PauseCom"] = tipManager.OnPauseComEnter, ["StopCom"] = tipManager.OnStopComEnter, ["CompileCom"] = tipManager.OnCompileComEnter,
            ["PackageCom"] = tipManager.OnPackageComEnter, ["UploadCom"] = tipManager.OnUploadComEnter, ["ExportCom"] = tipManager.OnExportComEnter,
        };
        foreach (var p in tips) Trigger(GameObject.Find(p.Key), EventTriggerType.PointerEnter, d => p.Value());
        Trigger(GameObject.Find("ExitProjectCom"), EventTriggerType.PointerEnter, d => tipManager.OnExitProjectComEnter());
        Trigger(GameObject.Find("ExitClipboardCom"), EventTriggerType.PointerEnter, d => tipManager.OnExitClipboardComEnter());
        Trigger(GameObject.Find("RefreshClipboardCom"), EventTriggerType.PointerEnter, d => tipManager.OnRefreshClipboardComEnter());
        Trigger(GameObject.Find("ModuleBack"), EventTriggerType.PointerEnter, tipManager.OnModuleComEnter);
        Trigger(GameObject.Find("MainBack"), EventTriggerType.PointerEnter, tipManager.OnMainComEnter);
        Trigger(GameObject.Find("RunPanel"), EventTriggerType.PointerEnter, d => tipManager.OnRunRectEnter());
        var resNames = new[] { "MyResCom", "SharedResCom", "AddResCom", "DelResCom", "PictureResCom", "SoundResCom", "MovieResCom" };
        for (int i = 0; i < resNames.Length; i++)
        {
            UnityAction[] resTips = { tipManager.OnLocalResComEnter, tipManager.OnSharedResComEnter, tipManager.OnAddResComEnter,
                tipManager.OnDelResComEnter, tipManager.OnPictureResComEnter, tipManager.OnSoundResComEnter, tipManager.OnMovieResComEnter };
            var a = resTips[i];
            Trigger(GameObject.Find(resNames[i]), EventTriggerType.PointerEnter, d => a());
        }
        GameObject.Find("DragContextMenu").AddComponent<DragContextMenu>();
        // ResManager hides its panel at start, after the tooltip has found the panel's buttons.
        var resources = GameObject.Find("ResourcePanel");
        resources.AddComponent<ResManager>();
        ResourceScene.Build(resources);
        return manager;
    }

    /// <summary>
    /// The program area as text, one object a line, children indented under their block: a block's name, line number
    /// (#n), captions and values, [folded], [break], [selected] and [running] (the running-line marker is level with its
    /// line number, on its left); its slots (Empty objects or nested blocks) and its list's gaps
    /// (Insert objects) between the listed blocks, in order. These are the names that actions can aim at.
    /// </summary>
    public static string Tree()
    {
        var sb = new System.Text.StringBuilder();
        foreach (Transform t in DragManager.MainField.transform)
            if (t.gameObject.activeSelf && t.GetComponent<DragExpression>() is DragExpression de) Tree(sb, de, "");
        return sb.ToString();
    }

    static void Tree(System.Text.StringBuilder sb, DragExpression de, string indent)
    {
        sb.Append(indent).Append(de.name);
        if (de.LineNumber != null && de.LineNumber.text.Length > 0) sb.Append(" #").Append(de.LineNumber.text);
        foreach (var t in de.GetComponentsInChildren<Text>(true))
        {
            var owner = t.transform.parent;
            while (owner.GetComponent<DragExpression>() == null) owner = owner.parent;
            if (owner == de.transform && t != de.LineNumber && t.gameObject.activeInHierarchy) sb.Append(' ').Append(t.text);
        }
        if (de.InsertSlots != null && de.InsertSlots.AmFolded) sb.Append(" [folded]");
        if (de.Break) sb.Append(" [break]");
        if (de.IsSelectedSelf) sb.Append(" [selected]");
        if (DragManager.RunningPoint.activeInHierarchy && de.LineNumber != null && Beside(DragManager.RunningEdge, de.LineNumber.rectTransform)) sb.Append(" [running]");
        sb.Append('\n');
        if (de.Slots != null)
            foreach (var s in de.Slots)
                if (s is Empty) sb.Append(indent).Append("  ").Append(s.name).Append('\n');
                else if (s != null) Tree(sb, s, indent + "  ");
        if (de.InsertSlots != null && !de.InsertSlots.AmFolded)
            for (int i = 0; i < de.InsertSlots.InsertCount; i++)
            {
                sb.Append(indent).Append("  ").Append(de.InsertSlots.Inserts[i].name).Append('\n');
                if (i < de.InsertSlots.SlotCount) Tree(sb, de.InsertSlots.Slots[i], indent + "  ");
            }
    }

    /// <summary>Whether the marker's middle is level with the line and the marker lies left of it.</summary>
    static bool Beside(RectTransform marker, RectTransform line)
    {
        Vector3[] m = new Vector3[4], l = new Vector3[4];
        marker.GetWorldCorners(m);
        line.GetWorldCorners(l);
        float y = (m[0].y + m[1].y) / 2;
        return y >= l[0].y && y <= l[1].y && m[2].x <= l[0].x;
    }

    /// <summary>A side panel slid off to the left (x -420) until its button shows it.</summary>
    static GameObject Slid(string name, Transform parent)
    {
        var edge = new GameObject(name, typeof(RectTransform));
        edge.transform.SetParent(parent, false);
        var rt = (RectTransform)edge.transform;
        rt.anchorMin = new Vector2(0, 0);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 0.5f);
        rt.sizeDelta = new Vector2(420, -50);
        rt.anchoredPosition = new Vector2(-420, -25);
        edge.AddComponent<RawImage>();
        return edge;
    }

    static void Trigger(GameObject go, EventTriggerType type, UnityAction<BaseEventData> action)
    {
        var trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(action);
        trigger.triggers.Add(entry);
    }
}
