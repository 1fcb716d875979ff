// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes built in code by the host. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A scene load (or other engine job) in progress; yield it to wait for it.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        /// <summary>
        /// This flag is never read here, so a load finishes even when it is false, unlike Unity,
        /// which holds the load at 0.9 progress until it is set to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>A scene of the build (registered by the host).</summary>
    public struct Scene
    {
        readonly string m_Name;
        readonly int m_BuildIndex;

        internal Scene(string name, int buildIndex)
        {
            m_Name = name;
            m_BuildIndex = buildIndex;
        }

        public string name
        {
            get { return m_Name ?? ""; }
        }

        public int buildIndex
        {
            get { return m_BuildIndex; }
        }

        public bool isLoaded
        {
            get { return m_Name != null; }
        }

        public bool IsValid()
        {
            return m_Name != null;
        }

        /// <summary>The scene's root objects (DontDestroyOnLoad ones excluded).</summary>
        public GameObject[] GetRootGameObjects()
        {
            // Every engine root except DontDestroyOnLoad ones is returned, whatever scene built
            // it, so objects from additively loaded scenes show up for every Scene value, unlike
            // Unity, which returns only that scene's roots.
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.RootObjects())
            {
                if (!go.m_DontDestroy)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }
    }

    /// <summary>Scene loading. A load requested during a frame happens at its end, otherwise at once.</summary>
    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(int, LoadSceneMode, AsyncOperation)>();
        static Scene s_Active;
        static bool s_Processing;

        /// <summary>Raised after a scene's objects are built.</summary>
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host: registers a scene; its build index is the registration order; build creates its objects.</summary>
        public static void RegisterScene(string name, Action build)
        {
            s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static int sceneCountInBuildSettings
        {
            get { return s_Scenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return s_Active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            LoadSceneAsync(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            LoadSceneAsync(sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = s_Scenes.FindIndex(s => s.Key == sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return LoadSceneAsync(index, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Scenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add((sceneBuildIndex, mode, op));
            if (!Engine.inFrame)
            {
                ProcessPending();
            }
            return op;
        }

        /// <summary>Carries out the requested loads (Engine.Step calls it at the end of the frame).</summary>
        internal static void ProcessPending()
        {
            if (s_Processing)
            {
                return;
            }
            s_Processing = true;
            try
            {
                while (s_Pending.Count > 0)
                {
                    var (index, mode, op) = s_Pending[0];
                    s_Pending.RemoveAt(0);
                    if (mode == LoadSceneMode.Single || !s_Active.isLoaded)
                    {
                        foreach (GameObject go in Engine.RootObjects())
                        {
                            if (mode == LoadSceneMode.Single && !go.m_DontDestroy)
                            {
                                Engine.DestroyNow(go);
                            }
                        }
                        s_Active = new Scene(s_Scenes[index].Key, index);
                    }
                    try
                    {
                        s_Scenes[index].Value?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    op.isDone = true;
                    sceneLoaded?.Invoke(new Scene(s_Scenes[index].Key, index), mode);
                }
            }
            finally
            {
                s_Processing = false;
            }
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Active = default(Scene);
            s_Processing = false;
            sceneLoaded = null;
        }
    }
}
