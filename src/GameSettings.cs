using UnityEngine;

/// <summary>
/// The player's settings, kept in PlayerPrefs: sound and music volume (0..1, default 1), units
/// (metrics 0 = km and km/h, the default; 1 = miles and mph) and the graphics defaults.
/// </summary>
public class GameSettings
{
    public delegate void GameSettingsChangedAction();
    /// <summary>
    /// Raised after any setting has changed.
    /// </summary>
    public static event GameSettingsChangedAction OnGameSettingsChanged;

    const string soundKey = "SoundVolume";
    const string musicKey = "MusicVolume";
    const string metricsKey = "Metrics";
    const string graphicsQualityKey = "GraphicsQuality";
    const int defaultGraphicsQuality = 1;
    const float msToKmh = 3.6f;
    const float msToMph = 2.23693632f;

    static GameSettings instance;

    public static GameSettings GetInstance()
    {
        if (instance == null)
        {
            instance = new GameSettings();
        }
        return instance;
    }

    /// <summary>
    /// Stores the default graphics quality level.
    /// </summary>
    public void SetDefaultGraphicSettings()
    {
        PlayerPrefs.SetInt(graphicsQualityKey, defaultGraphicsQuality);
    }

    public float GetSoundValue()
    {
        return PlayerPrefs.HasKey(soundKey) ? PlayerPrefs.GetFloat(soundKey) : 1f;
    }

    public void SetSoundValue(float value)
    {
        PlayerPrefs.SetFloat(soundKey, value);
        Changed();
    }

    public float GetMusicValue()
    {
        return PlayerPrefs.HasKey(musicKey) ? PlayerPrefs.GetFloat(musicKey) : 1f;
    }

    public void SetMusicValue(float value)
    {
        PlayerPrefs.SetFloat(musicKey, value);
        Changed();
    }

    /// <summary>
    /// 0 = kilometres, 1 = miles.
    /// </summary>
    public int GetMetrics()
    {
        return PlayerPrefs.HasKey(metricsKey) ? PlayerPrefs.GetInt(metricsKey) : 0;
    }

    /// <summary>
    /// The game has no units control; the host or a test picks the units here.
    /// </summary>
    public void SetMetrics(int metrics)
    {
        PlayerPrefs.SetInt(metricsKey, metrics);
        Changed();
    }

    /// <summary>
    /// "km" or "miles", following GetMetrics.
    /// </summary>
    public string GetUnits()
    {
        return GetMetrics() == 0 ? "km" : "miles";
    }

    /// <summary>
    /// Factor from m/s (the game's speeds and speed limits) to the displayed unit: 3.6 for km/h,
    /// or 2.237 for mph.
    /// </summary>
    public float GetSpeedFactor()
    {
        return GetMetrics() == 0 ? msToKmh : msToMph;
    }

    void Changed()
    {
        if (OnGameSettingsChanged != null)
        {
            OnGameSettingsChanged();
        }
    }
}
