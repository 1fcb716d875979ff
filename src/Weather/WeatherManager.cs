namespace Weather
{
    public static class WeatherManager
    {
        /// <summary>
        /// With no time or season rules, any effect that is set is relevant.
        /// </summary>
        public static bool IsWeatherStillRelevant(WeatherEffect effect)
        {
            return effect != null;
        }
    }
}
