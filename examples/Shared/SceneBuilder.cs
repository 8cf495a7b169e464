// Stands in for the player's Unity scene: the objects April2 and the Interpreter find by name, wired as the scene wires them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public static class SceneBuilder
{
    /// <summary>
    /// Builds the player's scene on a screen-space canvas (Screen.width x Screen.height) and returns the canvas:
    /// the run objects of BuildRun, the project panel, the toolbar, the progress dialog and the toolbar's tooltip.
    /// Everything April2 and the Interpreter look up is there and wired; April2 itself is added by AddApril2.
    /// </summary>
    public static GameObject BuildPlayer()
    {
        float w = Screen.width, h = Screen.height;
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        var run = BuildRun(canvas.transform);

        // The project panel, slid off to the left (x -420) until ProjectCom shows it.
        var edge = new GameObject("ProjectEdge", typeof(RectTransform));
        edge.transform.SetParent(canvas.transform, false);
        var edgeRect = (RectTransform)edge.transform;
        edgeRect.anchorMin = new Vector2(0, 0);
        edgeRect.anchorMax = new Vector2(0, 1);
        edgeRect.pivot = new Vector2(0, 0.5f);
        edgeRect.sizeDelta = new Vector2(420, 0);
        edgeRect.anchoredPosition = new Vector2(-420, 0);
        edge.AddComponent<RawImage>();
        Label(Box("ProjectFolderText", edge.transform, 10, 10, 350, 30), "");
        var exitProject = ButtonBox("ExitProjectCom", edge.transform, 370, 10, 40, 40, "×");
        var view = Box("ProjectView", edge.transform, 10, 50, 400, h - 60);
        view.AddComponent<RawImage>();
        Box("ProjectContent", view.transform, 0, 0, 280, 0);
        // The list templates sit far below the visible list.
        var listTemplates = Box("ProjectTemplates", edge.transform, 10, 10000, 0, 0);
        ButtonBox("SrcProjectFolder", listTemplates.transform, 0, 0, 280, 40, "");
        ButtonBox("SrcProjectItem", listTemplates.transform, 0, 0, 280, 40, "");

        // The toolbar at the top right; PauseComImage switches between the run (0) and pause (1) icons.
        var projectCom = ButtonBox("ProjectCom", canvas.transform, w - 200, 5, 40, 40, "");
        var restartCom = ButtonBox("RestartCom", canvas.transform, w - 150, 5, 40, 40, "");
        var pauseCom = ButtonBox("PauseCom", canvas.transform, w - 100, 5, 40, 40, "");
        var stopCom = ButtonBox("StopCom", canvas.transform, w - 50, 5, 40, 40, "");
        PauseImage(pauseCom.transform);

        // The open/unpack progress dialog.
        var progressPanel = Stretch("ProgressPanel", canvas.transform);
        var progress = progressPanel.AddComponent<ProgressDialog>();
        var dialog = new GameObject("ProgressDialog", typeof(RectTransform));
        dialog.transform.SetParent(progressPanel.transform, false);
        progress.DialogRect = Centre(dialog, 560, 110);
        dialog.AddComponent<Image>();
        progress.DialogText = Label(Box("DialogText", dialog.transform, 20, 15, 520, 30), "");
        var barEdge = Box("BarEdge", dialog.transform, 20, 55, 520, 20);
        barEdge.AddComponent<Image>();
        progress.BarEdge = (RectTransform)barEdge.transform;
        var bar = new GameObject("BarRect", typeof(RectTransform));
        bar.transform.SetParent(barEdge.transform, false);
        bar.AddComponent<Image>();
        progress.BarRect = (RectTransform)bar.transform;
        progress.BarRect.anchorMin = new Vector2(0, 0);
        progress.BarRect.anchorMax = new Vector2(0, 1);
        progress.BarRect.pivot = new Vector2(0, 0.5f);
        progress.BarRect.anchoredPosition = new Vector2(5, 0);
        progress.BarRect.sizeDelta = new Vector2(0, -10);
        progress.CancelButton = ButtonBox("CancelButton", dialog.transform, 230, 110, 100, 40, "取消").GetComponent<Button>();

        // The toolbar's tooltip: the title Text on the tip itself, the content in TipText, the frame in TipBorder.
        var tip = Box("ToolTip", canvas.transform, 0, 0, 300, 100);
        ((RectTransform)tip.transform).position = new Vector3(-1000, -200, 0);
        var tipManager = tip.AddComponent<AprilToolTipManager>();
        Label(tip, "").raycastTarget = false;
        tip.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        var tipText = Label(Box("TipText", tip.transform, 0, 0, 300, 80), "");
        tipText.raycastTarget = false;
        tipText.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        Stretch("TipBorder", tip.transform);
        OnEnter(projectCom, tipManager.OnProjectComEnter, tipManager.OnComExit);
        OnEnter(restartCom, tipManager.OnRestartComEnter, tipManager.OnComExit);
        OnEnter(pauseCom, tipManager.OnPauseComEnter, tipManager.OnComExit);
        OnEnter(stopCom, tipManager.OnStopComEnter, tipManager.OnComExit);
        OnEnter(exitProject, tipManager.OnCloseProjectComEnter, tipManager.OnComExit);
        OnEnter(run, tipManager.OnRunRectEnter, null);

        return canvas;
    }

    /// <summary>
    /// Builds under parent (a full-screen canvas) the objects a run needs: RunPanel with the world view, the drawing
    /// overlay, ControlsPanel with PrintText and the measuring grid; the input box; the control templates; the drawing
    /// camera, the 3D view and the 3D world. Returns RunPanel. PauseComImage (see PauseImage) goes on a toolbar button.
    /// </summary>
    public static GameObject BuildRun(Transform parent)
    {
        float w = Screen.width, h = Screen.height;
        // The run canvas: world view, drawing overlay, created controls with the print area, measuring grid.
        var run = Stretch("RunPanel", parent);
        run.AddComponent<RawImage>();
        run.AddComponent<KeysControl>();
        run.AddComponent<NetControl>();
        var world = Stretch("WorldPanel", run.transform);
        var worldImage = world.AddComponent<RawImage>();
        var drawingPanel = Stretch("DrawingPanel", run.transform);
        var display = drawingPanel.AddComponent<DrawingControl>();
        display.Canvas = drawingPanel.AddComponent<RawImage>();
        display.Canvas.raycastTarget = false;
        var controls = Stretch("ControlsPanel", run.transform);
        var print = Box("PrintText", controls.transform, 10, 10, w - 20, 0).AddComponent<Text>();
        print.raycastTarget = false;
        var printFitter = print.gameObject.AddComponent<ContentSizeFitter>();
        printFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        var gridBack = Stretch("GridBack", run.transform);
        var grid = gridBack.AddComponent<GridManager>();
        grid.BackGrid = Box("BackGrid", gridBack.transform, 0, 0, w, h);
        grid.BackGrid.AddComponent<RawImage>().raycastTarget = false;
        grid.BackEdge = (RectTransform)grid.BackGrid.transform;
        grid.BackEdge.pivot = Vector2.zero;
        grid.FrontGrid = Box("FrontGrid", gridBack.transform, 0, 0, w, h);
        ((RectTransform)grid.FrontGrid.transform).pivot = Vector2.zero;
        grid.GridText = Label(Box("GridText", grid.FrontGrid.transform, 10, 40, 800, 200), "");
        var tokens = Box("GridTokens", gridBack.transform, 0, 0, 0, 0);
        tokens.SetActive(false);
        grid.SrcGridToken0 = Label(Box("SrcGridToken0", tokens.transform, 0, 0, 60, 20), "");
        grid.SrcGridToken1 = Label(Box("SrcGridToken1", tokens.transform, 0, 0, 60, 20), "");
        grid.SrcGridToken2 = Label(Box("SrcGridToken2", tokens.transform, 0, 0, 60, 20), "");
        grid.SrcGridToken3 = Label(Box("SrcGridToken3", tokens.transform, 0, 0, 60, 20), "");

        // The input box of the Input instruction; its Start hides it.
        var inputHolder = Stretch("InputBox", parent);
        var input = inputHolder.AddComponent<InputBox>();
        input.BackBox = Stretch("InputBackBox", inputHolder.transform);
        input.BackBox.AddComponent<RawImage>();
        var back = new GameObject("InputBack", typeof(RectTransform));
        back.transform.SetParent(input.BackBox.transform, false);
        input.BackRect = Centre(back, 600, 200);
        back.AddComponent<Image>();
        input.TipText = Label(Box("InputTip", back.transform, 20, 20, 560, 60), "");
        input.TipRect = input.TipText.rectTransform;
        var textBox = Box("InputText", back.transform, 20, 90, 560, 40);
        textBox.AddComponent<Image>();
        input.TextBox = textBox.AddComponent<InputField>();
        input.TextBoxRect = (RectTransform)textBox.transform;
        var inputText = Stretch("InputTextText", textBox.transform);
        input.TextBox.textComponent = Label(inputText, "");
        input.TextRect = (RectTransform)inputText.transform;
        var ok = ButtonBox("InputOK", back.transform, 480, 145, 100, 40, "确定");
        input.ComOKRect = (RectTransform)ok.transform;
        ok.GetComponent<Button>().onClick.AddListener(input.OnOKClick);

        // The control templates the Interpreter clones into ControlsPanel; active (found by name) but off screen.
        var templates = Box("ControlTemplates", parent, -5000, 0, 0, 0);
        var label = Box("SrcLabel", templates.transform, 0, 0, 100, 30).AddComponent<LabelControl>();
        label.BackGround = label.gameObject.AddComponent<RawImage>();
        label.ForeText = Label(Stretch("Text", label.transform), "");
        label.ForeText.raycastTarget = false;
        label.thisRect = (RectTransform)label.transform;
        var image = Box("SrcImage", templates.transform, 0, 0, 100, 100).AddComponent<ImageControl>();
        image.PictureBox = image.gameObject.AddComponent<RawImage>();
        image.thisRect = (RectTransform)image.transform;
        var button = ButtonBox("SrcButton", templates.transform, 0, 0, 100, 30, "").AddComponent<ButtonControl>();
        button.BackGround = button.GetComponent<RawImage>();
        button.Command = button.GetComponent<Button>();
        button.ForeText = button.GetComponentInChildren<Text>();
        button.thisRect = (RectTransform)button.transform;
        var hscroll = Box("SrcHScrollButton", templates.transform, 0, 0, 200, 30).AddComponent<HScrollButtonControl>();
        hscroll.thisRect = (RectTransform)hscroll.transform;
        hscroll.thisScrollEvents = new List<string>();
        hscroll.thisScroll = Scroll(hscroll.gameObject, out hscroll.SlidingRect, out hscroll.Handle);
        hscroll.thisScroll.onValueChanged.AddListener(hscroll.OnScroll);
        var vscroll = Box("SrcVScrollButton", templates.transform, 0, 0, 30, 200).AddComponent<VScrollButtonControl>();
        vscroll.thisRect = (RectTransform)vscroll.transform;
        vscroll.thisScrollEvents = new List<string>();
        vscroll.thisScroll = Scroll(vscroll.gameObject, out vscroll.SlidingRect, out vscroll.Handle);
        vscroll.thisScroll.direction = Scrollbar.Direction.BottomToTop;
        vscroll.thisScroll.onValueChanged.AddListener(vscroll.OnScroll);
        var sound = Box("SrcSound", templates.transform, 0, 0, 0, 0).AddComponent<SoundControl>();
        sound.Player = sound.gameObject.AddComponent<AudioSource>();
        sound.thisRect = (RectTransform)sound.transform;
        var soundOne = Box("SrcSoundOne", templates.transform, 0, 0, 0, 0).AddComponent<SoundOneControl>();
        soundOne.Player = soundOne.gameObject.AddComponent<AudioSource>();
        soundOne.thisRect = (RectTransform)soundOne.transform;
        var movie = Box("SrcMovie", templates.transform, 0, 0, 320, 180).AddComponent<MovieControl>();
        movie.Scene = movie.gameObject.AddComponent<RawImage>();
        movie.Player = movie.gameObject.AddComponent<VideoPlayer>();
        movie.thisRect = (RectTransform)movie.transform;

        // The 2D drawing camera, renders into the drawing overlay.
        var drawingCamera = new GameObject("DrawingCamera");
        var drawing = drawingCamera.AddComponent<Drawing>();
        drawing.myCamera = drawingCamera.AddComponent<Camera>();
        drawing.myDisplay = display;
        display.Graphics = drawingCamera;

        // The 3D view: an orbit pivot with the camera as its child, rendering into WorldPanel.
        var worldView = new GameObject("WorldView");
        var eye = worldView.AddComponent<WorldCamera>();
        var eyeCamera = new GameObject("WorldCamera");
        eyeCamera.transform.SetParent(worldView.transform, false);
        eye.thisTrans = worldView.transform;
        eye.CameraTrans = eyeCamera.transform;
        eye.thisCamera = eyeCamera.AddComponent<Camera>();
        eye.thisEdge = (RectTransform)world.transform;
        eye.thisCanvas = worldImage;
        eye.Near = 1;
        eye.Far = 10000;
        eye.Reset();

        // The 3D world: bodies go under Scenario; SrcLeaf and SrcModel are prefabs (kept under an inactive holder).
        var worldBase = new GameObject("WorldBase");
        var builder = worldBase.AddComponent<NovBuilder>();
        var scenario = new GameObject("Scenario");
        scenario.transform.SetParent(worldBase.transform, false);
        builder.Scenario = scenario.transform;
        Prefabs(builder, "Prefabs");
        return run;
    }

    /// <summary>A model builder's prefabs SrcLeaf and SrcModel (mesh filter and renderer), kept under an inactive holder, and its material.</summary>
    public static void Prefabs(NovBuilder builder, string holder)
    {
        var prefabs = new GameObject(holder);
        prefabs.SetActive(false);
        builder.SrcLeaf = new GameObject("SrcLeaf");
        builder.SrcLeaf.transform.SetParent(prefabs.transform, false);
        builder.SrcModel = new GameObject("SrcModel");
        builder.SrcModel.transform.SetParent(prefabs.transform, false);
        builder.SrcModel.AddComponent<MeshFilter>();
        builder.SrcModel.AddComponent<MeshRenderer>();
        builder.SrcSolidMaterial = new Material(Shader.Find("Standard"));
    }

    /// <summary>
    /// PauseComImage, the run (0) / pause (1) icon, filling the button it is put on.
    /// </summary>
    public static GameObject PauseImage(Transform button)
    {
        var image = Stretch("PauseComImage", button);
        var pauseSwitch = image.AddComponent<ImageSwitch>();
        pauseSwitch.thisImage = image.AddComponent<Image>();
        pauseSwitch.thisImage.raycastTarget = false;
        pauseSwitch.AllStprites = new Sprite[2];
        for (var i = 0; i < 2; i++)
        {
            pauseSwitch.AllStprites[i] = Sprite.Create(new Texture2D(40, 40), new Rect(0, 0, 40, 40), new Vector2(0.5f, 0.5f));
            pauseSwitch.AllStprites[i].name = i == 0 ? "Run" : "Pause";
        }
        return image;
    }

    /// <summary>
    /// Adds April2 to the scene built by BuildPlayer and wires the toolbar buttons to it. April2.Start (first frame)
    /// reads the command line: the program file, or 我的程序\启动.txt beside the executable.
    /// </summary>
    public static April2 AddApril2()
    {
        var april = new GameObject("April2").AddComponent<April2>();
        OnClick("ProjectCom", april.ProjectCom);
        OnClick("RestartCom", april.RestartCom);
        OnClick("PauseCom", april.PauseCom);
        OnClick("StopCom", april.StopCom);
        OnClick("ExitProjectCom", april.ExitProjectCom);
        return april;
    }

    static void OnClick(string name, UnityEngine.Events.UnityAction action)
    {
        GameObject.Find(name).GetComponent<Button>().onClick.AddListener(action);
    }

    static void OnEnter(GameObject go, UnityEngine.Events.UnityAction enter, UnityEngine.Events.UnityAction exit)
    {
        var trigger = go.AddComponent<EventTrigger>();
        trigger.triggers = new List<EventTrigger.Entry>();
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        entry.callback.AddListener(d => enter());
        trigger.triggers.Add(entry);
        if (exit != null)
        {
            entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            entry.callback.AddListener(d => exit());
            trigger.triggers.Add(entry);
        }
    }

    /// <summary>
    /// A UI object filling its parent.
    /// </summary>
    public static GameObject Stretch(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = Vector2.zero;
        return go;
    }

    /// <summary>
    /// A UI object placed like the program's controls: from its parent's top-left corner, y down, pivot top-left.
    /// </summary>
    public static GameObject Box(string name, Transform parent, float x, float y, float width, float height)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = new Vector2(x, -y);
        rt.sizeDelta = new Vector2(width, height);
        return go;
    }

    /// <summary>
    /// A Box with a background, a Button and a child Text.
    /// </summary>
    public static GameObject ButtonBox(string name, Transform parent, float x, float y, float width, float height, string text)
    {
        var go = Box(name, parent, x, y, width, height);
        go.AddComponent<RawImage>();
        go.AddComponent<Button>();
        Label(Stretch("Text", go.transform), text).raycastTarget = false;
        return go;
    }

    static RectTransform Centre(GameObject go, float width, float height)
    {
        var rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = new Vector2(width, height);
        return rt;
    }

    static Text Label(GameObject go, string text)
    {
        var t = go.AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// A Scrollbar on go with a sliding area filling it and a handle inside.
    /// </summary>
    static Scrollbar Scroll(GameObject go, out RectTransform sliding, out RawImage handle)
    {
        go.AddComponent<RawImage>();
        var bar = go.AddComponent<Scrollbar>();
        var area = Stretch("SlidingArea", go.transform);
        sliding = (RectTransform)area.transform;
        var h = Box("Handle", area.transform, 0, 0, 20, 20);
        handle = h.AddComponent<RawImage>();
        bar.handleRect = (RectTransform)h.transform;
        return bar;
    }
}
