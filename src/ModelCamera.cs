/*
 * Renders a camera into a texture sized to thisEdge and shows it in thisCanvas, while turning
 * thisTrans 10 degrees per second about its Y axis.
 */
using UnityEngine;
using UnityEngine.UI;
public class ModelCamera : MonoBehaviour
{
    public Transform CameraTrans;
    public Transform thisTrans;
    public Camera thisCamera;
    public RenderTexture thisTarget;
    public RectTransform thisEdge;
    public RawImage thisCanvas;

    /// <summary>
    /// SetZ(5) puts the camera at local z -5 and the far plane at 10, so the view reaches as far
    /// past the centre as the camera sits in front of it.
    /// </summary>
    public void SetZ(float Z)
    {
        CameraTrans.localPosition = new Vector3(0, 0, -Z);
        thisCamera.farClipPlane= Z*2;
    }

    void Start()
    {
       
        thisTarget = new RenderTexture((int)thisEdge.rect.width,(int)thisEdge.rect.height, 24);
        thisCamera.targetTexture = thisTarget;
        thisCanvas.texture = thisTarget;
    }

    void OnDestroy()
    {
        // The render texture made in Start goes with the camera.
        Destroy(thisTarget);
    }

    void Update()
    {
        thisTrans.localEulerAngles += new Vector3(0, Time.deltaTime * 10, 0);
    }
}
