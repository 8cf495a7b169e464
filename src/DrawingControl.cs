/*
 * Holds a GameObject and a RawImage reference; it has no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrawingControl : MonoBehaviour
{
    public GameObject Graphics;
    public RawImage Canvas;
}
