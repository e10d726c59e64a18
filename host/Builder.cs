using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds scene objects and prefabs in code and fills their serialized fields as a scene would:
/// a field of a game component type gets that component where the scene has one, else a new child
/// object with it; engine components, panels, labels and images are plain new children; art is a
/// blank placeholder. What a field needs beyond that comes from the table in <see cref="Game"/>.
/// </summary>
public static class Builder
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// "Type.field" to what the scene gives that field: a prefab name, a Resources text file, a
    /// component type for a child, an int count for an array, a function of the field's owner that
    /// makes it, or a value.
    /// </summary>
    public static readonly Dictionary<string, object> Table = new Dictionary<string, object>();

    /// <summary>
    /// The table entry for a field that the scene leaves empty (the game fills it at run time).
    /// </summary>
    public static readonly object Empty = new object();

    /// <summary>
    /// The fields whose child, given a component by the table, starts active; the others are
    /// screens and pop-ups that the game opens itself.
    /// </summary>
    public static readonly HashSet<string> Shown = new HashSet<string>();

    /// <summary>
    /// The components that a child made for a component type carries beside it, as its prefab does.
    /// </summary>
    public static readonly Dictionary<Type, Type[]> With = new Dictionary<Type, Type[]>();

    /// <summary>
    /// The prefabs by name: each builder adds its components and children to the template.
    /// </summary>
    public static readonly Dictionary<string, Action<GameObject>> PrefabBuilders = new Dictionary<string, Action<GameObject>>();
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    /// <summary>
    /// The roots of the scene being built, searched for a field's component.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();
    static int sceneViews;

    /// <summary>
    /// A new object with the given components. Scene builders run with messages held, so it wakes
    /// up once its scene is complete.
    /// </summary>
    public static GameObject Make(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        else
        {
            roots.Add(go);
        }
        foreach (Type type in components)
        {
            Component added = go.AddComponent(type);
            if (added is PhotonView view)
            {
                // Scene views get ids below 1000, as PUN gives them.
                view.viewID = ++sceneViews;
            }
        }
        return go;
    }

    /// <summary>
    /// Fills the fields of every root made since the last scene, as the scene file would.
    /// </summary>
    public static void FillScene()
    {
        foreach (GameObject root in roots.ToList())
        {
            Fill(root, 0);
        }
        roots.Clear();
    }

    /// <summary>
    /// The prefab of that name, built once as a template and registered with Resources.
    /// </summary>
    public static GameObject Prefab(string name)
    {
        GameObject prefab;
        if (!prefabs.TryGetValue(name, out prefab))
        {
            prefab = new GameObject(name);
            UnityEngine.Object.MarkAsAsset(prefab);
            prefabs[name] = prefab;
            Resources.Register(name, prefab);
            EngineLoop.Build(() =>
            {
                PrefabBuilders[name](prefab);
                Fill(prefab, 0);
            });
        }
        return prefab;
    }

    /// <summary>
    /// Sets a serialized field as the scene file would, before the object wakes up.
    /// </summary>
    public static void Set(Component component, string field, object value)
    {
        Field(component, field).SetValue(component, value);
    }

    public static object Get(Component component, string field)
    {
        return Field(component, field).GetValue(component);
    }

    static FieldInfo Field(Component component, string field)
    {
        for (Type type = component.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, Fields);
            if (info != null)
            {
                return info;
            }
        }
        throw new ArgumentException("no field " + component.GetType().Name + "." + field);
    }

    static void Fill(GameObject root, int depth)
    {
        foreach (MonoBehaviour component in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            FillComponent(component, root, depth);
        }
    }

    static void FillComponent(MonoBehaviour component, GameObject root, int depth)
    {
        for (Type type = component.GetType(); type != null && type.Assembly != typeof(MonoBehaviour).Assembly; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(Fields))
            {
                if (field.IsInitOnly || field.GetCustomAttribute<NonSerializedAttribute>() != null || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))
                {
                    continue;
                }
                object current = field.GetValue(component);
                object entry;
                Table.TryGetValue(type.Name + "." + field.Name, out entry);
                if (entry == Empty || entry == null && IsSet(current))
                {
                    continue;
                }
                if (entry == null && field.IsPublic && IsGameType(field.FieldType) && FindInScene(field.FieldType, root) == null)
                {
                    // A public field of the game's own type that the scene doesn't give is one the
                    // game fills at run time.
                    continue;
                }
                object value = Value(field.FieldType, field.Name, entry, component, root, depth);
                if (value is GameObject panel && entry is Type && !Shown.Contains(type.Name + "." + field.Name))
                {
                    panel.SetActive(false);
                }
                if (value != null)
                {
                    field.SetValue(component, value);
                }
            }
        }
    }

    static bool IsSet(object value)
    {
        if (value is UnityEngine.Object unityObject)
        {
            return unityObject;
        }
        return value != null;
    }

    static object Value(Type type, string name, object entry, Component owner, GameObject root, int depth)
    {
        if (entry is Func<Component, object> make)
        {
            return make(owner);
        }
        if (entry is Json json)
        {
            string text = json.Text.TrimStart().StartsWith("[") || json.Text.TrimStart().StartsWith("{") ? json.Text : Resources.Load<TextAsset>(json.Text).text;
            return Newtonsoft.Json.JsonConvert.DeserializeObject(text, type, new Newtonsoft.Json.Converters.StringEnumConverter());
        }
        if (entry != null && type.IsInstanceOfType(entry) && !(entry is string && type != typeof(string)))
        {
            return entry;
        }
        if (type == typeof(GameObject))
        {
            if (entry is string prefabName)
            {
                return Prefab(prefabName);
            }
            GameObject child = Child(name, owner, entry as Type);
            if (entry is Type && depth < 4)
            {
                Fill(child, depth + 1);
            }
            return child;
        }
        if (type == typeof(TextAsset))
        {
            return entry is string file ? Resources.Load<TextAsset>(file) : null;
        }
        if (type == typeof(Sprite) || type == typeof(AudioClip) || type == typeof(Texture2D))
        {
            return Resources.Load("Placeholders/" + name, type);
        }
        if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)
            && type.GetConstructor(Type.EmptyTypes) != null)
        {
            // A plain asset such as an audio mixer.
            UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }
        if (type == typeof(Transform) || type == typeof(RectTransform))
        {
            return Child(name, owner, type == typeof(RectTransform) ? type : null).transform;
        }
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
        {
            if (entry is string prefabName)
            {
                return Prefab(prefabName).GetComponent(type);
            }
            bool gameType = IsGameType(type);
            // A component type in the table gives the field a child of its own.
            Component found = entry is Type ? null : gameType ? FindInScene(type, root) : owner.GetComponent(type);
            if (found != null)
            {
                return found;
            }
            GameObject child = Child(name, owner, type);
            if (gameType && depth < 4)
            {
                Fill(child, depth + 1);
            }
            return child.GetComponent(type);
        }
        if (type.IsArray && entry is int count)
        {
            Array array = Array.CreateInstance(type.GetElementType(), count);
            for (int i = 0; i < count; i++)
            {
                array.SetValue(Element(type.GetElementType(), name + i, owner, root, depth), i);
            }
            return array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && entry is int listCount)
        {
            IList list = (IList)Activator.CreateInstance(type);
            Type element = type.GetGenericArguments()[0];
            for (int i = 0; i < listCount; i++)
            {
                list.Add(Element(element, name + i, owner, root, depth));
            }
            return list;
        }
        if (type.IsArray)
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }
        if (!type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && type.IsClass && type != typeof(string)
            && type.GetCustomAttribute<SerializableAttribute>() != null && type.GetConstructor(Type.EmptyTypes) != null)
        {
            return Activator.CreateInstance(type);
        }
        return null;
    }

    static bool IsGameType(Type type)
    {
        return type.Assembly == typeof(MainUIController).Assembly && typeof(Component).IsAssignableFrom(type);
    }

    /// <summary>
    /// An element of an array or list: a component is a new child each, not one found again.
    /// </summary>
    static object Element(Type type, string name, Component owner, GameObject root, int depth)
    {
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
        {
            return Value(type, name, null, owner, root, depth);
        }
        GameObject child = Child(name, owner, type);
        if (IsGameType(type) && depth < 4)
        {
            Fill(child, depth + 1);
        }
        return child.GetComponent(type);
    }

    static GameObject Child(string name, Component owner, Type component)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(owner.transform, false);
        if (component != null)
        {
            Type[] companions;
            if (With.TryGetValue(component, out companions))
            {
                foreach (Type companion in companions)
                {
                    child.AddComponent(companion);
                }
            }
            child.AddComponent(component);
        }
        if (component == typeof(UnityEngine.UI.Button) || name.StartsWith("Button", StringComparison.OrdinalIgnoreCase))
        {
            // A button as the UI makes it: its image is the target graphic, its label a child.
            UnityEngine.UI.Button button = child.GetComponent<UnityEngine.UI.Button>() ?? child.AddComponent<UnityEngine.UI.Button>();
            button.targetGraphic = child.GetComponent<UnityEngine.UI.Image>() ?? child.AddComponent<UnityEngine.UI.Image>();
            Child("Text", button, typeof(UnityEngine.UI.Text));
        }
        return child;
    }

    static Component FindInScene(Type type, GameObject root)
    {
        Component found = root.GetComponentInChildren(type, true);
        if (found != null || prefabs.ContainsValue(root))
        {
            return found;
        }
        foreach (GameObject go in roots)
        {
            found = go.GetComponentInChildren(type, true);
            if (found != null)
            {
                return found;
            }
        }
        return UnityEngine.Object.FindObjectOfType(type) as Component;
    }
}

/// <summary>
/// A table entry for data that the scene holds as plain serialized objects: a Resources text file
/// or inline JSON, read into the field's type.
/// </summary>
public class Json
{
    public readonly string Text;

    public Json(string text)
    {
        Text = text;
    }
}
