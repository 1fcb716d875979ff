using UnityEngine;

/// <summary>
/// Helpers for lists built from prefabs.
/// </summary>
public static class UIUtils
{
    /// <summary>
    /// Destroys every child; they go at the end of the frame.
    /// </summary>
    public static void ClearContainer(RectTransform container)
    {
        for (int i = container.childCount - 1; i >= 0; i--)
        {
            Object.Destroy(container.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Adds a copy of the prefab as the container's last child, at scale one and local position zero.
    /// </summary>
    public static RectTransform InstantiateItem(RectTransform prefab, RectTransform container)
    {
        RectTransform item = Object.Instantiate(prefab);
        item.SetParent(container);
        item.localScale = Vector3.one;
        item.localPosition = Vector3.zero;
        return item;
    }
}
