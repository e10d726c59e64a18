// Stand-in for Unity's UnityEngine.Object: the base of every engine object, with Unity's null rules
// (a destroyed object equals null and tests false), instance ids, Instantiate (deep clone of a
// GameObject hierarchy with references inside it remapped), delayed Destroy and the Find helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // the [Serializable] / [NonSerialized] flags are read as Unity reads them

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = ++nextInstanceId;
        private string objectName = "";
        internal bool isDestroyed;

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName()
        {
            return objectName;
        }

        internal virtual void SetObjectName(string value)
        {
            objectName = value ?? "";
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.isDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = IsAlive(a), aliveB = IsAlive(b);
            if (!aliveA || !aliveB)
            {
                return aliveA == aliveB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, default(Vector3), default(Quaternion), false);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, default(Vector3), default(Quaternion), false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, false, default(Vector3), default(Quaternion), instantiateInWorldSpace);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, position, rotation, true);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, position, rotation, true);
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

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyNow(obj);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void DestroyObject(Object obj, float t)
        {
            Destroy(obj, t);
        }

        /// <summary>Keeps the target's root GameObject (and all below it) when a scene is loaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsAlive(go))
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        /// <summary>Host helper: turns a root GameObject into a prefab template outside every scene
        /// (no messages, not found by Find*, only cloned by Instantiate).</summary>
        public static void MarkAsAsset(GameObject go)
        {
            if (!IsAlive(go))
            {
                return;
            }
            go.transform.SetParent(null, false);
            go.isAsset = true;
            EngineLoop.RefreshHierarchy(go);
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type, true);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] all = FindObjectsOfType(typeof(T));
            T[] result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return FindObjectsOfType(type, false);
        }

        private static Object[] FindObjectsOfType(Type type, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in EngineLoop.objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && IsAlive(c))
                    {
                        found.Add(c);
                    }
                }
                if (firstOnly && found.Count > 0)
                {
                    break;
                }
            }
            return found.ToArray();
        }
    }

    /// <summary>Deep copy of a GameObject hierarchy, as Unity's Instantiate does.</summary>
    internal static class Cloner
    {
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly HashSet<Type> engineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform)
        };

        public static Object Clone(Object original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation, bool worldPositionStays)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // A plain asset (sprite, clip, text...): a field-by-field copy.
                Object copy = (Object)NewInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component src)
                {
                    CopyFields(src, pair.Value, map, false);
                }
            }
            root.name = source.name + "(Clone)";
            Transform t = root.transform;
            if (hasPose)
            {
                t.localPosition = position;
                t.localRotation = rotation;
            }
            if (parent != null)
            {
                t.SetParentRaw(parent, worldPositionStays);
            }
            EngineLoop.Adopt(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name, false);
            dst.activeFlag = src.activeFlag;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            foreach (Component c in src.components)
            {
                if (!Object.IsAlive(c))
                {
                    continue;
                }
                if (c is Transform st)
                {
                    Transform dt = dst.transform;
                    if (st.GetType() != dt.GetType())
                    {
                        dt = dst.ReplaceTransform(st.GetType());
                    }
                    dt.CopyLocal(st);
                    map[st] = dt;
                    continue;
                }
                Component dc = GameObject.CreateComponent(c.GetType());
                dc.go = dst;
                if (c is Behaviour sb)
                {
                    ((Behaviour)dc).enabledFlag = sb.enabledFlag;
                }
                dst.components.Add(dc);
                map[c] = dc;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.parentRef = dst.transform;
                dst.transform.children.Add(cc.transform);
            }
            return dst;
        }

        internal static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        private static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Readonly fields pass this filter and are written by SetValue, so a clone
                        // here takes their values from the original; Unity's serializer skips
                        // readonly fields, so in a Unity clone they keep their initial values.
                        if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                return fieldCache[type] = list.ToArray();
            }
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, bool plain)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object value = plain ? f.GetValue(src) : CopyValue(f.GetValue(src), map);
                if (value != Skip)
                {
                    f.SetValue(dst, value);
                }
            }
        }

        /// <summary>Engine objects inside the clone are remapped, others kept; lists, arrays and
        /// [Serializable] plain objects are copied; fields of delegate type (events) and of other
        /// classes are not copied (the clone keeps its own initial value, as Unity does with
        /// unserialized fields).</summary>
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object uo)
            {
                return map.TryGetValue(uo, out object mapped) ? mapped : uo;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (value is Delegate del)
            {
                // A listener kept in a serialized list (e.g. a button's onClick, set on a prefab) is
                // copied, aimed at the clone when its target is inside the cloned hierarchy.
                Delegate result = null;
                // Any delegate found in a copied list or object is copied here, whatever added it;
                // Unity's Instantiate carries over only a UnityEvent's persistent listeners, not
                // those added at run time with AddListener, and does not serialize plain C#
                // delegates at all.
                foreach (Delegate single in del.GetInvocationList())
                {
                    Delegate copy = single.Target is Object target && map.TryGetValue(target, out object mappedTarget)
                        ? Delegate.CreateDelegate(single.GetType(), mappedTarget, single.Method)
                        : single;
                    result = Delegate.Combine(result, copy);
                }
                return result;
            }
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            if (value is Array array && t.GetArrayRank() == 1)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    object e = CopyValue(array.GetValue(i), map);
                    copy.SetValue(e == Skip ? null : e, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object e in (IList)value)
                {
                    object c = CopyValue(e, map);
                    if (c != Skip)
                    {
                        copy.Add(c);
                    }
                }
                return copy;
            }
            bool serializable = (t.Attributes & TypeAttributes.Serializable) != 0
                && (t.Namespace == null || !t.Namespace.StartsWith("System"));
            if (t.IsValueType)
            {
                // A struct without [Serializable] is copied whole here, as a boxed value. Unity
                // does not serialize a custom struct that lacks [Serializable], so a public field
                // of such a type keeps its initial value in a Unity clone.
                if (!serializable)
                {
                    return value;
                }
                object boxed = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, boxed, map, false);
                return boxed;
            }
            if (!serializable)
            {
                return Skip;
            }
            object obj = NewInstance(t);
            map[value] = obj;
            CopyFields(value, obj, map, false);
            return obj;
        }
    }
}
