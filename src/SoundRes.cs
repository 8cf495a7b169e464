/*
 * Shows one sound file in a resource list; a click either hands its name to the control waiting
 * for a selection or plays it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class SoundRes : MonoBehaviour
{
    public Text FilenameText;
    public string ShortName;
    public string FullName;

    public Toggle Selector;

    /// <summary>
    /// A missing file or an exception leaves the fields unchanged.
    /// </summary>
    public void SetSound(string filename)
    {
        try
        {
            if (File.Exists(filename))
            {
                ShortName = Path.GetFileName(filename);
                FullName = filename;
                FilenameText.text = ShortName;
            }
        }
        catch (Exception)
        {
        }
    }

    public void OnSoundClick()
    {
        // In selection mode only the short file name, not the full path, is passed to the
        // selecting Sound control.
        if (DragManager.myResManager.ShortSelect == true)
        {
            December.MString str = new December.MString(ShortName);
            DragManager.myResManager.HideSelect();
            (DragManager.myResManager.SelectFor as Sound).OnLoad(str);
        }
        else
        {
            DragManager.myResManager.SetSoundPlayer(FullName);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
