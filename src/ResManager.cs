using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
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

    void Awake()
    {
        DragManager.myResManager = this;
    }

    /// <summary>
    /// Unpacks each .res into its folder (a missing .res is skipped), reports progress 0..1 and ends
    /// with UnpackComplete: an empty text, or the error.
    /// </summary>
    public static IEnumerator UnpackAsync(string resFile, string sharedResFile, string privatePath, string sharedPath)
    {
        string[] files = { resFile, sharedResFile };
        string[] dirs = { privatePath, sharedPath };
        string error = "";
        for (int f = 0; f < files.Length && error.Length == 0; f++)
        {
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
                Directory.CreateDirectory(dirs[f]);
            }
            catch (Exception e) { error = files[f] + "：" + e.Message; }
            for (int i = 0; i < entries.Count && error.Length == 0; i++)
            {
                try { File.WriteAllBytes(dirs[f] + "\\" + entries[i].Item1, reader.ReadBytes((int)entries[i].Item2)); }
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
        SelectState = state;
        ShortSelect = true;
        gameObject.SetActive(true);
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
        ModelPlayer.CreateModel(fullName);
    }
}
