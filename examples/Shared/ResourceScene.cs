// Stands in for the resource browser's part of the editor's Unity scene: ResManager's buttons, list, entry templates and previews.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class ResourceScene
{
    /// <summary>
    /// Completes the resource panel that has ResManager and the MyResCom … MovieResCom buttons, and wires ResManager's
    /// fields: ModelResCom, ExitResCom, the folder text, the path input (the file AddResCom copies in), the list
    /// (ResContent), the entry templates, and the previews (a sound player, a movie screen, a model turned by ModelCamera).
    /// The panel sits over the program area; ResManager hides it at start.
    /// </summary>
    public static void Build(GameObject panel)
    {
        var res = panel.GetComponent<ResManager>();
        ((RectTransform)panel.transform).anchoredPosition = new Vector2(260, -50);
        ((RectTransform)panel.transform).sizeDelta = new Vector2(760, 600);
        res.ResCom = GameObject.Find("ResCom").GetComponent<Button>();
        res.MyResCom = Find(panel, "MyResCom");
        res.SharedResCom = Find(panel, "SharedResCom");
        res.AddResCom = Find(panel, "AddResCom");
        res.DelResCom = Find(panel, "DelResCom");
        res.PictureResCom = Find(panel, "PictureResCom");
        res.SoundResCom = Find(panel, "SoundResCom");
        res.MovieResCom = Find(panel, "MovieResCom");
        res.ModelResCom = SceneBuilder.ButtonBox("ModelResCom", panel.transform, 355, 5, 45, 40, "").GetComponent<Button>();
        res.ExitResCom = SceneBuilder.ButtonBox("ExitResCom", panel.transform, 710, 5, 45, 40, "×").GetComponent<Button>();
        res.ResFolderText = SceneBuilder.Box("ResFolderText", panel.transform, 5, 50, 750, 24).AddComponent<Text>();
        var input = SceneBuilder.Box("ResPathInput", panel.transform, 5, 78, 750, 28);
        input.AddComponent<Image>();
        res.ResPathInput = input.AddComponent<InputField>();
        res.ResPathInput.textComponent = SceneBuilder.Stretch("ResPathText", input.transform).AddComponent<Text>();
        res.ResContent = (RectTransform)SceneBuilder.Box("ResContent", panel.transform, 5, 110, 400, 0).transform;

        var templates = SceneBuilder.Box("ResTemplates", panel.transform, 0, 0, 0, 0);
        templates.SetActive(false);
        var picture = Entry<PictureRes>("SrcPictureRes", templates.transform, 100);
        picture.Thumb = SceneBuilder.Box("Thumb", picture.transform, 5, 5, 100, 90).AddComponent<RawImage>();
        picture.FilenameText = Name(picture.gameObject, 110);
        picture.Selector = Tick(picture.gameObject);
        res.SrcPictureRes = picture;
        var sound = Entry<SoundRes>("SrcSoundRes", templates.transform, 40);
        sound.FilenameText = Name(sound.gameObject, 5);
        sound.Selector = Tick(sound.gameObject);
        res.SrcSoundRes = sound;
        var movie = Entry<MovieRes>("SrcMovieRes", templates.transform, 40);
        movie.FilenameText = Name(movie.gameObject, 5);
        movie.Selector = Tick(movie.gameObject);
        res.SrcMovieRes = movie;
        var model = Entry<ModelRes>("SrcModelRes", templates.transform, 40);
        model.FilenameText = Name(model.gameObject, 5);
        model.Selector = Tick(model.gameObject);
        res.SrcModelRes = model;

        res.SoundPlayer = panel.AddComponent<AudioSource>();
        var screen = SceneBuilder.Box("MoviePreview", panel.transform, 420, 110, 330, 200);
        var movieTexture = new RenderTexture(330, 200, 0);
        screen.AddComponent<RawImage>().texture = movieTexture;
        res.MoviePlayer = screen.AddComponent<VideoPlayer>();
        res.MoviePlayer.targetTexture = movieTexture;

        // The model preview: its own builder under a pivot that ModelCamera turns, seen by a camera into ModelView.
        var view = SceneBuilder.Box("ModelView", panel.transform, 420, 320, 330, 270);
        var pivot = new GameObject("ModelPivot");
        var builder = pivot.AddComponent<NovBuilder>();
        builder.Scenario = pivot.transform;
        SceneBuilder.Prefabs(builder, "ModelPrefabs");
        res.ModelPlayer = builder;
        var turner = view.AddComponent<ModelCamera>();
        turner.thisTrans = pivot.transform;
        turner.CameraTrans = new GameObject("ModelCamera").transform;
        turner.thisCamera = turner.CameraTrans.gameObject.AddComponent<Camera>();
        turner.thisEdge = (RectTransform)view.transform;
        turner.thisCanvas = view.AddComponent<RawImage>();
        turner.SetZ(10);

        res.PictureQuestion = Icon("PictureQuestion", 1);
        res.SoundIcon = Icon("SoundIcon");
        res.SoundQuestion = Icon("SoundQuestion", 1);
        res.MovieIcon = Icon("MovieIcon");
        res.MovieQuestion = Icon("MovieQuestion", 1);
        res.ModelIcon = Icon("ModelIcon");
        res.ModelQuestion = Icon("ModelQuestion", 1);
    }

    static Button Find(GameObject panel, string name) => panel.transform.Find(name).GetComponent<Button>();

    /// <summary>A list entry: a clickable row of the given height with the entry component.</summary>
    static T Entry<T>(string name, Transform parent, float height) where T : Component
    {
        var go = SceneBuilder.Box(name, parent, 0, 0, 400, height);
        go.AddComponent<RawImage>();
        go.AddComponent<Button>();
        return go.AddComponent<T>();
    }

    static Text Name(GameObject entry, float x)
    {
        var t = SceneBuilder.Box("FilenameText", entry.transform, x, 5, 250, 30).AddComponent<Text>();
        t.raycastTarget = false;
        return t;
    }

    /// <summary>The entry's tick box, which DelResCom reads.</summary>
    static Toggle Tick(GameObject entry)
    {
        var box = SceneBuilder.Box("Selector", entry.transform, 370, 5, 25, 25);
        box.AddComponent<Image>();
        return box.AddComponent<Toggle>();
    }

    /// <summary>An icon: the "?" ones 1x1, the others 2x2, so that show tells them apart.</summary>
    static Texture2D Icon(string name, int size = 2) => new Texture2D(size, size) { name = name };
}
