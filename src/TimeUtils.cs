using Jalnovio;
using UnityEngine;

/// <summary>
/// Time formatting, and the game clock: one component in the game scene raises
/// GameEvents.TimeChanged once per second of game time, which is the tick fuel is burned on, and
/// counts down the time left of the loaded freight jobs.
/// </summary>
public class TimeUtils : MonoBehaviour
{
    float timer;

    /// <summary>
    /// Scaled time, so a paused game does not tick and a faster one ticks more often.
    /// </summary>
    void Update()
    {
        timer += Time.deltaTime;
        while (timer >= 1f)
        {
            timer -= 1f;
            // CurrentMissions is made when the first freight job is taken.
            if (Singleton<GameController>.Instance.currentProfile.CurrentMissions != null)
            {
                foreach (MissionSlot mission in Singleton<GameController>.Instance.currentProfile.CurrentMissions)
                {
                    if (mission.missionState == MissionSlot.MissionState.TrainLoaded)
                    {
                        mission.missionTimeLeft--;
                    }
                }
            }
            Singleton<GameEvents>.Instance.TimeChanged();
        }
    }

    /// <summary>
    /// Minutes and seconds, e.g. 125 gives "02:05" and -50 gives "-00:50".
    /// </summary>
    public static string FormatTime(int seconds)
    {
        string sign = seconds < 0 ? "-" : "";
        seconds = Mathf.Abs(seconds);
        return sign + (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
    }
}
