using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A horizontal ScrollRect that also scrolls while a left or right button is held, and stops at
/// either end. Runs on real time, since panels keep the game paused.
/// </summary>
public class HorizontalButtScrollRect : ScrollRect
{
    /// <summary>
    /// Normalized positions per second.
    /// </summary>
    public float buttonScrollSpeed = 1f;

    float direction;

    public void LeftButtonDown()
    {
        direction = -1f;
    }

    public void RightButtonDown()
    {
        direction = 1f;
    }

    public void ButtonUp()
    {
        direction = 0f;
    }

    void Update()
    {
        if (direction == 0f)
        {
            return;
        }
        horizontalNormalizedPosition = Mathf.Clamp01(horizontalNormalizedPosition + direction * buttonScrollSpeed * Time.unscaledDeltaTime);
        if (horizontalNormalizedPosition == 0f || horizontalNormalizedPosition == 1f)
        {
            direction = 0f;
        }
    }
}
