// Stand-in for Behavior Designer's tree component and its ticker (BehaviorDesigner.Runtime: Behavior,
// BehaviorTree, BehaviorManager, UpdateIntervalType). The tree's tasks come from a JSON tree file
// (see TreeLoader): TreeJson, else TreeAsset, else Resources.Load<TextAsset>(TreeResource).
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public enum UpdateIntervalType
    {
        EveryFrame,
        SpecifySeconds,
        Manual
    }

    public abstract class Behavior : MonoBehaviour
    {
        // Where the tree comes from; the first one set wins.
        public string TreeJson;
        public TextAsset TreeAsset;
        public string TreeResource = "BotAi";

        public bool StartWhenEnabled = true;
        public bool PauseWhenDisabled;

        [NonSerialized] private Task rootTask;
        [NonSerialized] private List<Task> allTasks;
        [NonSerialized] private Dictionary<string, SharedVariable> variables;
        [NonSerialized] private Dictionary<string, List<System.Action<object[]>>> events;
        [NonSerialized] private bool executing;
        [NonSerialized] private bool paused;
        [NonSerialized] private bool started;
        [NonSerialized] internal int TickCount;

        public Task RootTask
        {
            get { return rootTask; }
        }

        public TaskStatus ExecutionStatus { get; private set; }

        protected void Start()
        {
            started = true;
            if (StartWhenEnabled)
            {
                EnableBehavior();
            }
        }

        protected void OnEnable()
        {
            if (started && StartWhenEnabled)
            {
                EnableBehavior();
            }
        }

        protected void OnDisable()
        {
            DisableBehavior(PauseWhenDisabled);
        }

        protected void OnDestroy()
        {
            DisableBehavior();
            if (BehaviorManager.instance != null)
            {
                BehaviorManager.instance.Remove(this);
            }
        }

        // Starts (or resumes after a pause) the tree: loads its tasks when it has none, then lets
        // the BehaviorManager tick it.
        public void EnableBehavior()
        {
            if (executing)
            {
                return;
            }
            BehaviorManager manager = BehaviorManager.Create();
            if (rootTask == null && !Load())
            {
                return;
            }
            executing = true;
            paused = false;
            ExecutionStatus = TaskStatus.Running;
            manager.Add(this);
        }

        public void DisableBehavior()
        {
            DisableBehavior(false);
        }

        // Stops ticking. A pause keeps every task's state; otherwise running tasks end and the tasks
        // are built afresh from the tree file on the next EnableBehavior (variables keep their values).
        public void DisableBehavior(bool pause)
        {
            if (!executing && !(paused && !pause))
            {
                return;
            }
            executing = false;
            paused = pause;
            if (BehaviorManager.instance != null)
            {
                BehaviorManager.instance.Remove(this);
            }
            if (pause || allTasks == null)
            {
                return;
            }
            for (int i = allTasks.Count - 1; i >= 0; i--)
            {
                allTasks[i].Stop();
            }
            ExecutionStatus = TaskStatus.Inactive;
            rootTask = null;
            allTasks = null;
            events = null;
        }

        private string TreeSource()
        {
            if (!string.IsNullOrEmpty(TreeJson))
            {
                return TreeJson;
            }
            if (TreeAsset != null)
            {
                return TreeAsset.text;
            }
            if (string.IsNullOrEmpty(TreeResource))
            {
                return null;
            }
            TextAsset asset = Resources.Load<TextAsset>(TreeResource);
            return asset != null ? asset.text : null;
        }

        private bool Load()
        {
            string json = TreeSource();
            if (json == null)
            {
                Debug.LogError("Behavior tree on '" + name + "' has no tree file ('" + TreeResource + "').");
                return false;
            }
            if (variables == null)
            {
                variables = new Dictionary<string, SharedVariable>();
            }
            events = new Dictionary<string, List<System.Action<object[]>>>();
            allTasks = new List<Task>();
            try
            {
                rootTask = TreeLoader.Load(json, this, variables, allTasks);
            }
            catch (Exception e)
            {
                Debug.LogError("Behavior tree on '" + name + "' could not be loaded: " + e);
                rootTask = null;
                allTasks = null;
                return false;
            }
            foreach (Task task in allTasks)
            {
                try
                {
                    task.OnAwake();
                }
                catch (Exception e)
                {
                    Debug.LogError("Task " + task.FriendlyName + " failed to wake: " + e);
                }
            }
            return true;
        }

        // One pass from the root. Tasks that were running but were not reached this time end.
        internal void Tick()
        {
            if (!executing || rootTask == null)
            {
                return;
            }
            TickCount++;
            List<Task> tasks = allTasks;
            TaskStatus status = rootTask.Run();
            if (!executing || tasks != allTasks)
            {
                // A task disabled the tree (e.g. its army died) while it ran.
                return;
            }
            ExecutionStatus = status;
            for (int i = tasks.Count - 1; i >= 0; i--)
            {
                if (tasks[i].IsRunning && tasks[i].Visit != TickCount)
                {
                    tasks[i].Stop();
                }
            }
        }

        public SharedVariable GetVariable(string variableName)
        {
            SharedVariable variable;
            return variables != null && variableName != null && variables.TryGetValue(variableName, out variable) ? variable : null;
        }

        public void SetVariableValue(string variableName, object value)
        {
            SharedVariable variable = GetVariable(variableName);
            if (variable != null)
            {
                variable.SetValue(value);
            }
            else if (value is SharedVariable shared)
            {
                shared.Name = variableName;
                if (variables == null)
                {
                    variables = new Dictionary<string, SharedVariable>();
                }
                variables[variableName] = shared;
            }
            else
            {
                Debug.LogError("Behavior tree on '" + name + "': no variable named '" + variableName + "'.");
            }
        }

        public void RegisterEvent(string eventName, System.Action<object[]> handler)
        {
            if (events == null)
            {
                events = new Dictionary<string, List<System.Action<object[]>>>();
            }
            List<System.Action<object[]>> handlers;
            if (!events.TryGetValue(eventName, out handlers))
            {
                handlers = new List<System.Action<object[]>>();
                events[eventName] = handlers;
            }
            handlers.Add(handler);
        }

        public void SendEvent(string eventName)
        {
            Raise(eventName, new object[0]);
        }

        /// <summary>
        /// Only events with no argument or one argument can be sent in this stub, unlike Behavior
        /// Designer's Behavior, which also has SendEvent overloads for two and three arguments.
        /// </summary>
        public void SendEvent<T>(string eventName, T arg1)
        {
            Raise(eventName, new object[] { arg1 });
        }

        private void Raise(string eventName, object[] args)
        {
            List<System.Action<object[]>> handlers;
            if (events != null && eventName != null && events.TryGetValue(eventName, out handlers))
            {
                foreach (System.Action<object[]> handler in handlers.ToArray())
                {
                    handler(args);
                }
            }
        }
    }

    public class BehaviorTree : Behavior
    {
    }

    // Ticks every enabled tree from its Update: each frame, every UpdateIntervalSeconds, or only
    // when Tick() is called (Manual).
    public class BehaviorManager : MonoBehaviour
    {
        public static BehaviorManager instance;

        public UpdateIntervalType UpdateInterval = UpdateIntervalType.EveryFrame;
        public float UpdateIntervalSeconds;

        private readonly List<Behavior> behaviors = new List<Behavior>();
        private float lastTickTime = float.NegativeInfinity;

        // The running manager, made on a new GameObject when there is none yet.
        internal static BehaviorManager Create()
        {
            if (instance == null)
            {
                BehaviorManager manager = new GameObject("Behavior Manager").AddComponent<BehaviorManager>();
                instance = manager;
            }
            return instance;
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private void Update()
        {
            if (UpdateInterval == UpdateIntervalType.EveryFrame)
            {
                Tick();
            }
            else if (UpdateInterval == UpdateIntervalType.SpecifySeconds && Time.time - lastTickTime >= UpdateIntervalSeconds - 0.0001f)
            {
                lastTickTime = Time.time;
                Tick();
            }
        }

        public void Tick()
        {
            foreach (Behavior behavior in behaviors.ToArray())
            {
                if (behavior == null)
                {
                    behaviors.Remove(behavior);
                }
                else
                {
                    behavior.Tick();
                }
            }
        }

        public void Tick(Behavior behavior)
        {
            behavior.Tick();
        }

        internal void Add(Behavior behavior)
        {
            if (!behaviors.Contains(behavior))
            {
                behaviors.Add(behavior);
            }
        }

        internal void Remove(Behavior behavior)
        {
            behaviors.Remove(behavior);
        }
    }
}
