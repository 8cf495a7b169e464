using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MovieRes : MonoBehaviour
{
    public Text FilenameText;
    public string ShortName;
    public string FullName;
    public Toggle Selector;
    public MovieRes()
    {

    }
    /// <summary>
    /// A missing file leaves the fields and the label unchanged, and any exception is swallowed.
    /// </summary>
    public void SetMovie(string filename)
    {
        try
        {
            if (System.IO.File.Exists(filename))
            {
                ShortName = System.IO.Path.GetFileName(filename);
                FullName = filename;
                FilenameText.text = ShortName;
            }
        }
        catch (System.Exception)
        {

        }

    }
    /// <summary>
    /// In selection mode, the short name is passed to the Movie that requested it; otherwise the
    /// full path is sent to the player. SelectFor must be a Movie, or movie will be null.
    /// </summary>
    public void OnMovieClick()
    {
        if (DragManager.myResManager.ShortSelect)
        {
            var shortName = new December.MString(ShortName);
            DragManager.myResManager.HideSelect();
            var movie = (DragManager.myResManager.SelectFor as Movie);
            movie.OnLoad(shortName);
        }
        else
            DragManager.myResManager.SetMoviePlayer(FullName);
    }
}
