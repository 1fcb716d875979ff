/*
 * Holds a table of weather effects, each with weighted transitions to other effects, and draws the
 * next effect from it. Awake rescales each entry's transition weights to sum to 1, which the
 * cumulative draw in DrawNewEffect relies on. DrawNewEffect finds the entry for the current
 * effect, draws one of its transitions, then adjusts the pick using
 * WeatherManager.IsWeatherStillRelevant and the effect's canLoop flag. When no pick is made it
 * falls back to GetRandomRelevantEffect, which walks the table from a random start, and
 * GetRandomEffect does the same walk but only skips null effects.
 */
using Random = UnityEngine.Random;
using System.Collections.Generic;
using UnityEngine;

namespace Weather
{
    public class WeatherSource : MonoBehaviour
    {
        #region Variables

        public int sourceId;
        /// <summary>
        /// List of effects with it's chances of occuring
        /// </summary>
        public AvailableWeather[] weather;

        public WeatherEffect.FogSettings defaultFogSettingsDay;
        public WeatherEffect.FogSettings defaultFogSettingsNight;
        public WeatherEffect.LightSettings lightSettings;

        /// <summary>
        /// One table entry: an effect plus the effects it may change into, with their weights.
        /// </summary>
        [System.Serializable]
        public struct AvailableWeather
        {
            public WeatherEffect effect;
            [Tooltip("What weather effect can we tranition to. To prevent going from sunny day to massive storm in matter of seconds")]
            public WeatherTransition[] transition;
        }

        /// <summary>
        /// Candidate next effect; chance is a relative weight until Awake normalizes the array.
        /// </summary>
        [System.Serializable]
        public struct WeatherTransition
        {
            public WeatherEffect effect;
            public float chance;
        }
        #endregion

        #region Awake
        void Awake()
        {
            //Normalize transition chances
            for (int i = 0; i < weather.Length; i++)
            {
                // Entries without a transition array are skipped, as NormalizeChances reads its
                // Length.
                if (weather[i].transition != null)
                {
                    NormalizeChances(ref weather[i].transition);
                }
            }
        }

        #endregion

        /// <summary>
        /// Divides each chance by the array total, e.g. weights 2, 1, 1 become 0.5, 0.25, 0.25. A
        /// zero total leaves the weights unchanged instead of dividing by zero.
        /// </summary>
        public static void NormalizeChances(ref WeatherSource.WeatherTransition[] weatherArr)
        {
            float total = 0;
            for (int i = 0; i < weatherArr.Length; i++)
            {
                total += weatherArr[i].chance;
            }
            if (total != 0)
                for (int i = 0; i < weatherArr.Length; i++)
                {
                    weatherArr[i].chance /= total;
                }
        }

        /// <summary>
        /// Based on current effect, try to return a new random effect based on available transitions.
        /// If no effect can be transitioned to, a random relevant effect will be returned.
        /// </summary>
        /// <param name="currentEffect"></param>
        /// <returns></returns>
        public WeatherEffect DrawNewEffect(WeatherEffect currentEffect)
        {
            // A null current effect goes straight to a random relevant effect.
            if (currentEffect != null)
                for (int i = 0; i < weather.Length; i++)
                {
                    if (weather[i].effect == currentEffect)
                    {
                        // Cumulative draw: the random value loses each chance it passes until one
                        // chance covers the remainder. With chances 0.5, 0.3, 0.2 and random 0.7,
                        // index 0 fails, leaving 0.2, and index 1 wins because 0.3 >= 0.2.
                        float random = Random.value;
                        for (int j = 0; j < weather[i].transition.Length; j++)
                        {
                            if (weather[i].transition[j].chance >= random)
                            {
                                // When the drawn effect is no longer relevant, from the third
                                // transition on the next transition, wrapping to the start, is
                                // returned without a relevance check. For the first two
                                // transitions a random relevant effect is returned instead.
                                if (!WeatherManager.IsWeatherStillRelevant(weather[i].transition[j].effect))
                                {
                                    if (j > 1)
                                    {
                                        int nextIndex = (j + 1) % weather[i].transition.Length;
                                        return weather[i].transition[nextIndex].effect;
                                    }
                                    return GetRandomRelevantEffect();
                                }

                                // Drawing the current effect again when it cannot loop moves to
                                // the next transition, wrapping. With a single transition the
                                // repeat is returned anyway.
                                if (currentEffect == weather[i].transition[j].effect && !currentEffect.canLoop)
                                {
                                    if (weather[i].transition.Length > 1)
                                    {
                                        int nextIndex = (j + 1) % weather[i].transition.Length;
                                        return weather[i].transition[nextIndex].effect;
                                    }
                                }

                                return weather[i].transition[j].effect;
                            }
                            random -= weather[i].transition[j].chance;
                        }
                    }
                }
            // Reached when currentEffect is null or not in the table, or when no chance covered
            // the draw.
            return GetRandomRelevantEffect();
        }
        /// <summary>
        /// Pick a random weather effect that is still relevant.
        /// If it is not, its first relevant transition will be picked instead
        /// </summary>
        /// <returns></returns>
        public WeatherEffect GetRandomRelevantEffect()
        {
            int next = 0;
            int count = weather.Length;
            int failCounter = 0;
            // Starts at a random entry and walks forward with wrap-around through at most
            // weather.Length entries. Each entry yields its own effect if relevant, otherwise its
            // first relevant transition.
            next = Random.Range(0, weather.Length);

            while (true)
            {
                if (!WeatherManager.IsWeatherStillRelevant(weather[next].effect))
                {
                    for (int i = 0; i < weather[next].transition.Length; i++)
                    {
                        if (WeatherManager.IsWeatherStillRelevant(weather[next].transition[i].effect))
                        {
                            return weather[next].transition[i].effect;
                        }
                    }
                }
                else
                {
                    return weather[next].effect;
                }
                next = (next + 1) % weather.Length;
                failCounter++;
                if (failCounter >= count)
                    break;
            }
            // Null when no visited entry or transition is relevant.
            return null;
        }

        /// <summary>
        /// Get any random weather effect
        /// </summary>
        /// <returns></returns>
        public WeatherEffect GetRandomEffect()
        {
            int count = weather.Length;
            int failCounter = 0;
            // Same walk as GetRandomRelevantEffect, but an entry with a null effect yields its
            // first non-null transition.
            int next = Random.Range(0, weather.Length);
            WeatherEffect effect = null;
            while (true)
            {
                effect = weather[next].effect;
                if (effect == null)
                {
                    for (int i = 0; i < weather[next].transition.Length; i++)
                    {
                        effect = weather[next].transition[i].effect;
                        if (effect != null)
                        {
                            return effect;
                        }
                    }
                }
                else
                {
                    return weather[next].effect;
                }

                next = (next + 1) % weather.Length;
                failCounter++;
                if (failCounter >= count)
                    break;
            }
            // Null when every effect and transition effect in the table is null.
            return null;
        }



    }


}
