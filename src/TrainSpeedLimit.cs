/*
 * Holds the train's speed limit, derived from the semaphore signal stored in the current profile,
 * and announces each recalculation through the speed-limit-changed event. The constructor stores
 * the starting signal and computes the limit at once. Once OnEnable has subscribed, passing a
 * semaphore replaces the stored signal with that semaphore's open signal. This happens only on the
 * primary side, or after a reverse-switch click has armed double-side mode, which that pass then
 * disarms.
 */
using UnityEngine;

/// <summary>
/// Class that signal and train speedLimit
/// </summary>
[System.Serializable]
public class TrainSpeedLimit
{
    /// <summary>
    /// Current signal that we should reach
    /// </summary>
    SemaforState.Signal currentSemaforSignal 
    { 
        // The signal is kept in the profile data rather than in this object, so it follows the
        // current profile.
        get { return Jalnovio.Singleton<GameController>.Instance.currentProfile.profileData.currentSemaforSignal; }
        set { Jalnovio.Singleton<GameController>.Instance.currentProfile.profileData.currentSemaforSignal = value; }
    }

    /// <summary>
    /// Max speed for train
    /// </summary>
    public float CurrentSpeedLimit;

    /// <summary>
    /// Double side semaf checkin mode on screen switch click 
    /// </summary>
    bool DoubleSideCheckin = false;

    public TrainSpeedLimit(SemaforState.Signal inSemaforSignal)
    {
        currentSemaforSignal = inSemaforSignal;
        recalcNewSpeedLimit();
    }

    void doubleSideCheckinModeOn(bool value = true)
    {
        DoubleSideCheckin = true;
    }

    void doubleSideCheckinModeOff()
    {
        DoubleSideCheckin = false;
    }

    void recalcNewSpeedLimit(SemaforState semafor, bool primarySide)
    {
        if (primarySide || DoubleSideCheckin)
        {
            doubleSideCheckinModeOff();
            currentSemaforSignal = semafor.signalOpen;
            recalcNewSpeedLimit();
        }
    }

    void recalcNewSpeedLimit()
    {
        // RailwayClass.GetSpeed maps the signal to a limit, and the event is raised even when the
        // value is unchanged.
        CurrentSpeedLimit = RailwayClass.GetSpeed(currentSemaforSignal);
        Jalnovio.Singleton<TrainEvents>.Instance.SpeedLimitChanged(CurrentSpeedLimit);
    }

    public void OnEnable()
    {
        RailwayEvents.OnSemaforPassing += recalcNewSpeedLimit;
        HUDEvents.OnReverseSwitchClick += doubleSideCheckinModeOn;
        TrainEvents.OnIsSpeedLimitChanged += recalcNewSpeedLimit;
        recalcNewSpeedLimit();
    }

    public void OnDisable()
    {
        RailwayEvents.OnSemaforPassing -= recalcNewSpeedLimit;
        HUDEvents.OnReverseSwitchClick -= doubleSideCheckinModeOn;
        TrainEvents.OnIsSpeedLimitChanged -= recalcNewSpeedLimit;
    }
}
