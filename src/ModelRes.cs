/*
 * One entry in a list of model files. SetModel fills the names only when the file exists and
 * ignores any exception. A click in selection mode hands the short name to the Model held in
 * SelectFor; otherwise the full path goes to the model player.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class ModelRes : MonoBehaviour
{
    public Text FilenameText;
    public string ShortName;
    public string FullName;
    public Toggle Selector;
    public void SetModel(string filename)
    {
        try
        {
            if (System.IO.File.Exists(filename)){
                ShortName = System.IO.Path.GetFileName(filename);
                FullName = filename;
                FilenameText.text = ShortName;
            }
        }
        catch (System.Exception)
        {

        }

    }
    public void OnModelClick()
    {
        if (DragManager.myResManager.ShortSelect)
        {
            var shortName = new December.MString(ShortName);
            DragManager.myResManager.HideSelect();
            // SelectFor must be a Model here, or model is null.
            var model = (DragManager.myResManager.SelectFor as Model);
            model.OnLoad(shortName);
        }
        else
            DragManager.myResManager.SetModelPlayer(FullName);
    }
}
