// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (messages called by name,
// Invoke*, coroutines) and the yield instructions (WaitForSeconds, WaitForFixedUpdate,
// WaitForEndOfFrame, CustomYieldInstruction, Coroutine).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool engineAwoken;

        /// <summary>
        /// For the engine's own components: called once, the first time the object is active in a
        /// scene (as an AudioSource starts its clip when it plays on awake).
        /// </summary>
        internal virtual void OnEngineAwake()
        {
        }

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            // Gives null for a component without a GameObject; in Unity every component belongs to
            // one.
            get { return go?.transformRef; }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        internal override string GetObjectName()
        {
            return go != null ? go.name : base.GetObjectName();
        }

        internal override void SetObjectName(string value)
        {
            if (go != null)
            {
                go.name = value;
            }
            else
            {
                base.SetObjectName(value);
            }
        }

        public bool CompareTag(string tag)
        {
            return go.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return go.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return go.GetComponentInParent<T>(includeInactive);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return go.GetComponentsInParent<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.BroadcastMessage(methodName, parameter, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (this is MonoBehaviour mb)
                {
                    EngineLoop.Refresh(mb);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && go != null && go.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool running;
        internal bool started;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        // ---- Coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object[] args = value == null ? Messages.NoArgs : new[] { value };
            var method = Messages.Find(GetType(), methodName, args.Length);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.Stop(this, c => c.routine == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Coroutines.Stop(this, c => c == routine);
        }

        public void StopCoroutine(string methodName)
        {
            Coroutines.Stop(this, c => c.methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Coroutines.Stop(this, c => true);
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            Invokes.Add(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Invokes.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Invokes.Cancel(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Invokes.Cancel(this, methodName);
        }

        public bool IsInvoking()
        {
            return Invokes.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Invokes.IsInvoking(this, methodName);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Waits while keepWaiting is true (checked once a frame, after Update).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal Coroutines.Wait wait;
        internal float waitUntil;
        internal int waitFrame;
        internal CustomYieldInstruction custom;
        internal Coroutine waitingOn;
        internal Coroutine waiter;

        internal Coroutine()
        {
        }
    }
}
