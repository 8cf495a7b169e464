/*
 * Shows one shared modal prompt and hands the typed text, wrapped as an MString, to a single
 * waiting callback. Start registers the instance and closes the box, so ShowInput only works after
 * Start has run. ShowInput marks the interpreter busy and replaces any earlier callback.
 */
using December;
using UnityEngine;
using UnityEngine.UI;
public class InputBox : MonoBehaviour
{
    public Text TipText;
    public InputField TextBox;
    public RectTransform TextBoxRect;
    public RectTransform TextRect;
    public RectTransform TipRect;
    public RectTransform ComOKRect;
    public RectTransform BackRect;
    public GameObject BackBox;
    public static InputBox ThisInputBox;
    public static bool IsOpen;
    public static OnInputHandler OnInputFin;
    public delegate void OnInputHandler(IMemory Result);
    public static void ShowInput(string Content,OnInputHandler Method)
    {
        DragManager.myInterpreter.AmBusy=true;
        ThisInputBox.BackBox.SetActive(true);
        ThisInputBox.TipText.text = Content;
        OnInputFin = Method;
        // Cleared so the previous answer is not offered again.
        ThisInputBox.TextBox.text = "";
        IsOpen = true;
    }
    public void OnOKClick()
    {
        var str = new MString(TextBox.text);
        if (OnInputFin !=null)
        {
            OnInputFin(str);
        }
        Close();
    }
    public static void Close()
    {
        // Dropped before hiding, so a later OK without a new ShowInput calls nothing.
        OnInputFin = null;
        ThisInputBox.BackBox.SetActive(false);
        IsOpen =  false;
    }
    // Start is called before the first frame update
    void Start()
    {
        ThisInputBox = this;
        Close();
    }

}
