/// <summary>
/// LeanTween settings shared by the mission-complete animations.
/// </summary>
public static class LTDescrExtensions
{
    /// <summary>
    /// Starts after delay, runs linearly and on real time, so it plays while the panel keeps the
    /// game paused.
    /// </summary>
    public static LTDescr MGMissionCompleteSettings(this LTDescr descr, float delay)
    {
        return descr.setDelay(delay).setEase(LeanTweenType.linear).setUseEstimatedTime(true);
    }
}
