// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>) and
// UnityEngine.EventSystems (UIBehaviour, EventSystem, BaseEventData, PointerEventData, IPointerClickHandler).
// The host plays the input module: it clicks a UI element by calling its OnPointerClick.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Events here keep only the listeners added in code; unlike Unity's UnityEvent, there are no
    /// persistent calls set in the editor for Invoke to run.
    /// </summary>
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners are called in the order they were added; a listener added or removed during Invoke takes effect next time.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate call)
        {
            listeners.Add(call);
        }

        protected void Remove(Delegate call)
        {
            listeners.RemoveAll(d => d.Equals(call));
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        protected Delegate[] Listeners()
        {
            return listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (Delegate d in Listeners())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Listeners())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    /// <summary>Base of the UI components. The engine calls OnEnable/OnDisable by name like any message.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>current is the first enabled EventSystem; it keeps the selected object.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set
            {
                systems.Remove(value);
                if (value != null)
                {
                    systems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Both overloads only store the new object and ignore the event data. Unity's EventSystem
        /// also sends a deselect event to the old selection and a select event to the new one;
        /// these stubs send neither.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            currentSelectedGameObject = selected;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this))
            {
                systems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }
    }
}
