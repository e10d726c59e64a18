// Stand-in for Unity's UnityEngine.GameObject: a named, tagged, layered holder of components with a
// Transform, active state propagated to its children, component lookup, Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal bool activeFlag = true;
        internal bool inWorld;
        internal bool isAsset;
        internal bool keepOnLoad;
        private string tagValue = "Untagged";
        private int layerValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            transformRef = new Transform();
            transformRef.go = this;
            this.components.Add(transformRef);
            if (register)
            {
                EngineLoop.Adopt(this);
            }
        }

        public Transform transform
        {
            get { return transformRef; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return tagValue; }
            // Any non-empty string is accepted as a tag in this stub, and null or empty becomes
            // "Untagged"; Unity instead throws a UnityException when the tag is not defined in the
            // Tag Manager.
            set { tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public int layer
        {
            get { return layerValue; }
            // This stub stores any int, unlike Unity, which only accepts layers 0 to 31 and logs
            // an error for values outside that range.
            set { layerValue = value; }
        }

        public bool activeSelf
        {
            get { return activeFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !inWorld || !activeFlag)
                {
                    return false;
                }
                Transform p = transformRef.parentRef;
                return p == null ? !isAsset : p.go.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value || isDestroyed)
            {
                return;
            }
            activeFlag = value;
            EngineLoop.RefreshHierarchy(this);
        }

        public bool CompareTag(string tag)
        {
            // This stub does a plain string comparison, so an undefined tag simply gives false;
            // Unity logs an error when asked to compare against a tag that is not defined.
            return tagValue == tag;
        }

        // ---- Components ----

        internal static Component CreateComponent(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("AddComponent asking for invalid type " + type);
            }
            return (Component)Cloner.NewInstance(type);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transformRef))
                {
                    return transformRef;
                }
                return ReplaceTransform(componentType);
            }
            foreach (object attribute in componentType.GetCustomAttributes(true))
            {
                if (attribute.GetType().Name != "RequireComponent")
                {
                    continue;
                }
                foreach (FieldInfo f in attribute.GetType().GetFields())
                {
                    if (f.GetValue(attribute) is Type required && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component c = CreateComponent(componentType);
            c.go = this;
            components.Add(c);
            if (inWorld)
            {
                EngineLoop.RegisterComponent(c);
                if (c is MonoBehaviour mb)
                {
                    EngineLoop.Refresh(mb);
                }
            }
            return c;
        }

        /// <summary>Swaps the Transform for a RectTransform (or back), keeping values and children.</summary>
        internal Transform ReplaceTransform(Type type)
        {
            Transform old = transformRef;
            Transform t = (Transform)CreateComponent(type);
            t.go = this;
            t.CopyLocal(old);
            t.parentRef = old.parentRef;
            if (old.parentRef != null)
            {
                List<Transform> siblings = old.parentRef.children;
                siblings[siblings.IndexOf(old)] = t;
            }
            foreach (Transform child in old.children)
            {
                child.parentRef = t;
                t.children.Add(child);
            }
            old.children.Clear();
            old.isDestroyed = true;
            components[components.IndexOf(old)] = t;
            transformRef = t;
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found && IsAlive(c))
                {
                    return found;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && IsAlive(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(this, list, false, false);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && IsAlive(c))
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (Component c in GetComponentsInChildren<Component>(includeInactive))
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(this, list, true, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                if (includeInactive || t.go.activeInHierarchy)
                {
                    T found = t.go.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                if (includeInactive || t.go.activeInHierarchy)
                {
                    Collect(t.go, list, false, true);
                }
            }
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> list, bool recurse, bool includeInactive)
        {
            if (recurse && !includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (c is T found && IsAlive(c))
                {
                    list.Add(found);
                }
            }
            if (recurse)
            {
                foreach (Transform child in go.transformRef.children)
                {
                    Collect(child.go, list, true, includeInactive);
                }
            }
        }

        // ---- Messages ----

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Messages.SendToObject(this, methodName, value, true) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
            {
                received |= Messages.Send(mb, methodName, parameter == null ? Messages.NoArgs : new[] { parameter });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.objects.ToArray())
            {
                if (go.name != parts[0] || !go.activeInHierarchy || (name.StartsWith("/") && go.transform.parent != null))
                {
                    continue;
                }
                if (parts.Length == 1)
                {
                    return go;
                }
                Transform found = go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        /// <summary>
        /// An undefined tag yields an empty array in this stub, and FindWithTag and
        /// FindGameObjectWithTag then give null; Unity throws a UnityException for a tag that is
        /// not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in EngineLoop.objects.ToArray())
            {
                if (go.tagValue == tag && go.activeInHierarchy)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }
    }
}
