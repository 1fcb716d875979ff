/*
 * Each lights-switch event turns off every light on this loco. If this loco is the player squad's
 * main loco, the next light in the array then lights, wrapping past the last to all off. The HUD
 * is told true only when the lights end up all off.
 */
using Jalnovio;
using UnityEngine;

public class TrainLights : MonoBehaviour {

    public GameObject[] lights;
    /// <summary>
    /// -1 means no light is lit; the first switch lights index 0.
    /// </summary>
    private int currentLights = -1;
    private HUDEvents HUDEventsInstance;
    public TrainLocomotivePseudoPhysic loco;

    private void Awake() {
        HUDEventsInstance = Singleton<HUDEvents>.Instance;
    }

    private void OnEnable() {
        HUDEvents.OnLightsSwitch += LightsSwitch;
    }

    private void OnDisable() {
        HUDEvents.OnLightsSwitch -= LightsSwitch;
    }

    private void LightsSwitch() {

        foreach (var bannerLight in lights) {
            bannerLight.SetActive(false);
        }

        // Locos other than the player's main loco just go dark.
        if (loco == Singleton<GameController>.Instance.CurrentTrainSquad.GetMainLoco) {
            currentLights += 1;
            if (currentLights > lights.Length - 1) {
                currentLights = -1;
                HUDEventsInstance.LightsStateChanged(true);
            }
            else {
                lights[currentLights].SetActive(true);
                HUDEventsInstance.LightsStateChanged(false);
            }
        }
    }
}
