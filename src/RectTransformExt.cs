/*
 * Extension methods that put a RectTransform's pivot and both anchors at the same point on its
 * left edge, either at the middle or at the top.
 */
using UnityEngine;

public static class RectTransformExt {

    public static void SetAnchorToCenterLeft (this RectTransform rt) {
        rt.pivot = new Vector2(0f, 0.5f);
        rt.anchorMin = new Vector2(0, 0.5f);
        rt.anchorMax = new Vector2(0, 0.5f);
    }

    public static void SetAnchorToTopLeft (this RectTransform rt) {
        rt.pivot = new Vector2(0f, 1f);
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(0f, 1f);
    }
}
