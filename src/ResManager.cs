using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using December;

/// <summary>
/// Resources of a program: the player unpacks its .res files (static side); the editor's resource
/// browser picks a picture, sound, movie or model for a block and previews them (instance side).
/// A .res file: Int32 count; per entry a name (BinaryWriter string), a 16-byte MD5 of the data and an
/// Int64 length; then the entries' data in the same order (the header layout ResFile.Deploy reads).
/// </summary>
public class ResManager : MonoBehaviour
{
    public static UnityEvent<string> UnpackComplete = new UnityEvent<string>();
    public static UnityEvent<float> UnpackReport = new UnityEvent<float>();

    public Texture ModelIcon;
    public Texture ModelQuestion;
    public Texture MovieIcon;
    public Texture MovieQuestion;
    public Texture PictureQuestion;
    public Texture SoundIcon;
    public Texture SoundQuestion;

    /// <summary>The block waiting for a choice while ShortSelect is on.</summary>
    public DragExpression SelectFor;
    public bool ShortSelect;
    public ResStateEnum SelectState;

    public AudioSource SoundPlayer;
    public VideoPlayer MoviePlayer;
    public NovBuilder ModelPlayer;

    /// <summary>The browser's parts: the toolbar button that opens it, its buttons, the path of a file to add, the list.</summary>
    public Button ResCom, ExitResCom, MyResCom, SharedResCom, PictureResCom, SoundResCom, MovieResCom, ModelResCom, AddResCom, DelResCom;
    public InputField ResPathInput;
    public Text ResFolderText;
    public RectTransform ResContent;
    /// <summary>List entry templates (inactive).</summary>
    public PictureRes SrcPictureRes;
    public SoundRes SrcSoundRes;
    public MovieRes SrcMovieRes;
    public ModelRes SrcModelRes;
    readonly List<GameObject> items = new List<GameObject>();

    void Awake()
    {
        DragManager.myResManager = this;
    }

    /// <summary>
    /// Wires the buttons and hides the browser until ResCom or a block opens it (a frame later, so that the other
    /// scripts find its buttons at their Start).
    /// </summary>
    void Start()
    {
        ResCom.onClick.AddListener(() => { SelectState &= ResStateEnum.Shared; SelectState |= ResStateEnum.Picture; ShowRes(); });
        ExitResCom.onClick.AddListener(HideSelect);
        MyResCom.onClick.AddListener(() => { SelectState &= ResStateEnum.Any; Refresh(); });
        SharedResCom.onClick.AddListener(() => { SelectState |= ResStateEnum.Shared; Refresh(); });
        PictureResCom.onClick.AddListener(() => ShowKind(ResStateEnum.Picture));
        SoundResCom.onClick.AddListener(() => ShowKind(ResStateEnum.Sound));
        MovieResCom.onClick.AddListener(() => ShowKind(ResStateEnum.Movie));
        ModelResCom.onClick.AddListener(() => ShowKind(ResStateEnum.Model));
        AddResCom.onClick.AddListener(AddRes);
        DelResCom.onClick.AddListener(DelRes);
        StartCoroutine(HideLater());
    }

    IEnumerator HideLater()
    {
        yield return null;
        if (!ShortSelect) gameObject.SetActive(false);
    }

    /// <summary>The folder shown: the program's own resources, or the shared ones.</summary>
    string Folder => (SelectState & ResStateEnum.Shared) != 0 ? DragManager.SharedPath(DragManager.myFilename) : DragManager.PrivatePath(DragManager.myFilename);

    /// <summary>The kind of a file by its extension (0 for none of the four).</summary>
    static ResStateEnum KindOf(string file)
    {
        switch (Path.GetExtension(file).ToLower())
        {
            case ".png": case ".jpg": case ".jpeg": return ResStateEnum.Picture;
            case ".wav": case ".mp3": return ResStateEnum.Sound;
            case ".mp4": return ResStateEnum.Movie;
            case ".nvm": return ResStateEnum.Model;
            default: return 0;
        }
    }

    void ShowRes()
    {
        ShortSelect = false;
        gameObject.SetActive(true);
        Refresh();
    }

    void ShowKind(ResStateEnum kind)
    {
        SelectState = (SelectState & ResStateEnum.Shared) | kind;
        Refresh();
    }

    /// <summary>Lists the files of the current kind in the current folder, one entry each.</summary>
    public void Refresh()
    {
        foreach (GameObject go in items) Destroy(go);
        items.Clear();
        if (DragManager.myFilename == null)
        {
            ResFolderText.text = "请先保存程序。";
            return;
        }
        string folder = Folder;
        ResFolderText.text = ((SelectState & ResStateEnum.Shared) != 0 ? "共享资源：" : "我的资源：") + folder;
        if (!Directory.Exists(folder)) return;
        ResStateEnum kind = SelectState & ResStateEnum.Any;
        foreach (string f in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
        {
            if (KindOf(f) != kind) continue;
            GameObject go;
            if (kind == ResStateEnum.Picture)
            {
                var r = Instantiate(SrcPictureRes, ResContent);
                r.SetPicture(f);
                r.GetComponent<Button>().onClick.AddListener(r.OnPictureClick);
                go = r.gameObject;
            }
            else if (kind == ResStateEnum.Sound)
            {
                var r = Instantiate(SrcSoundRes, ResContent);
                r.SetSound(f);
                r.GetComponent<Button>().onClick.AddListener(r.OnSoundClick);
                go = r.gameObject;
            }
            else if (kind == ResStateEnum.Movie)
            {
                var r = Instantiate(SrcMovieRes, ResContent);
                r.SetMovie(f);
                r.GetComponent<Button>().onClick.AddListener(r.OnMovieClick);
                go = r.gameObject;
            }
            else
            {
                var r = Instantiate(SrcModelRes, ResContent);
                r.SetModel(f);
                r.GetComponent<Button>().onClick.AddListener(r.OnModelClick);
                go = r.gameObject;
            }
            go.name = "Res_" + Path.GetFileName(f);
            go.SetActive(true);
            var rt = (RectTransform)go.transform;
            rt.anchoredPosition = new Vector2(0, -items.Count * rt.sizeDelta.y);
            items.Add(go);
        }
        ResContent.sizeDelta = new Vector2(ResContent.sizeDelta.x, items.Count * 100);
    }

    /// <summary>Copies the file named in ResPathInput into the current folder when it is of the current kind.</summary>
    void AddRes()
    {
        string f = ResPathInput.text;
        if (DragManager.myFilename == null || !File.Exists(f) || KindOf(f) != (SelectState & ResStateEnum.Any)) return;
        Directory.CreateDirectory(Folder);
        File.Copy(f, Folder + "\\" + Path.GetFileName(f), true);
        Refresh();
    }

    /// <summary>Deletes the files whose entries are ticked.</summary>
    void DelRes()
    {
        foreach (GameObject go in items)
            if (go.GetComponentInChildren<Toggle>().isOn)
                File.Delete(Folder + "\\" + go.name.Substring(4));
        Refresh();
    }

    /// <summary>
    /// Empties each folder and unpacks its .res into it (a missing .res is skipped), reports progress 0..1 and ends
    /// with UnpackComplete: an empty text, or the error.
    /// </summary>
    public static IEnumerator UnpackAsync(string resFile, string sharedResFile, string privatePath, string sharedPath)
    {
        string[] files = { resFile, sharedResFile };
        string[] dirs = { privatePath, sharedPath };
        string error = "";
        for (int f = 0; f < files.Length && error.Length == 0; f++)
        {
            try { if (Directory.Exists(dirs[f])) Directory.Delete(dirs[f], true); Directory.CreateDirectory(dirs[f]); }
            catch (Exception e) { error = dirs[f] + "：" + e.Message; continue; }
            if (!File.Exists(files[f])) continue;
            BinaryReader reader = null;
            var entries = new List<(string, long)>();
            try
            {
                reader = new BinaryReader(File.OpenRead(files[f]));
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string name = reader.ReadString();
                    reader.ReadBytes(16);
                    entries.Add((name, reader.ReadInt64()));
                }
            }
            catch (Exception e) { error = files[f] + "：" + e.Message; }
            for (int i = 0; i < entries.Count && error.Length == 0; i++)
            {
                try
                {
                    var data = reader.ReadBytes((int)entries[i].Item2);
                    if (data.Length < entries[i].Item2) throw new EndOfStreamException();
                    File.WriteAllBytes(dirs[f] + "\\" + entries[i].Item1, data);
                }
                catch (Exception e) { error = files[f] + "：" + e.Message; }
                UnpackReport.Invoke((f + (i + 1f) / entries.Count) / files.Length);
                yield return null;
            }
            reader?.Close();
        }
        UnpackReport.Invoke(1f);
        UnpackComplete.Invoke(error);
    }

    public void OnSelectPicture(Picture requester) { OpenSelect(requester, ResStateEnum.Picture); }
    public void OnSelectSound(Sound requester) { OpenSelect(requester, ResStateEnum.Sound); }
    public void OnSelectMovie(Movie requester) { OpenSelect(requester, ResStateEnum.Movie); }
    public void OnSelectModel(Model requester) { OpenSelect(requester, ResStateEnum.Model); }

    void OpenSelect(DragExpression requester, ResStateEnum state)
    {
        SelectFor = requester;
        SelectState = (SelectState & ResStateEnum.Shared) | state;
        ShortSelect = true;
        gameObject.SetActive(true);
        Refresh();
    }

    /// <summary>Leaves select mode and hides the browser; SelectFor stays for the caller to read.</summary>
    public void HideSelect()
    {
        ShortSelect = false;
        gameObject.SetActive(false);
    }

    public void SetSoundPlayer(string fullName)
    {
        SoundPlayer.clip = Path.GetExtension(fullName) == ".mp3" ? MP3Loader.FromMp3File(fullName) : MP3Loader.FromWavFile(fullName);
        SoundPlayer.Play();
    }

    public void SetMoviePlayer(string fullName)
    {
        MoviePlayer.url = fullName;
        MoviePlayer.Play();
    }

    public void SetModelPlayer(string fullName)
    {
        ModelPlayer.Clear();
        foreach (Transform t in ModelPlayer.Scenario) Destroy(t.gameObject);
        ModelPlayer.CreateModel(fullName);
    }
}
