// Stand-in for Unity's UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController and
// StateMachineBehaviour, with no animation: the Animator keeps the parameters it was given and a current
// state. A controller (built by the host) names the entry state, the trigger -> state transitions and the
// behaviours told of a state's enter and exit; a transition is taken at once when its trigger is set.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public string entryState = "Idle";
        public float stateLength = 1f;
        private readonly Dictionary<string, string> transitions = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, StateMachineBehaviour>> behaviours = new List<KeyValuePair<string, StateMachineBehaviour>>();

        /// <summary>Setting <paramref name="trigger"/> moves the animator into <paramref name="toState"/> from any state.</summary>
        public void AddTransition(string trigger, string toState)
        {
            transitions[trigger] = toState;
        }

        /// <summary>The behaviour hears OnStateEnter/OnStateExit of <paramref name="state"/> (null: of every state).</summary>
        public void AddBehaviour(string state, StateMachineBehaviour behaviour)
        {
            behaviours.Add(new KeyValuePair<string, StateMachineBehaviour>(state, behaviour));
        }

        internal string TransitionFor(string trigger)
        {
            return transitions.TryGetValue(trigger, out string state) ? state : null;
        }

        internal IEnumerable<StateMachineBehaviour> BehavioursOf(string state)
        {
            foreach (KeyValuePair<string, StateMachineBehaviour> pair in behaviours)
            {
                if (pair.Key == null || pair.Key == state)
                {
                    yield return pair.Value;
                }
            }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string name;

        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            this.name = name;
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        public float normalizedTime { get; }
        public float length { get; }
        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + name); } }
        public int shortNameHash { get { return Animator.StringToHash(name); } }

        public bool IsName(string name)
        {
            return name == this.name || name == "Base Layer." + this.name;
        }
    }

    public class Animator : Behaviour
    {
        // Per-instance parameters, kept outside the fields so a clone made by Instantiate starts afresh.
        private static readonly ConditionalWeakTable<Animator, Dictionary<string, object>> parameterTable = new ConditionalWeakTable<Animator, Dictionary<string, object>>();

        private string currentState;
        private float stateEnterTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>Initialized while enabled on an active object.</summary>
        public bool isInitialized
        {
            get { return enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        private Dictionary<string, object> Parameters
        {
            get { return parameterTable.GetValue(this, _ => new Dictionary<string, object>()); }
        }

        private string State
        {
            get
            {
                if (currentState == null)
                {
                    // With no controller, the stub still enters a state named Idle. Unity's
                    // Animator has no state to be in until a controller is assigned.
                    EnterState(runtimeAnimatorController != null ? runtimeAnimatorController.entryState : "Idle");
                }
                return currentState;
            }
        }

        public void SetTrigger(string name)
        {
            string target = runtimeAnimatorController != null ? runtimeAnimatorController.TransitionFor(name) : null;
            if (target == null)
            {
                Parameters[name] = true;
                return;
            }
            Parameters.Remove(name);
            // The state change and the behaviours' exit and enter callbacks all run inside this
            // call. Unity evaluates a trigger's transitions only during the animator's update,
            // with any blend time.
            Play(target);
        }

        public void ResetTrigger(string name)
        {
            Parameters.Remove(name);
        }

        public void SetBool(string name, bool value) { Parameters[name] = value; }
        public bool GetBool(string name) { return Parameters.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetFloat(string name, float value) { Parameters[name] = value; }
        public float GetFloat(string name) { return Parameters.TryGetValue(name, out object v) ? Convert.ToSingle(v) : 0f; }
        public void SetInteger(string name, int value) { Parameters[name] = value; }
        public int GetInteger(string name) { return Parameters.TryGetValue(name, out object v) ? Convert.ToInt32(v) : 0; }

        public void Play(string stateName)
        {
            Play(stateName, -1, 0f);
        }

        public void Play(string stateName, int layer)
        {
            Play(stateName, layer, 0f);
        }

        /// <summary>Leaves the current state and enters <paramref name="stateName"/> ("X" or "Base Layer.X").</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (stateName.StartsWith("Base Layer.", StringComparison.Ordinal))
            {
                stateName = stateName.Substring("Base Layer.".Length);
            }
            string previous = State;
            if (runtimeAnimatorController != null)
            {
                foreach (StateMachineBehaviour behaviour in runtimeAnimatorController.BehavioursOf(previous))
                {
                    behaviour.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
                }
            }
            // The new state is current at once, so GetCurrentAnimatorStateInfo right after Play
            // already reports it. In Unity, a Play request takes effect at the animator's next
            // update.
            EnterState(stateName);
            stateEnterTime -= normalizedTime * StateLength;
        }

        private float StateLength
        {
            get { return runtimeAnimatorController != null ? runtimeAnimatorController.stateLength : 1f; }
        }

        private void EnterState(string stateName)
        {
            currentState = stateName;
            stateEnterTime = Time.time;
            if (runtimeAnimatorController != null)
            {
                foreach (StateMachineBehaviour behaviour in runtimeAnimatorController.BehavioursOf(stateName))
                {
                    behaviour.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
                }
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state = State;
            float length = StateLength;
            // Elapsed time is scaled as a whole by the present speed, so changing speed mid-state
            // rescales time already played. Unity instead advances time frame by frame at whatever
            // speed is then in force.
            return new AnimatorStateInfo(state, (Time.time - stateEnterTime) * speed / length, length);
        }

        /// <summary>The CRC-32 of the UTF-8 name, as an int.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (int)~crc;
        }
    }

    /// <summary>Told by an Animator when a state of its controller is entered or left.</summary>
    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        /// <summary>
        /// This stub never calls OnStateUpdate or the state-machine enter and exit callbacks, which
        /// Unity raises while a state runs and on sub-state-machine transitions.
        /// </summary>
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }
}
