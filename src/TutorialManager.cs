using Jalnovio;
using UnityEngine;

/// <summary>
/// Finds the tutorial steps (TutorialData assets in Resources) and shows each of them once.
/// </summary>
public static class TutorialManager
{
    /// <summary>
    /// Null when no step has the id.
    /// </summary>
    public static TutorialData GetTutorialData(string id)
    {
        return System.Array.Find(Resources.LoadAll<TutorialData>(""), data => data.id == id);
    }

    public static bool AlreadyDisplayed(string id)
    {
        TutorialData data = GetTutorialData(id);
        return data != null && data.Displayed;
    }

    /// <summary>
    /// Marks the step displayed and announces it through GameEvents.DisplayTutorial. A missing or
    /// already displayed step is ignored.
    /// </summary>
    public static void ShowTutorialPopup(TutorialData data)
    {
        if (data == null || data.Displayed)
            return;
        data.Displayed = true;
        Singleton<GameEvents>.Instance.DisplayTutorial(data);
    }

    public static void ShowTutorialPopup(string id)
    {
        ShowTutorialPopup(GetTutorialData(id));
    }
}
