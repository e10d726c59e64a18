// Stand-in for Stan's Assets' SA_Singleton<T>: the one component of a plug-in, made on first use
// on its own GameObject that survives scene loads (or the one a scene already placed).
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T current;

    public static T Instance
    {
        get
        {
            if (current == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                current = go.AddComponent<T>();
            }
            return current;
        }
    }

    public static T instance
    {
        get { return Instance; }
    }

    protected virtual void Awake()
    {
        if (current == null)
        {
            current = this as T;
        }
    }
}
