using UnityEngine;

/// <summary>
/// Facebook sign-in. The SDK is not part of this build, so Init only logs.
/// </summary>
public class FacebookManager
{
    static FacebookManager _instance;

    public static FacebookManager GetInstance()
    {
        if (_instance == null)
            _instance = new FacebookManager();
        return _instance;
    }

    public void Init()
    {
        Debug.Log("FacebookManager Init: no Facebook SDK");
    }
}
