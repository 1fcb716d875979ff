// Stand-in for the Unity engine (UnityEngine): ScriptableObject (data assets). Not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>A data asset not attached to a GameObject.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }
    }
}
