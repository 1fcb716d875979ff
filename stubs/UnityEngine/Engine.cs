// Stand-in for the Unity engine (UnityEngine): object registry, life cycle and frame loop; the host's handle. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host's handle on the stand-in engine: reset, frame stepping, prefabs, scene roots.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static bool inFrame;
        static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();

        public static int frameCount
        {
            get { return Time.frameCount; }
        }

        /// <summary>Disables the running game (OnDisable only), then forgets every object, scenes, prefabs, time, input, PlayerPrefs cache, physics and tweens.</summary>
        public static void Reset()
        {
            // As when the player quits: enabled scripts get OnDisable, so they leave the static
            // events they joined (errors there are not reported).
            bool logEnabled = Debug.logEnabled;
            Debug.logEnabled = false;
            // Only OnDisable is sent here, while Unity, when quitting, also calls
            // OnApplicationQuit before it and OnDestroy after it.
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.enableCalled && !mb.destroyed)
                {
                    mb.enableCalled = false;
                    MethodInfo m = FindMessage(mb.GetType(), "OnDisable");
                    try
                    {
                        m?.Invoke(mb, null);
                    }
                    catch (TargetInvocationException)
                    {
                    }
                }
            }
            Debug.logEnabled = logEnabled;
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            s_DestroyQueue.Clear();
            Coroutine.all.Clear();
            Invoker.Reset();
            SceneManager.Reset();
            Resources.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Application.quitRequested = false;
            inFrame = false;
            editMode = false;
            Physics.Reset();
            SystemInfo.unsupportedRenderTextureFormats.Clear();
            Camera.all.Clear();
            LeanTween.Reset();
            AppStoreStandIn.AppStore.Reset();
        }

        /// <summary>One frame of dt seconds (scaled by Time.timeScale for game time).</summary>
        public static void Step(float dt)
        {
            inFrame = true;
            try
            {
                Time.BeginFrame(dt);
                Input.BeginFrame();
                RunStarts();
                while (Time.fixedDeltaTime > 0f && Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-6)
                {
                    Time.fixedTimeD += Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    RunMessage("FixedUpdate");
                    Physics.Simulate();
                    Coroutine.RunPhase(1);
                    Time.inFixedStep = false;
                }
                RunStarts();
                RunMessage("Update");
                Coroutine.RunPhase(0);
                Invoker.Run();
                LeanTween.Update();
                RunMessage("LateUpdate");
                Coroutine.RunPhase(2);
                ProcessDestroyQueue();
                SceneManager.ProcessPending();
            }
            finally
            {
                Time.inFixedStep = false;
                inFrame = false;
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
        }

        public static void RunFrames(int n, float dt = 0.02f)
        {
            for (int i = 0; i < n; i++)
            {
                Step(dt);
            }
        }

        /// <summary>Steps frames of dt until the given seconds have passed (ceil(seconds / dt) frames).</summary>
        public static void RunSeconds(float seconds, float dt = 0.02f)
        {
            RunFrames((int)Math.Ceiling(seconds / (double)dt - 1e-4), dt);
        }

        /// <summary>A new prefab asset: no life cycle, not found by Find*, survives scene loads; Instantiate it.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.m_AssetRoot = true;
            return go;
        }

        /// <summary>Root GameObjects of the scene (DontDestroyOnLoad ones included), in creation order.</summary>
        public static GameObject[] RootObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (!go.destroyed && go.transform.m_Parent is null && !go.m_AssetRoot)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }

        /// <summary>Whether any component of go is of the type (checked before the costlier activity tests).</summary>
        static bool HasComponentOfType(GameObject go, Type type)
        {
            List<Component> components = go.components;
            for (int k = 0; k < components.Count; k++)
            {
                if (type.IsInstanceOfType(components[k]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>GameObjects (type GameObject) or components of a type on live, active scene objects.</summary>
        internal static IEnumerable<Object> SceneObjectsOfType(Type type)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject go = objects[i];
                if (go.destroyed || (type != typeof(GameObject) && !HasComponentOfType(go, type)) || !go.activeInHierarchy || go.isAsset)
                {
                    continue;
                }
                if (type == typeof(GameObject))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // ---- life cycle ----

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || !mb.awoken || mb.destroyed || !mb.m_Enabled || !mb.gameObject.activeInHierarchy || mb.gameObject.isAsset)
                    {
                        continue;
                    }
                    mb.started = true;
                    any = true;
                    MethodInfo m = FindMessage(mb.GetType(), "Start");
                    if (m != null && Call(mb, m, null) is IEnumerator routine && !mb.destroyed)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        static void RunMessage(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started || mb.destroyed || !mb.m_Enabled || !mb.gameObject.activeInHierarchy || DestroyDue(mb))
                {
                    continue;
                }
                MethodInfo m = FindMessage(mb.GetType(), message);
                if (m != null)
                {
                    Call(mb, m, null);
                }
            }
        }

        static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMessage(mb.GetType(), message);
            if (m != null)
            {
                Call(mb, m, null);
            }
        }

        /// <summary>
        /// Host: while true, scripts are not awoken or enabled (except [ExecuteInEditMode] ones),
        /// as in the editor outside play mode, e.g. while an editor tool generates objects.
        /// </summary>
        public static bool editMode;

        /// <summary>Host: leaves edit mode; the scripts of the active objects awake and enable, as when play starts.</summary>
        public static void EndEditMode()
        {
            editMode = false;
            foreach (GameObject root in RootObjects())
            {
                ActivateTree(root);
            }
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (editMode && !mb.GetType().IsDefined(typeof(ExecuteInEditMode), true))
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy || mb.gameObject.isAsset)
            {
                return;
            }
            if (mb.m_Enabled && !mb.enableCalled)
            {
                mb.enableCalled = true;
                Send(mb, "OnEnable");
            }
            else if (!mb.m_Enabled && mb.enableCalled)
            {
                mb.enableCalled = false;
                Send(mb, "OnDisable");
            }
        }

        /// <summary>The GameObject became active in the hierarchy: Awake (first time) and OnEnable down its subtree.</summary>
        internal static void ActivateTree(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    AwakeAndEnable(mb);
                    if (!go.activeInHierarchy)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf)
                {
                    ActivateTree(child.gameObject);
                }
            }
        }

        /// <summary>The GameObject became inactive: OnDisable down its subtree, its coroutines stop.</summary>
        internal static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    mb.StopAllCoroutines();
                    if (mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        Send(mb, "OnDisable");
                    }
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DeactivateTree(child.gameObject);
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object o, float t)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, double>(o, Time.timeD + t));
        }

        /// <summary>A script whose Destroy (without delay) is pending gets no more update messages.</summary>
        static bool DestroyDue(MonoBehaviour mb)
        {
            foreach (KeyValuePair<Object, double> entry in s_DestroyQueue)
            {
                if ((ReferenceEquals(entry.Key, mb) || ReferenceEquals(entry.Key, mb.gameObject)) && entry.Value <= Time.timeD + 1e-5)
                {
                    return true;
                }
            }
            return false;
        }

        static void ProcessDestroyQueue()
        {
            while (true)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_DestroyQueue.Count; i++)
                {
                    if (s_DestroyQueue[i].Value <= Time.timeD + 1e-5)
                    {
                        due.Add(s_DestroyQueue[i].Key);
                        s_DestroyQueue.RemoveAt(i--);
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (Object o in due)
                {
                    DestroyNow(o);
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            GameObject owner = o as GameObject ?? (o as Component)?.gameObject;
            if (!(owner is null) && owner.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (o is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (o is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + o.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        Send(mb, "OnDisable");
                    }
                    if (mb.awoken)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
                c.gameObject.components.Remove(c);
                MarkDestroyed(c);
            }
            else
            {
                // Any other Object, such as a ScriptableObject, is only flagged here, while Unity
                // also sends a ScriptableObject OnDisable and OnDestroy when it is destroyed.
                o.destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            var tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        Send(mb, "OnDisable");
                    }
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
            }
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                {
                    MarkDestroyed(c);
                }
            }
            Transform parent = go.transform.m_Parent;
            if (!(parent is null))
            {
                parent.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
        }

        static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.m_Children)
            {
                CollectTree(child.gameObject, tree);
            }
        }

        static void MarkDestroyed(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                Invoker.Cancel(mb, null);
            }
        }

        // ---- messages by name ----

        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Type, string), List<MethodInfo>> s_Methods = new Dictionary<(Type, string), List<MethodInfo>>();

        /// <summary>A parameterless message method of a script (any access, most derived first).</summary>
        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (!s_Messages.TryGetValue((type, name), out MethodInfo found))
            {
                foreach (MethodInfo m in Methods(type, name))
                {
                    if (m.GetParameters().Length == 0)
                    {
                        found = m;
                        break;
                    }
                }
                s_Messages[(type, name)] = found;
            }
            return found;
        }

        /// <summary>A method by name taking the value (one parameter) or nothing.</summary>
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            MethodInfo none = null;
            foreach (MethodInfo m in Methods(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value))
                {
                    return m;
                }
                if (ps.Length == 0 && none == null)
                {
                    none = m;
                }
            }
            return none;
        }

        static List<MethodInfo> Methods(Type type, string name)
        {
            if (!s_Methods.TryGetValue((type, name), out List<MethodInfo> list))
            {
                list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition)
                        {
                            list.Add(m);
                        }
                    }
                }
                s_Methods[(type, name)] = list;
            }
            return list;
        }

        /// <summary>Calls a script method; an exception is logged (as Unity does) and the frame goes on.</summary>
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
