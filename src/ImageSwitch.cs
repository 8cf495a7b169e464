using UnityEngine;
using UnityEngine.UI;

public class ImageSwitch : MonoBehaviour
{
    public Image thisImage;
    public Sprite[] AllStprites;
    /// <summary>
    /// Index must be within AllStprites, otherwise the array access throws.
    /// </summary>
    public void SwitchSprite(int Index)
    {
        thisImage.sprite = AllStprites[Index];
    }
    // Start is called before the first frame update
    void Start()
    {
        // Falls back to the Image on the same object when none was assigned in the inspector.
        if (thisImage == null)
        {
            thisImage = GetComponent<Image>();
        }
    }


}
