/// <summary>
/// The profile's counters. coins and gems are fields because payments change them by ref.
/// </summary>
[System.Serializable]
public class ProfileData
{
    public int coins;
    public int gems;
    public int perkPoints;
    public int playerExperience;
    /// <summary>
    /// Playtime in realtime seconds, also the clock of wagon unlock times.
    /// </summary>
    public int realtimeSeconds;
    public SemaforState.Signal currentSemaforSignal;
}
