using UnityEngine;

/// <summary>
/// A message for the HUD, sent with HUDEvents.SendNotification.
/// </summary>
[System.Serializable]
public class NotificationObject
{
    public enum NotificationType
    {
        SPEED
    }

    public string text;
    public NotificationType type;
    /// <summary>
    /// When the message was sent (Time.time).
    /// </summary>
    public float time;
    /// <summary>
    /// The component that sent the message.
    /// </summary>
    public MonoBehaviour objectInstance;
}
