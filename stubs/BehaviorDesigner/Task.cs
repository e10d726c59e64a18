// Stand-in for Behavior Designer's task base classes (BehaviorDesigner.Runtime.Tasks: Task, Action,
// Conditional, ParentTask, Composite, Decorator, TaskStatus and the editor attributes). A task is
// started (OnStart), updated (OnUpdate) and ended (OnEnd) by Run, which the owning tree calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskCategoryAttribute : Attribute
    {
        public TaskCategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskIconAttribute : Attribute
    {
        public TaskIconAttribute(string iconPath)
        {
            IconPath = iconPath;
        }

        public string IconPath { get; private set; }
    }

    public abstract class Task
    {
        public Behavior Owner { get; set; }

        public string FriendlyName { get; set; }

        protected GameObject gameObject
        {
            get { return Owner != null ? Owner.gameObject : null; }
        }

        protected Transform transform
        {
            get { return Owner != null ? Owner.transform : null; }
        }

        // True between OnStart and OnEnd; Visit is the owner's tick that last ran this task.
        internal bool IsRunning;
        internal int Visit;
        private bool errorLogged;

        // The task's fields bound to tree variables. They are bound again whenever the task
        // starts, so a task that assigned a new variable to such a field (e.g.
        // `AttackerSwarm = swarm;`) reads the tree's shared value again on its next run.
        internal List<KeyValuePair<FieldInfo, SharedVariable>> Bindings = new List<KeyValuePair<FieldInfo, SharedVariable>>();

        public virtual void OnAwake()
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public virtual void OnEnd()
        {
        }

        // Starts the task if it is not running, updates it, and ends it once it has a result.
        // An exception in a task is logged and counts as Failure, so one broken task does not stop
        // the whole tree.
        internal TaskStatus Run()
        {
            Visit = Owner.TickCount;
            TaskStatus status;
            try
            {
                if (!IsRunning)
                {
                    IsRunning = true;
                    foreach (KeyValuePair<FieldInfo, SharedVariable> binding in Bindings)
                    {
                        if (binding.Key.GetValue(this) != binding.Value)
                        {
                            binding.Key.SetValue(this, binding.Value);
                        }
                    }
                    OnStart();
                }
                status = OnUpdate();
            }
            catch (Exception e)
            {
                // Logged in full the first time only, so a task failing on every tick does not
                // flood the log.
                Debug.LogError("Task " + (FriendlyName ?? GetType().Name) + " failed: " + (errorLogged ? e.Message : e.ToString()));
                errorLogged = true;
                status = TaskStatus.Failure;
            }
            if (status != TaskStatus.Running)
            {
                Stop();
            }
            return status;
        }

        internal void Stop()
        {
            if (!IsRunning)
            {
                return;
            }
            IsRunning = false;
            try
            {
                OnEnd();
            }
            catch (Exception e)
            {
                Debug.LogError("Task " + (FriendlyName ?? GetType().Name) + " failed to end: " + e);
            }
        }
    }

    public abstract class Action : Task
    {
    }

    public abstract class Conditional : Task
    {
    }

    public abstract class ParentTask : Task
    {
        public List<Task> Children = new List<Task>();
    }

    public abstract class Composite : ParentTask
    {
    }

    public abstract class Decorator : ParentTask
    {
        // The decorated task's result, or Failure when the decorator has no child.
        protected TaskStatus RunChild()
        {
            return Children.Count > 0 ? Children[0].Run() : TaskStatus.Failure;
        }
    }
}
