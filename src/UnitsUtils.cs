using UnityEngine;

public static class UnitsUtils
{
    /// <summary>
    /// 100 km is 62.1371 miles.
    /// </summary>
    public static float Km_to_Miles(float km)
    {
        return km * 0.621371f;
    }

    /// <summary>
    /// Rounded to whole miles, for display: 120 km/h gives 75.
    /// </summary>
    public static int Km_to_Miles(int km)
    {
        return Mathf.RoundToInt(Km_to_Miles((float)km));
    }
}
