/*
 * Loads the scene named lvlName, replacing open scenes, whenever enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneTest : MonoBehaviour
{
    public string lvlName;

    void OnEnable()
    {
        SceneManager.LoadScene(lvlName);
    }
}
