/*
 * Wraps a Unity AudioSource as a script control, exposing playback position as Value and volume on
 * a 0–100 scale. Two flags keep apart a pause by the user and a pause of the whole program.
 * Resuming the program unpauses the sound only if the user had not paused it, and Play clears both
 * flags.
 */
using UnityEngine;
using UnityEngine.UI;
using December;
using System.Dynamic;

public class SoundControl : ControlBase
{
    public AudioClip Content
    {
        get
        {
            return Player.clip;
        }
        set
        {
            Player.clip = value;
        }
    }
    public override Number64 Value
    {
        get
        {
            return Player.clip != null
                ? Player.time
                : 0;
        }
        set
        {
            if (Player.clip != null)
            {
                // Position is in seconds and clamped to the clip, so 12.5 on a 10-second clip
                // seeks to 10; it is ignored when there is no clip.
                Player.time = Mathf.Clamp((float)value, 0, Player.clip.length);
            }
        }
    }
    public float Volume
    {
        get
        {
            // AudioSource volume runs 0 to 1, so 0.5 reads as 50 and setting 80 stores 0.8.
            return Player.volume * 100;
        }
        set
        {
            Player.volume = value / 100;
        }
    }
    public float Length
    {
        get
        {
            return Player.clip != null ? Player.clip.length : 0;
        }
    }
    public bool IsPlaying
    {
        get { return Player.isPlaying; }
    }
    public void Play()
    {
        // UnPause continues from the paused position, where Play would start the clip over.
        if(IsPauseByUser || IsPauseBySystem)
        {
            Player.UnPause();
        }
        else if (!Player.isPlaying)
        {
            Player.Play();
        }
        IsPauseBySystem = false;
        IsPauseByUser = false;
    }
    public bool IsLoop
    {
        get
        {
            return Player.loop;
        }
        set
        {
            Player.loop = value;
        }
    }
    public void Pause()
    {
        Player.Pause();
        IsPauseByUser = true;
    }
    public override void OnProgramPause()
    {
        Player.Pause();
        IsPauseBySystem = true;
    }
    public override void OnProgramPlay()
    {
        IsPauseBySystem = false;
        // A user pause survives a program pause and resume; only Play lifts it.
        if (!IsPauseByUser)
        {
            Player.UnPause();
        }
    }
    public AudioSource Player;
    public bool IsPauseByUser = false;
    public bool IsPauseBySystem = false;
}
