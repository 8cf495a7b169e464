using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes an InputField's width to its text: CharWidth per narrow character, twice that per wide
/// (CJK) character, plus Padding, never below MinWidth.
/// </summary>
public class InputContentFitter : MonoBehaviour
{
    public float MinWidth = 40f;
    public float CharWidth = 8f;
    public float Padding = 10f;

    public void CalculateLayoutInputHorizontal()
    {
        int units = 0;
        foreach (char c in GetComponent<InputField>().text)
            units += c < 128 ? 1 : 2;
        var rt = transform as RectTransform;
        rt.sizeDelta = new Vector2(Mathf.Max(MinWidth, units * CharWidth + Padding), rt.sizeDelta.y);
    }
}
