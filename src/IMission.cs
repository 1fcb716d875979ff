/// <summary>
/// A job the player can take: a freight MissionSlot or a passenger PasMission.
/// </summary>
public interface IMission
{
    /// <summary>
    /// Coins paid when the job is completed.
    /// </summary>
    int GetProfit();

    /// <summary>
    /// Coins taken when the job is cancelled.
    /// </summary>
    int GetPenalty();
}
