/*
 * On start, requests every scene from build index start to end inclusive, additively and
 * asynchronously, all in the same frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestMapLoader : MonoBehaviour
{
    public int start = 10;
    public int end = 2488;

    void Start()
    {
        for (int i = start; i <= end; i++)
        {
            SceneManager.LoadSceneAsync(i, LoadSceneMode.Additive);
        }
    }
}
