/*
 * GetWidth reads the laid-out rect, while the setters write sizeDelta. These agree only when the
 * anchors coincide; with stretched anchors, sizeDelta is an offset from the anchor span, so
 * SetWidth(100) then GetWidth need not return 100.
 */
using UnityEngine;

/// <summary>
/// Size helpers for RectTransforms whose anchors do not stretch.
/// </summary>
public static class RectTransformExtensions
{
    public static float GetWidth(this RectTransform rectTransform)
    {
        return rectTransform.rect.width;
    }

    public static void SetWidth(this RectTransform rectTransform, float width)
    {
        // Only the x component changes; the height in sizeDelta.y is kept.
        rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
    }

    public static void SetHeight(this RectTransform rectTransform, float height)
    {
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
    }
}
