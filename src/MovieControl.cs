/*
 * Video control wrapping a VideoPlayer that renders into a RenderTexture shown on a RawImage.
 * Start subscribes to prepareCompleted, whose handler sizes the render texture to the video and
 * queues the script's ready subroutines. Two flags separate pauses requested by the script from
 * pauses caused by the program pausing, so resuming the program restarts playback only when the
 * user had not paused it.
 */
using System.Collections.Generic;
using System.Linq;
using December;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class MovieControl : ControlBase
{
    public VideoPlayer Player;
    public string Content { get { return Player.url; } set { Player.url = value; } }
    /// <summary>
    /// Scripts use 0 to 100 while track 0's direct audio volume uses 0 to 1, so setting 50 stores
    /// 0.5.
    /// </summary>
    public float Volume { get { return Player.GetDirectAudioVolume(0) * 100; } set { Player.SetDirectAudioVolume(0, value / 100f); } }
    public float Length
    {
        get { return Player.isPrepared ? (float)Player.length : 0; }
    }
    public override Number64 Value
    {
        get { return Player.isPrepared ? Player.time : 0; }
        // Seeks only once prepared, clamped to the clip: setting 90 on a 60-second clip seeks to
        // 60.
        set { if (Player.isPrepared) { Player.time = Mathf.Clamp((float)value, 0, (float)Player.length); } }
    }
    public override Color Color { get { return Scene.color; } set { Scene.color = value; } }
    public bool IsPlaying
    {
        get { return Player.isPlaying; }
    }
    /// <summary>
    /// Starts the player only if a pause flag was set and the player is prepared and not playing;
    /// both flags are cleared either way.
    /// </summary>
    public void Play()
    {
        if (IsPauseByUser || IsPauseBySystem)
        {
            if (!Player.isPlaying && Player.isPrepared) { Player.Play(); }
        }
        IsPauseBySystem = false; IsPauseByUser = false;
    }
    public bool IsLoop { get { return Player.isLooping; } set { Player.isLooping = value; } }
    public void Pause() { if (Player.isPrepared) { Player.Pause(); } IsPauseByUser = true; }
    public override void OnProgramPause() { if (Player.isPrepared) { Player.Pause(); } IsPauseBySystem = true; }
    public override void OnProgramPlay()
    {
        IsPauseBySystem = false;
        if (!IsPauseByUser&&Player.isPrepared)
        {
            Player.Play();
        }
    }
    public List<string> MovieReadyEvent = new List<string>();
    public void SetReadyEvent(string subname)
    {
        if (!MovieReadyEvent.Contains(subname))
        {
            MovieReadyEvent.Add(subname);
        }
    }
    public RawImage Scene;
    public RenderTexture Target;
    private void Player_prepareCompleted(VideoPlayer source)
    {
        if (Target != null)
        {
            // A texture of the wrong size is destroyed and replaced, so a reused Target always
            // matches the new video's pixel dimensions.
            if (Target.width != Player.width || Target.height != Player.height)
            {
                Destroy(Target);
                Target = null;
            }
        }
        if (Target == null)
        {
            Target = new RenderTexture((int)Player.width, (int)Player.height, 24);
        }
        Player.targetTexture = Target;
        Scene.texture = Target;
        string thisKeyword = Name + "_Ready";
        if (!thisInterpreter.TriggeredEvents.ContainsKey(thisKeyword))
        {
            foreach (string event_ in MovieReadyEvent)
            {
                thisInterpreter.TaskIndices.Add(new CallThreadInfo(thisInterpreter.RunTime, thisInterpreter.AllEntries[event_], new List<IMemory> { new MString(Name) }, keyword: thisKeyword));
            }
            thisInterpreter.TriggeredEvents.Add(thisKeyword, 0);
        }
    }
    public bool IsPauseByUser;
    public bool IsPauseBySystem;
    private void Start()
    {
        Player.prepareCompleted += Player_prepareCompleted;
    }
}
