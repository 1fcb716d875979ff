using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The turntable's HUD button: shown while the table reports a stopped loco wholly on it and not
/// turning; a click turns the table.
/// </summary>
public class TurntablePanel : MonoBehaviour
{
    public Button turnButton;
    PoorTurntable turntable;

    void OnEnable()
    {
        HUDEvents.OnTurntableStateChanged += StateChanged;
        HUDEvents.OnTurntableExit += StateChanged;
    }

    void OnDisable()
    {
        HUDEvents.OnTurntableStateChanged -= StateChanged;
        HUDEvents.OnTurntableExit -= StateChanged;
    }

    void StateChanged(PoorTurntable table)
    {
        turntable = table;
        turnButton.gameObject.SetActive(table.squadInside && table.trainIsStopped && !table.rotating);
    }

    public void Turn()
    {
        turnButton.gameObject.SetActive(false);
        turntable.RotateMePleaseRight();
    }
}
