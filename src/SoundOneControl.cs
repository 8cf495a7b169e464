using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;
using December;
using System.Dynamic;

public class SoundOneControl : ControlBase
{
    public static int _socid = 0;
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
    public float Volume
    {
        get
        {
            return Player.volume * 100;
        }
        set
        {
            Player.volume = value / 100;
        }
    }
    public bool IsPlaying
    {
        get { return Player.isPlaying; }
    }
    /// <summary>
    /// Volume here is passed straight to the source, on the 0 to 1 scale rather than the 0 to 100
    /// of the property.
    /// </summary>
    public void Play(AudioClip Content, float Volume)
    {
        _socid++;
        // The shared counter gives each one-shot a distinct name for the destroy callback.
        Name = $"_SoundOne_{_socid}";
        Player.clip = Content;
        Player.volume = Volume;
        StartCoroutine(PlayAsync());
    }
    public System.Collections.IEnumerator PlayAsync()
    {
        Player.Play();
        // Waits while the sound plays or is paused with the program: a paused source is not
        // playing but keeps its time, which goes back to 0 when the clip ends.
        while (Player.isPlaying || Player.time > 0) yield return null;
        CallToDestroy(Name);
    }
    public override void OnProgramPause()
    {
        Player.Pause();
    }
    public override void OnProgramPlay()
    {
        Player.UnPause();
    }
    public AudioSource Player;
    public Action<string> CallToDestroy;
}
