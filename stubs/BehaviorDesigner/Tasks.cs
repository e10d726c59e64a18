// Stand-in for the Behavior Designer built-in tasks the bot tree uses (BehaviorDesigner.Runtime.Tasks:
// Sequence, Selector, Inverter, ReturnSuccess, Wait, HasReceivedEvent). The tree is re-evaluated from
// its root on every tick; a child still Running from the last tick is resumed, not restarted.
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    // Runs the children in order until one fails or is still running.
    public class Sequence : Composite
    {
        public override TaskStatus OnUpdate()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                TaskStatus status = Children[i].Run();
                if (status != TaskStatus.Success)
                {
                    return status;
                }
            }
            return TaskStatus.Success;
        }
    }

    // Runs the children in order until one succeeds or is still running.
    public class Selector : Composite
    {
        public override TaskStatus OnUpdate()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                TaskStatus status = Children[i].Run();
                if (status != TaskStatus.Failure)
                {
                    return status;
                }
            }
            return TaskStatus.Failure;
        }
    }

    // Swaps the child's Success and Failure.
    public class Inverter : Decorator
    {
        public override TaskStatus OnUpdate()
        {
            TaskStatus status = RunChild();
            if (status == TaskStatus.Success)
            {
                return TaskStatus.Failure;
            }
            return status == TaskStatus.Failure ? TaskStatus.Success : status;
        }
    }

    // Turns the child's Failure into Success, so an optional branch never stops its parent.
    public class ReturnSuccess : Decorator
    {
        public override TaskStatus OnUpdate()
        {
            TaskStatus status = RunChild();
            return status == TaskStatus.Failure ? TaskStatus.Success : status;
        }
    }

    // Running until the wait time (or a random time between the min and max) has passed since it
    // started, then Success.
    public class Wait : Action
    {
        public SharedFloat waitTime = 1f;
        public SharedBool randomWait = false;
        public SharedFloat randomWaitMin = 1f;
        public SharedFloat randomWaitMax = 1f;

        private float endTime;

        public override void OnStart()
        {
            float duration = randomWait.Value ? Random.Range(randomWaitMin.Value, randomWaitMax.Value) : waitTime.Value;
            endTime = Time.time + duration;
        }

        public override TaskStatus OnUpdate()
        {
            return Time.time >= endTime ? TaskStatus.Success : TaskStatus.Running;
        }
    }

    // Success once the tree has received the named event since this task last ran, else Failure.
    // The event's arguments are stored in storedValue1..3 (tree variables of a fitting type).
    public class HasReceivedEvent : Conditional
    {
        public string eventName = "";
        public SharedVariable storedValue1;
        public SharedVariable storedValue2;
        public SharedVariable storedValue3;

        private bool received;
        private object[] arguments;

        public override void OnAwake()
        {
            if (!string.IsNullOrEmpty(eventName))
            {
                Owner.RegisterEvent(eventName, OnEvent);
            }
        }

        private void OnEvent(object[] args)
        {
            received = true;
            arguments = args;
        }

        public override TaskStatus OnUpdate()
        {
            if (!received)
            {
                return TaskStatus.Failure;
            }
            received = false;
            Store(storedValue1, 0);
            Store(storedValue2, 1);
            Store(storedValue3, 2);
            return TaskStatus.Success;
        }

        private void Store(SharedVariable variable, int index)
        {
            if (variable != null && arguments != null && index < arguments.Length)
            {
                variable.SetValue(arguments[index]);
            }
        }
    }
}
