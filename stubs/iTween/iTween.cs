// Stand-in for the iTween plug-in (global class iTween): MoveTo, ScaleTo, ValueTo, PunchScale, ShakeRotation,
// Stop and Hash. Each tween is an iTween component added to the tweened GameObject that runs over the
// engine's simulated time (keys are case-insensitive: time, delay, easetype, looptype, islocal, position,
// path, scale, from, to, amount, name); "onstart"/"onupdate"/"oncomplete" name methods that are called
// on "onstarttarget"/"onupdatetarget"/"oncompletetarget" (default the tweened GameObject) with
// "...params", or for ValueTo's onupdate the current value. Easing uses DOTween stand-in's curves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart,
        easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo,
        easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, bounce, easeInBounce,
        easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, elastic, easeInElastic,
        easeOutElastic, easeInOutElastic, punch
    }

    public enum LoopType
    {
        none, loop, pingPong
    }

    private enum Kind
    {
        Move, Scale, Value, PunchScale, ShakeRotation
    }

    private Kind kind;
    private Hashtable args;
    private float time = 1f;
    private float delayLeft;
    private float elapsed;
    private EaseType easeType = EaseType.easeOutExpo;
    private LoopType loopType = LoopType.none;
    private bool isLocal;
    private bool started;
    private bool stopped;
    private bool reverse;
    private Vector3 from;
    private Vector3 to;
    private List<Vector3> path;
    private float fromValue;
    private float toValue;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        // Unlike iTween, which logs an error and returns null when given an odd number of
        // arguments, this stub silently drops the last unpaired argument and still returns the
        // table.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, args);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, args);
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Value, args);
    }

    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Kind.PunchScale, Hash("amount", amount, "time", time));
    }

    public static void ShakeRotation(GameObject target, Hashtable args)
    {
        Launch(target, Kind.ShakeRotation, args);
    }

    // Stops and removes every iTween running on the GameObject.
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.transform.GetComponents<iTween>())
        {
            tween.stopped = true;
            Destroy(tween);
        }
    }

    private static void Launch(GameObject target, Kind kind, Hashtable source)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in source)
        {
            tween.args[entry.Key] = entry.Value;
        }
        tween.time = tween.Float("time", 1f);
        tween.delayLeft = tween.Float("delay", 0f);
        tween.easeType = tween.Get("easetype", kind == Kind.PunchScale || kind == Kind.ShakeRotation ? EaseType.linear : EaseType.easeOutExpo);
        tween.loopType = tween.Get("looptype", LoopType.none);
        tween.isLocal = tween.Get("islocal", false);
    }

    private T Get<T>(string key, T fallback)
    {
        object value = args[key];
        if (value is string text && typeof(T).IsEnum)
        {
            return (T)Enum.Parse(typeof(T), text, true);
        }
        return value is T typed ? typed : fallback;
    }

    private float Float(string key, float fallback)
    {
        object value = args[key];
        return value == null ? fallback : Convert.ToSingle(value);
    }

    private Vector3 Target(string key)
    {
        object value = args[key];
        return value is Transform t ? (kind == Kind.Scale ? t.localScale : isLocal ? t.localPosition : t.position) : (Vector3)value;
    }

    private void Update()
    {
        if (stopped)
        {
            return;
        }
        float dt = Time.deltaTime;
        if (delayLeft > 0f)
        {
            delayLeft -= dt;
            if (delayLeft > 0f)
            {
                return;
            }
            dt = -delayLeft;
            delayLeft = 0f;
        }
        if (!started)
        {
            Begin();
        }
        elapsed += dt;
        float progress = time <= 0f ? 1f : Math.Min(1f, elapsed / time);
        Apply(reverse ? 1f - progress : progress);
        if (progress < 1f)
        {
            return;
        }
        Call("oncomplete", null);
        if (loopType == LoopType.none)
        {
            stopped = true;
            Destroy(this);
            return;
        }
        elapsed = 0f;
        reverse = loopType == LoopType.pingPong && !reverse;
    }

    private void Begin()
    {
        started = true;
        // Like iTween, a newly starting tween replaces one of the same kind already running on the object.
        foreach (iTween other in transform.GetComponents<iTween>())
        {
            if (other != this && other.started && !other.stopped && other.kind == kind)
            {
                other.stopped = true;
                Destroy(other);
            }
        }
        switch (kind)
        {
            case Kind.Move:
                from = isLocal ? transform.localPosition : transform.position;
                // The path is followed as straight segments here, unlike iTween, which moves along
                // a curved Catmull-Rom spline through the points.
                if (args["path"] is Vector3[] points)
                {
                    path = new List<Vector3> { from };
                    foreach (Vector3 point in points)
                    {
                        if (point != path[path.Count - 1])
                        {
                            path.Add(point);
                        }
                    }
                }
                else
                {
                    // Only "position" (or "path") is read here, and a missing "position" throws on
                    // the cast; iTween also accepts separate "x", "y" and "z" keys.
                    to = Target("position");
                }
                break;
            case Kind.Scale:
            case Kind.PunchScale:
                from = transform.localScale;
                to = kind == Kind.Scale ? Target("scale") : (Vector3)args["amount"];
                break;
            case Kind.ShakeRotation:
                from = transform.localEulerAngles;
                to = (Vector3)args["amount"];
                break;
            case Kind.Value:
                // ValueTo here takes only numeric "from" and "to" values, and a Vector3 or Color
                // throws on conversion; iTween also tweens Vector2, Vector3, Color and Rect
                // values.
                fromValue = Float("from", 0f);
                toValue = Float("to", 0f);
                break;
        }
        Call("onstart", null);
    }

    private void Apply(float progress)
    {
        float e = EaseValue(progress);
        switch (kind)
        {
            case Kind.Move:
                Vector3 position = path != null ? AlongPath(e) : from + (to - from) * e;
                if (isLocal)
                {
                    transform.localPosition = position;
                }
                else
                {
                    transform.position = position;
                }
                break;
            case Kind.Scale:
                transform.localScale = from + (to - from) * e;
                break;
            case Kind.PunchScale:
                transform.localScale = from + to * Punch(progress);
                break;
            case Kind.ShakeRotation:
                float decay = progress >= 1f ? 0f : 1f - progress;
                transform.localEulerAngles = from + new Vector3(
                    UnityEngine.Random.Range(-to.x, to.x) * decay,
                    UnityEngine.Random.Range(-to.y, to.y) * decay,
                    UnityEngine.Random.Range(-to.z, to.z) * decay);
                break;
            case Kind.Value:
                Call("onupdate", fromValue + (toValue - fromValue) * e);
                return;
        }
        Call("onupdate", null);
    }

    // Position at fraction e of the path's total length (straight segments between the points).
    private Vector3 AlongPath(float e)
    {
        float total = 0f;
        for (int i = 1; i < path.Count; i++)
        {
            total += Vector3.Distance(path[i - 1], path[i]);
        }
        float left = total * Math.Max(0f, Math.Min(1f, e));
        for (int i = 1; i < path.Count; i++)
        {
            float length = Vector3.Distance(path[i - 1], path[i]);
            if (left <= length && length > 0f)
            {
                return path[i - 1] + (path[i] - path[i - 1]) * (left / length);
            }
            left -= length;
        }
        return path[path.Count - 1];
    }

    private float EaseValue(float t)
    {
        switch (easeType)
        {
            case EaseType.spring:
                t = Math.Max(0f, Math.Min(1f, t));
                return (float)((Math.Sin(t * Math.PI * (0.2 + 2.5 * t * t * t)) * Math.Pow(1 - t, 2.2) + t) * (1 + 1.2 * (1 - t)));
            case EaseType.punch:
                return Punch(t);
            case EaseType.bounce:
                return EaseCurves.Evaluate(DG.Tweening.Ease.OutBounce, t);
            case EaseType.elastic:
                return EaseCurves.Evaluate(DG.Tweening.Ease.OutElastic, t);
        }
        string name = easeType.ToString();
        name = name.StartsWith("ease") ? name.Substring(4) : "Linear";
        return EaseCurves.Evaluate((Ease)Enum.Parse(typeof(Ease), name), t);
    }

    // A decaying oscillation that starts and ends at 0.
    private static float Punch(float t)
    {
        if (t <= 0f || t >= 1f)
        {
            return 0f;
        }
        const double period = 0.3;
        return (float)(Math.Pow(2, -10 * t) * Math.Sin(t * 2 * Math.PI / period));
    }

    // Calls the named callback method on its target, by name, on every MonoBehaviour that has it.
    private void Call(string key, object value)
    {
        if (!(args[key] is string method) || string.IsNullOrEmpty(method))
        {
            return;
        }
        GameObject target = args[key + "target"] as GameObject ?? gameObject;
        object argument = value ?? args[key + "params"];
        foreach (MonoBehaviour behaviour in target.transform.GetComponents<MonoBehaviour>())
        {
            for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo found = null;
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int count = m.GetParameters().Length;
                    if (m.Name == method && count <= 1 && (found == null || count == (argument != null ? 1 : 0)))
                    {
                        found = m;
                    }
                }
                if (found != null)
                {
                    ParameterInfo[] parameters = found.GetParameters();
                    object pass = parameters.Length == 1 && argument != null && parameters[0].ParameterType == typeof(float) ? Convert.ToSingle(argument) : argument;
                    found.Invoke(behaviour, parameters.Length == 0 ? null : new[] { pass });
                    break;
                }
            }
        }
    }
}
