// Stand-in for the asynchronous answers of native plug-ins and platform services: a device's SDK
// answers a request on a later frame, so the stand-ins post their callbacks here and a hidden
// runner object delivers them on the next Update of the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services
{
    internal static class ServiceQueue
    {
        private static readonly List<Action> pending = new List<Action>();
        private static ServiceQueueRunner runner;

        /// <summary>Runs the action on the next frame, as a native callback would arrive.</summary>
        public static void Post(Action action)
        {
            if (action == null)
            {
                return;
            }
            pending.Add(action);
            if (runner == null)
            {
                GameObject go = new GameObject("ServiceQueue");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<ServiceQueueRunner>();
            }
        }

        internal static void RunPending()
        {
            if (pending.Count == 0)
            {
                return;
            }
            Action[] due = pending.ToArray();
            pending.Clear();
            foreach (Action action in due)
            {
                // As in the engine, a failing callback is logged and the others still run.
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }
    }

    internal class ServiceQueueRunner : MonoBehaviour
    {
        private void Update()
        {
            ServiceQueue.RunPending();
        }
    }
}
