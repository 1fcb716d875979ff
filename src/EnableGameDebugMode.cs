/*
 * Toggles a debug panel on and off, starting from whatever active state it has at Awake.
 */
using UnityEngine;

public class EnableGameDebugMode : MonoBehaviour
{
    public GameObject debugPanel;
    public bool currentState;

    void Awake()
    {
        currentState = debugPanel.activeSelf;
    }


    public void EnableDebugMode()
    {
        currentState = !currentState;
        debugPanel.SetActive(currentState);
    }
}
