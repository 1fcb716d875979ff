/*
 * Holds a signal's configured aspect and pushes it to every attached display. SetSignal picks
 * either the signalOpen aspect or Stop from the shared light table, depending on isOpened, stores
 * it and forwards it to each SemaforDisplay in displayers. As a DisplayableObjectOnRailway it
 * reports having a signal and no obstacle, and returns signalOpen whether or not the signal is
 * open.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SemaforState : DisplayableObjectOnRailway
{

    /// <summary>
    /// Order matters, because the integer values index SemaforCompleteLights.LightCompletes.
    /// </summary>
    public enum Signal
    {
        Clear,
        ApproachLimited,
        ApproachMedium,
        ApproachSlow,
        Stop
    }

    public Signal signalOpen;
    public SemaforDisplay.SemaforCompleteLights currentLightComplete;
    public bool isOpened = true;

    public List<SemPosition> semPositions = new List<SemPosition>();
    public List<SemaforDisplay> displayers = new List<SemaforDisplay>();

    /// <summary>
    /// Returns whether the display was in the list; List.Remove drops only its first occurrence.
    /// </summary>
    public bool remove(SemaforDisplay tempDisp)
    {
        if (displayers.Contains(tempDisp))
        {
            displayers.Remove(tempDisp);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Recreates the list if it is null. It does not check for duplicates and always reports
    /// success.
    /// </summary>
    public bool add(SemaforDisplay tempDisp)
    {
        if (displayers == null)
        {
            displayers = new List<SemaforDisplay>();
        }
        displayers.Add(tempDisp);
        return true;
    }
    /// <summary>
    /// Reapplies the stored open state and aspect to all displays.
    /// </summary>
    public void SetSignal()
    {
        SetSignal(isOpened, signalOpen);
    }



    public void SetSignal(bool open, Signal sig)
    {
        // Builds the light table if needed, so this works even before the manager has run Awake.
        SemaforDisplay.SemaforCompleteLights.Initialise();
        isOpened = open;
        // A closed signal shows Stop; an open one shows signalOpen, not the sig argument, which
        // is unused.
        currentLightComplete = isOpened ? SemaforDisplay.SemaforCompleteLights.LightCompletes[(int)signalOpen] : SemaforDisplay.SemaforCompleteLights.LightCompletes[(int)Signal.Stop];
        foreach (SemaforDisplay disp in displayers)
        {
            disp.SetSignal(currentLightComplete);
        }
    }

    public override string GetText()
    {
        return "\t-\tSemafor: " + signalOpen;
    }

    public override GameObject GetGameObject()
    {
        return null;
    }

    public override bool HasSignal()
    {
        return true;
    }

    public override bool HasObstacle()
    {
        return false;
    }

    /// <summary>
    /// Reports signalOpen without consulting isOpened.
    /// </summary>
    public override bool TryGetSignal(out Signal outSignal)
    {
        outSignal = signalOpen;
        return true;
    }

    public override bool TryGetObstacle(out RailwayObstacle outObstacle)
    {
        outObstacle = null;
        return false;
    }

    public override Signal GetSignal()
    {
        return signalOpen;

    }

    public override RailwayObstacle GetObstacle()
    {
        return null;

    }

}
