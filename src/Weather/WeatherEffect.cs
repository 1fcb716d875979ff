using UnityEngine;

namespace Weather
{
    /// <summary>
    /// One weather effect that a WeatherSource can draw.
    /// </summary>
    public class WeatherEffect : ScriptableObject
    {
        /// <summary>
        /// Whether the effect may follow itself; a non-looping effect that draws itself moves on.
        /// </summary>
        public bool canLoop;

        [System.Serializable]
        public class FogSettings
        {
        }

        [System.Serializable]
        public class LightSettings
        {
        }
    }
}
