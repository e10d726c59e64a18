// Stand-in for DOTween (DG.Tweening): DOTween.To / ToAlpha / Kill, Tween and Tweener. Tweens live in one
// list that a hidden runner component (on a DontDestroyOnLoad GameObject made on first use) steps every
// frame with the engine's simulated Time.deltaTime; each step eases the progress and calls the setter.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // The hidden runner: steps every live tween once per frame.
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Step(Time.deltaTime);
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public object id;
        public object target;
        internal float duration;
        internal float delayLeft;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool started;
        internal bool killed;
        internal TweenCallback onComplete;
        internal Action init;
        internal Action<float> apply;

        public bool active
        {
            get { return !killed; }
        }

        // Advances the tween by dt seconds; returns false once it is over.
        internal bool Step(float dt)
        {
            if (killed)
            {
                return false;
            }
            if (target is UnityEngine.Object unityTarget && unityTarget == null)
            {
                killed = true;
                return false;
            }
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f)
                {
                    return true;
                }
                dt = -delayLeft;
                delayLeft = 0f;
            }
            elapsed += dt;
            float progress = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
            Apply(progress);
            if (progress >= 1f && !killed)
            {
                killed = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            return !killed;
        }

        internal void Apply(float progress)
        {
            try
            {
                if (!started)
                {
                    started = true;
                    if (init != null)
                    {
                        init();
                    }
                }
                apply(EaseCurves.Evaluate(ease, progress));
            }
            catch (Exception e)
            {
                // Like DOTween's safe mode: a tween whose target has gone away is killed, not rethrown.
                killed = true;
                Debug.LogWarning("DOTween: tween killed after an error in its setter: " + e.Message);
            }
        }

        internal void Kill(bool complete)
        {
            if (killed)
            {
                return;
            }
            if (complete)
            {
                delayLeft = 0f;
                Apply(1f);
                killed = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            killed = true;
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(float duration, Action init, Action<float> apply)
        {
            this.duration = duration;
            this.init = init;
            this.apply = apply;
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent runner;

        // A tween of a float from the getter's value (read when the tween starts) to endValue.
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            return Add(new Tweener(duration, () => start = getter(), t => setter(start + (endValue - start) * t)));
        }

        // A virtual tween: calls the setter with values from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(new Tweener(duration, null, t => setter(startValue + (endValue - startValue) * t)));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            Color start = default(Color);
            return Add(new Tweener(duration, () => start = getter(), t => setter(new Color(
                start.r + (endValue.r - start.r) * t, start.g + (endValue.g - start.g) * t,
                start.b + (endValue.b - start.b) * t, start.a + (endValue.a - start.a) * t))));
        }

        // Tweens only the alpha of a colour.
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            Color start = default(Color);
            return Add(new Tweener(duration, () => start = getter(), t =>
            {
                Color c = getter();
                c.a = start.a + (endValue - start.a) * t;
                setter(c);
            }));
        }

        // Kills every tween whose id or target equals targetOrId; returns how many were killed.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.killed && targetOrId != null && (targetOrId.Equals(tween.id) || ReferenceEquals(targetOrId, tween.target)))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            tweens.RemoveAll(t => t.killed);
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
            return tween;
        }

        // Called by the runner once per frame.
        internal static void Step(float deltaTime)
        {
            foreach (Tween tween in tweens.ToArray())
            {
                tween.Step(deltaTime);
            }
            tweens.RemoveAll(t => t.killed);
        }
    }
}
