/*
 * Turns a UI button into a lights toggle: clicks ask HUDEvents to switch the lights, and the
 * button's graphic is recoloured when the lights-state event reports a change or a player train
 * spawns.
 */
using Jalnovio;
using UnityEngine;
using UnityEngine.UI;

public class LightsButton : MonoBehaviour
{
    public Button lightsButton;
    private readonly Color activeState = new Color(1f, 1f, 1f, 1f);

    private readonly Color inactiveState = new Color(1f, 0.7411765f, 0.1882353f, 1f);

    public void Awake()
    {
        lightsButton.onClick.AddListener(delegate ()
        {
            HUDEvents.Instance.LightsSwitch();
        });
    }

    /// <summary>
    /// Subscriptions are added here and removed in OnDisable, so a disabled button no longer
    /// recolours.
    /// </summary>
    void OnEnable()
    {
        HUDEvents.OnLightsStateChanged += LightsStateChanged;
        TrainEvents.OnPlayerTrainSpawn += ResetLightsColor;
    }

    void OnDisable()
    {
        HUDEvents.OnLightsStateChanged -= LightsStateChanged;
        TrainEvents.OnPlayerTrainSpawn -= ResetLightsColor;
    }

    void LightsStateChanged(bool state)
    {
        if (state)
        {
            lightsButton.targetGraphic.color = activeState;
        }
        else
        {
            lightsButton.targetGraphic.color = inactiveState;
        }
    }

    public void ResetLightsColor(TrainSquad ts)
    {
        lightsButton.targetGraphic.color = activeState;
    }
}
