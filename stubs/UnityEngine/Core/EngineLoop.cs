// Stand-in for Unity's player loop and UnityEngine.Time: frames on simulated time that the host
// advances (EngineLoop.Advance), with FixedUpdate + physics steps, Start, Update, invokes,
// coroutines, LateUpdate and end-of-frame destruction; message dispatch by name with cached lookup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class Time
    {
        internal static double now, fixedNow, unscaledNow;
        internal static float delta, unscaledDelta;
        internal static int frames;
        internal static double levelLoadTime;
        internal static bool inFixedStep;

        public static float time
        {
            get { return (float)(inFixedStep ? fixedNow : now); }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : delta; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedTime
        {
            get { return (float)fixedNow; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledNow; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledDelta; }
        }

        public static float timeScale { get; set; } = 1f;

        public static float realtimeSinceStartup
        {
            // Simulated unscaled time that moves only by whole frames; Unity's reads the real
            // clock.
            get { return (float)unscaledNow; }
        }

        public static int frameCount
        {
            get { return frames; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(now - levelLoadTime); }
        }
    }

    /// <summary>The frame loop the host drives. Each frame: Time, FixedUpdate steps (each followed by
    /// the physics step and WaitForFixedUpdate coroutines), Start of new behaviours, Update, invokes,
    /// coroutines, LateUpdate, destroys, WaitForEndOfFrame coroutines, destroys, a pending scene load.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        private static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        private static int holdMessages;
        private static double carry;

        /// <summary>Simulated length of one frame in seconds (default 1/30).</summary>
        public static float FrameLength { get; set; } = 1f / 30f;

        /// <summary>True while a frame is running (a scene load then waits for the frame's end).</summary>
        public static bool InFrame { get; private set; }

        /// <summary>Runs as many whole frames as fit in the given simulated seconds (the remainder is
        /// carried over to the next call).</summary>
        public static void Advance(float seconds)
        {
            carry += seconds;
            while (carry >= FrameLength - 1e-6)
            {
                carry -= FrameLength;
                Frame();
            }
        }

        public static void Frame()
        {
            InFrame = true;
            try
            {
                Time.frames++;
                Time.unscaledDelta = FrameLength;
                Time.unscaledNow += FrameLength;
                Time.delta = FrameLength * Time.timeScale;
                Time.now += Time.delta;
                Input.BeginFrame();
                // Runs every due fixed step with no cap; Unity limits a frame's catch-up with
                // Time.maximumDeltaTime.
                while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6 && Time.fixedDeltaTime > 0f)
                {
                    RunStarts();
                    Time.fixedNow += Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    try
                    {
                        Tick("FixedUpdate");
                        Physics.Step();
                        Coroutines.Resume(Coroutines.Wait.FixedUpdate);
                    }
                    finally
                    {
                        Time.inFixedStep = false;
                    }
                }
                RunStarts();
                Tick("Update");
                Invokes.Run();
                Coroutines.Resume(Coroutines.Wait.Frame);
                RunStarts();
                Tick("LateUpdate");
                ProcessDestroys();
                Coroutines.Resume(Coroutines.Wait.EndOfFrame);
                ProcessDestroys();
                Compact();
            }
            finally
            {
                InFrame = false;
            }
            SceneManager.LoadPending();
        }

        /// <summary>Calls a message by name on every active, enabled MonoBehaviour.</summary>
        public static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.running && IsAliveBehaviour(mb))
                {
                    Messages.Send(mb, message, args ?? Messages.NoArgs);
                }
            }
        }

        /// <summary>Runs a builder with Awake/OnEnable held back, then activates everything it made
        /// (as a scene load does after all objects and fields are in place).</summary>
        public static void Build(Action build)
        {
            holdMessages++;
            try
            {
                build();
            }
            finally
            {
                holdMessages--;
            }
            if (holdMessages == 0)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.transform.parent == null)
                    {
                        RefreshHierarchy(go);
                    }
                }
            }
        }

        /// <summary>For tests: forgets every object without messages and resets time, input, physics,
        /// scenes and registered resources.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.isDestroyed = true;
                foreach (Component c in go.components)
                {
                    c.isDestroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            colliders.Clear();
            startQueue.Clear();
            pendingDestroys.Clear();
            Coroutines.all.Clear();
            Invokes.all.Clear();
            Time.now = Time.fixedNow = Time.unscaledNow = Time.levelLoadTime = 0;
            Time.delta = Time.unscaledDelta = 0f;
            Time.frames = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            carry = 0;
            holdMessages = 0;
            Input.Reset();
            Physics.Reset();
            SceneManager.Reset();
            Resources.Reset();
            Application.Reset();
        }

        // ---- Registration and life cycle ----

        internal static bool IsAliveBehaviour(MonoBehaviour mb)
        {
            return !mb.isDestroyed && mb.go != null && !mb.go.isDestroyed;
        }

        internal static void Adopt(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root))
            {
                if (go.inWorld)
                {
                    continue;
                }
                go.inWorld = true;
                objects.Add(go);
                foreach (Component c in go.components)
                {
                    RegisterComponent(c);
                }
            }
            RefreshHierarchy(root);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
            }
            else if (c is Collider col)
            {
                colliders.Add(col);
            }
        }

        internal static List<GameObject> Hierarchy(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            AddHierarchy(root, list);
            return list;
        }

        private static void AddHierarchy(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transformRef.children)
            {
                AddHierarchy(child.go, list);
            }
        }

        internal static void RefreshHierarchy(GameObject root)
        {
            if (!root.inWorld || holdMessages > 0)
            {
                return;
            }
            foreach (GameObject go in Hierarchy(root))
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Refresh(mb);
                    }
                    else if (!c.engineAwoken && go.activeInHierarchy)
                    {
                        c.engineAwoken = true;
                        c.OnEngineAwake();
                    }
                }
            }
        }

        /// <summary>Brings a behaviour's state in line with its object: Awake the first time its
        /// object is active, OnEnable/OnDisable as it starts or stops running.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            if (holdMessages > 0 || !IsAliveBehaviour(mb) || !mb.go.inWorld)
            {
                return;
            }
            bool active = mb.go.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake", Messages.NoArgs);
                if (!IsAliveBehaviour(mb))
                {
                    return;
                }
                active = mb.go.activeInHierarchy;
            }
            if (!active)
            {
                Coroutines.Stop(mb, c => true);
            }
            bool shouldRun = active && mb.enabledFlag;
            if (shouldRun == mb.running)
            {
                return;
            }
            mb.running = shouldRun;
            if (shouldRun)
            {
                if (!mb.started)
                {
                    startQueue.Add(mb);
                }
                Messages.Send(mb, "OnEnable", Messages.NoArgs);
            }
            else
            {
                Messages.Send(mb, "OnDisable", Messages.NoArgs);
            }
        }

        private static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour[] batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (!mb.started && mb.running && IsAliveBehaviour(mb))
                    {
                        mb.started = true;
                        Messages.Send(mb, "Start", Messages.NoArgs);
                    }
                }
            }
        }

        private static void Tick(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.running && mb.started && IsAliveBehaviour(mb))
                {
                    Messages.Send(mb, message, Messages.NoArgs);
                }
            }
        }

        // ---- Destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.now + delay));
        }

        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<Object> due = new List<Object>();
                for (int i = pendingDestroys.Count - 1; i >= 0; i--)
                {
                    if (pendingDestroys[i].Value <= Time.now + 1e-6)
                    {
                        due.Insert(0, pendingDestroys[i].Key);
                        pendingDestroys.RemoveAt(i);
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (Object obj in due)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> all = Hierarchy(go);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.running && !mb.isDestroyed)
                        {
                            mb.running = false;
                            Messages.Send(mb, "OnDisable", Messages.NoArgs);
                        }
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken && !mb.isDestroyed)
                        {
                            Messages.Send(mb, "OnDestroy", Messages.NoArgs);
                        }
                    }
                }
                go.transformRef.parentRef?.children.Remove(go.transformRef);
                go.transformRef.parentRef = null;
                foreach (GameObject g in all)
                {
                    g.isDestroyed = true;
                    foreach (Component c in g.components)
                    {
                        Forget(c);
                    }
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (mb.running)
                    {
                        mb.running = false;
                        Messages.Send(mb, "OnDisable", Messages.NoArgs);
                    }
                    if (mb.awoken)
                    {
                        Messages.Send(mb, "OnDestroy", Messages.NoArgs);
                    }
                }
                comp.go?.components.Remove(comp);
                Forget(comp);
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        private static void Forget(Component c)
        {
            c.isDestroyed = true;
            if (c is MonoBehaviour mb)
            {
                mb.running = false;
                Coroutines.Stop(mb, x => true);
                Invokes.Cancel(mb, null);
            }
        }

        /// <summary>Destroys every scene object not kept by DontDestroyOnLoad (prefab templates stay).</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.isDestroyed && go.transformRef.parentRef == null && !go.keepOnLoad && !go.isAsset)
                {
                    DestroyNow(go);
                }
            }
            Compact();
        }

        private static void Compact()
        {
            objects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => !IsAliveBehaviour(b));
            colliders.RemoveAll(c => c.isDestroyed || c.go == null || c.go.isDestroyed);
            Coroutines.all.RemoveAll(c => c.done);
        }
    }

    /// <summary>Finds and calls message methods by name (private ones too), as Unity does.</summary>
    internal static class Messages
    {
        internal static readonly object[] NoArgs = new object[0];
        private static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            MethodInfo best = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && best == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int count = m.GetParameters().Length;
                    if (count == argCount)
                    {
                        best = m;
                        break;
                    }
                    if (count == 0 && best == null)
                    {
                        best = m;
                    }
                }
            }
            cache[key] = best;
            return best;
        }

        /// <summary>Calls the named method if the behaviour has it; exceptions are logged, as Unity does.
        /// A returned IEnumerator (e.g. IEnumerator Start) runs as a coroutine.</summary>
        internal static bool Send(MonoBehaviour mb, string name, object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name, args.Length);
            if (m == null)
            {
                return false;
            }
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
                // Any message that returns an IEnumerator runs as a coroutine here, Awake and
                // Update included; Unity does this for Start and some other messages but reports
                // an error for Update.
                if (result is IEnumerator routine)
                {
                    Coroutines.Start(mb, routine, name);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
            return true;
        }

        /// <summary>SendMessage: every MonoBehaviour on an active object, enabled or not.</summary>
        internal static bool SendToObject(GameObject go, string name, object value, bool activeOnly)
        {
            if (activeOnly && !go.activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            object[] args = value == null ? NoArgs : new[] { value };
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.isDestroyed)
                {
                    received |= Send(mb, name, args);
                }
            }
            return received;
        }
    }

    internal static class Coroutines
    {
        internal enum Wait
        {
            Frame,
            Seconds,
            FixedUpdate,
            EndOfFrame,
            Custom,
            Nested
        }

        internal static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner.go == null || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            all.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in all)
            {
                if (c.owner == (object)owner && !c.done && match(c))
                {
                    c.done = true;
                }
            }
        }

        internal static void Resume(Wait phase)
        {
            foreach (Coroutine c in all.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                bool ready;
                switch (c.wait)
                {
                    case Wait.Frame:
                        ready = phase == Wait.Frame && Time.frames > c.waitFrame;
                        break;
                    case Wait.Seconds:
                        ready = phase == Wait.Frame && Time.frames > c.waitFrame && Time.now + 1e-6 >= c.waitUntil;
                        break;
                    case Wait.Custom:
                        ready = phase == Wait.Frame && Time.frames > c.waitFrame && !KeepWaiting(c);
                        break;
                    case Wait.Nested:
                        ready = phase == Wait.Frame && c.waitingOn.done;
                        break;
                    default:
                        ready = c.wait == phase;
                        break;
                }
                if (ready && !c.done)
                {
                    Step(c);
                }
            }
            all.RemoveAll(c => c.done);
        }

        private static bool KeepWaiting(Coroutine c)
        {
            try
            {
                return c.custom.keepWaiting;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                object current;
                try
                {
                    if (!c.routine.MoveNext())
                    {
                        Finish(c);
                        return;
                    }
                    current = c.routine.Current;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                c.waitFrame = Time.frames;
                c.custom = null;
                c.waitingOn = null;
                if (current is WaitForSeconds ws)
                {
                    c.wait = Wait.Seconds;
                    c.waitUntil = (float)(Time.now + ws.seconds);
                }
                else if (current is WaitForFixedUpdate)
                {
                    c.wait = Wait.FixedUpdate;
                }
                else if (current is WaitForEndOfFrame)
                {
                    c.wait = Wait.EndOfFrame;
                }
                else if (current is CustomYieldInstruction cy)
                {
                    c.wait = Wait.Custom;
                    c.custom = cy;
                }
                else if (current is Coroutine || current is IEnumerator)
                {
                    Coroutine child = current as Coroutine ?? Start(c.owner, (IEnumerator)current, null);
                    if (child == null || child.done)
                    {
                        continue;
                    }
                    c.wait = Wait.Nested;
                    c.waitingOn = child;
                    child.waiter = c;
                }
                else
                {
                    c.wait = Wait.Frame;
                }
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            Coroutine waiter = c.waiter;
            if (waiter != null && !waiter.done && waiter.waitingOn == c)
            {
                Step(waiter);
            }
        }
    }

    internal static class Invokes
    {
        internal sealed class Entry
        {
            public MonoBehaviour owner;
            public string name;
            public double time;
            public float repeat;
            public bool cancelled;
        }

        internal static readonly List<Entry> all = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float delay, float repeat)
        {
            all.Add(new Entry { owner = owner, name = name, time = Time.now + delay, repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (Entry e in all)
            {
                if (e.owner == (object)owner && (name == null || e.name == name))
                {
                    e.cancelled = true;
                }
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            return all.Exists(e => !e.cancelled && e.owner == (object)owner && (name == null || e.name == name));
        }

        internal static void Run()
        {
            foreach (Entry e in all.ToArray())
            {
                if (e.cancelled || Time.now + 1e-6 < e.time)
                {
                    continue;
                }
                if (!EngineLoop.IsAliveBehaviour(e.owner))
                {
                    e.cancelled = true;
                    continue;
                }
                if (e.repeat > 0f)
                {
                    e.time += e.repeat;
                }
                else
                {
                    e.cancelled = true;
                }
                MethodInfo m = Messages.Find(e.owner.GetType(), e.name, 0);
                if (m == null || m.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
                    continue;
                }
                Messages.Send(e.owner, e.name, Messages.NoArgs);
            }
            all.RemoveAll(e => e.cancelled);
        }
    }
}
