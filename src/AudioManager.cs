using UnityEngine;

/// <summary>
/// Plays the UI sounds. instance stays null in scenes without one, and nothing is played there.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    void Awake()
    {
        instance = this;
    }

    public static void PlayUISound(AudioClip clip)
    {
        if (instance != null)
            instance.GetComponent<AudioSource>().PlayOneShot(clip);
    }
}
