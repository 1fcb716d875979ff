// Stand-in for the Unity engine (UnityEngine): base object, identity, Instantiate/Destroy/Find. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

// IsNotSerialized / TypeAttributes.Serializable read the [NonSerialized] / [Serializable] markers (Unity's rules).
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns. A destroyed object compares equal to null.</summary>
    public class Object
    {
        static int s_NextId;

        /// <summary>
        /// IDs here count up from 1 in creation order, so they are always positive; Unity gives
        /// objects created at runtime negative IDs, so code run against this stub should not rely
        /// on the sign of an ID.
        /// </summary>
        internal int m_InstanceID = ++s_NextId;
        internal string m_Name = "";
        internal bool destroyed;

        /// <summary>The object's name (for components: the GameObject's name).</summary>
        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value;
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        static bool IsNull(Object o)
        {
            return o is null || o.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn)
            {
                return xn && yn;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o is null && other != null)
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Clone(original, parent, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, false, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        static Object Clone(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcGo = original as GameObject;
            if (srcGo is null && original is Component comp)
            {
                srcGo = comp.gameObject;
            }
            if (srcGo is null)
            {
                // ScriptableObject and other plain assets: a shallow copy.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_InstanceID = ++s_NextId;
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(srcGo, null, true, map);
            clone.m_Name = srcGo.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CopySerializedFields(src, pair.Value, src.GetType(), map, 0);
                }
            }

            Transform t = clone.transform, st = srcGo.transform;
            if (!(parent is null))
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (hasPose)
            {
                t.position = pos;
                t.rotation = rot;
            }
            else if (parent is null || worldSpace)
            {
                t.position = st.position;
                t.rotation = st.rotation;
            }
            clone.m_ActiveSelf = srcGo.m_ActiveSelf;
            if (!clone.isAsset && clone.activeInHierarchy)
            {
                Engine.ActivateTree(clone);
            }
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, bool isRoot, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_Name, src.transform is RectTransform);
            go.m_ActiveSelf = !isRoot && src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.transform.CopyLocalFrom(src.transform);
            if (!(parent is null))
            {
                go.transform.m_Parent = parent;
                parent.m_Children.Add(go.transform);
            }
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (nc is Behaviour nb)
                {
                    nb.m_Enabled = ((Behaviour)c).m_Enabled;
                }
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                CloneTree(child.gameObject, go.transform, false, map);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_SerializedFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Fields Unity would serialize: public or [SerializeField], instance, writable, not [NonSerialized].</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_SerializedFields.TryGetValue(type, out FieldInfo[] result))
            {
                return result;
            }
            var list = new List<FieldInfo>();
            var seen = new HashSet<string>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    // Only the first field met with a given name is kept, which is the most
                    // derived one because the loop walks up from type; Unity instead reports an
                    // error when the same field name is serialized twice in a class hierarchy.
                    if (seen.Add(f.Name))
                    {
                        list.Add(f);
                    }
                }
            }
            result = list.ToArray();
            s_SerializedFields[type] = result;
            return result;
        }

        static void CopySerializedFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string)
            {
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out Object m) ? m : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10)
            {
                return v;
            }
            if (v is Array arr)
            {
                if (arr.Rank != 1)
                {
                    // An array of rank two or more goes back unchanged, so the clone and the
                    // original share it; Unity does not serialize such arrays and leaves the
                    // clone's field at its own initial value.
                    return v;
                }
                Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    na.SetValue(CloneValue(arr.GetValue(i), map, depth + 1), i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in src)
                {
                    nl.Add(CloneValue(e, map, depth + 1));
                }
                return nl;
            }
            bool serializable = (t.Attributes & TypeAttributes.Serializable) != 0 && t.Namespace != "UnityEngine";
            // A value of a class without [Serializable], a UnityEngine type or a delegate is
            // returned as is, so a public field holding it ends up shared by clone and original;
            // Unity does not copy such fields and leaves the clone's initial value instead.
            if (!serializable || typeof(Delegate).IsAssignableFrom(t))
            {
                return v;
            }
            object copy;
            try
            {
                copy = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            }
            CopySerializedFields(v, copy, t, map, depth + 1);
            return copy;
        }

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>Destroys the object after t seconds of scaled time (at the end of that frame).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go is null && target is Component c)
            {
                go = c.gameObject;
            }
            if (!(go is null))
            {
                // The root of the target's hierarchy is always marked, even when target sits lower
                // in it; Unity warns in that case, because DontDestroyOnLoad is only meant for
                // root GameObjects or components on them.
                go.transform.root.gameObject.m_DontDestroy = true;
            }
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.SceneObjectsOfType(type))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Engine.SceneObjectsOfType(typeof(T)))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(Engine.SceneObjectsOfType(type)).ToArray();
        }
    }
}
