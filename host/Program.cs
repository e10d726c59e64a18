using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game as the engine would: builds the start scene, runs the frame loop on simulated
/// time and takes a user's input from a script, one command a line.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string script = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--prefs": PlayerPrefs.FilePath = args[++i]; break;
                case "--profile": SPFacebook.ProfilePath = args[++i]; break;
                case "--debug": Debug.isDebugBuild = true; break;
                case "--realtime": Script.RealTime = true; break;
                default: script = args[i]; break;
            }
        }
        if (script == null)
        {
            Console.Error.WriteLine("usage: host SCRIPT|- [--prefs FILE] [--profile FILE] [--debug] [--realtime]");
            return 2;
        }

        Game.Start();
        TextReader reader = script == "-" ? Console.In : new StreamReader(script);
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                if (!Script.Run(line))
                {
                    break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
            }
        }
        Script.Quit();
        return 0;
    }
}

/// <summary>
/// The host's script commands.
/// </summary>
public static class Script
{
    /// <summary>
    /// Whether `wait` keeps pace with the wall clock, for the game's timers that read the system
    /// clock (skill and forge upgrades, buffs).
    /// </summary>
    public static bool RealTime;

    /// <summary>
    /// Runs one command; false once the script asked to quit.
    /// </summary>
    public static bool Run(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "wait":
                Wait(Float(words[1]));
                return true;
            case "click":
                Click(words[1], words.Skip(2).ToArray());
                EngineLoop.Advance(0f);
                return true;
            case "tap":
                Vector3 tapped = Point(words);
                Input.SetMouse(true, tapped);
                Input.SetMouse(false, tapped);
                EngineLoop.Advance(0.1f);
                return true;
            case "press":
                Vector3 pressed = Point(words);
                Input.SetMouse(true, pressed);
                EngineLoop.Advance(Float(words[3]));
                Input.SetMouse(false, pressed);
                EngineLoop.Advance(0.1f);
                return true;
            case "pinch":
                Pinch(Point(words));
                return true;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                EngineLoop.Advance(0.1f);
                return true;
            case "pause":
            case "resume":
                EngineLoop.SendToAll("OnApplicationPause", words[0] == "pause");
                EngineLoop.Advance(0f);
                return true;
            case "show":
                Show(words[1]);
                return true;
            case "quit":
                return false;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    static void Wait(float seconds)
    {
        if (!RealTime)
        {
            EngineLoop.Advance(seconds);
            return;
        }
        DateTime start = DateTime.Now;
        float done = 0f;
        while (done < seconds)
        {
            float step = Math.Min(1f, seconds - done);
            EngineLoop.Advance(step);
            done += step;
            TimeSpan ahead = start.AddSeconds(done) - DateTime.Now;
            if (ahead > TimeSpan.Zero)
            {
                System.Threading.Thread.Sleep(ahead);
            }
        }
    }

    public static void Quit()
    {
        Application.Quit();
    }

    static float Float(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The screen point where the camera shows battlefield point (X, 0, Y), or the named object.
    /// </summary>
    static Vector3 Point(string[] words)
    {
        // `tap Type#N` taps where that object stands on the battlefield, as a user taps what they see.
        Vector3 position = float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            ? new Vector3(x, 0f, Float(words[2])) : Find(words[1]).transform.position;
        Vector3 screen = Camera.main.WorldToScreenPoint(position);
        return new Vector3(screen.x, screen.y, 0f);
    }

    /// <summary>
    /// Two fingers around the point move apart over a few frames, then lift.
    /// </summary>
    static void Pinch(Vector3 center)
    {
        for (int step = 0; step <= 6; step++)
        {
            TouchPhase phase = step == 0 ? TouchPhase.Began : step == 6 ? TouchPhase.Ended : TouchPhase.Moved;
            float gap = 20f + step * 15f;
            Input.SetTouches(
                new Touch { fingerId = 0, position = new Vector2(center.x - gap, center.y), phase = phase },
                new Touch { fingerId = 1, position = new Vector2(center.x + gap, center.y), phase = phase });
            EngineLoop.Frame();
        }
        Input.SetTouches();
        EngineLoop.Advance(0.1f);
    }

    /// <summary>
    /// The active component of the named game type.
    /// </summary>
    public static Component Find(string typeName)
    {
        // Type#N is the N-th active one, in the order they were made (list items).
        string[] parts = typeName.Split('#');
        Type type = Game.Type(parts[0]);
        if (parts.Length > 1)
        {
            return UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().Skip(int.Parse(parts[1])).FirstOrDefault()
                ?? throw new ArgumentException("no active " + typeName);
        }
        // A type with an Instance means the one the game itself talks to, e.g. the player's army.
        MemberInfo instance = (MemberInfo)type.GetField("Instance", BindingFlags.Public | BindingFlags.Static)
            ?? type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
        Component found = instance is FieldInfo field ? field.GetValue(null) as Component
            : instance is PropertyInfo property ? property.GetValue(null) as Component : null;
        if (found == null || !found.gameObject.activeInHierarchy)
        {
            found = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().FirstOrDefault();
        }
        if (found == null)
        {
            throw new ArgumentException("no active " + typeName);
        }
        return found;
    }

    /// <summary>
    /// Calls Type.Method on its active component, as its scene button, toggle or dropdown would.
    /// </summary>
    static void Click(string target, string[] args)
    {
        int dot = target.LastIndexOf('.');
        Component component = Find(target.Substring(0, dot));
        string name = target.Substring(dot + 1);
        MethodInfo method = null;
        for (Type t = component.GetType(); t != null && method == null; t = t.BaseType)
        {
            method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length >= args.Length
                    && m.GetParameters().Count(p => !p.IsOptional) <= args.Length);
        }
        if (method == null)
        {
            throw new ArgumentException("no method " + target + " with " + args.Length + " arguments");
        }
        Selectable control = Control(component, method);
        if (control != null && !control.IsInteractable())
        {
            // As the control itself would, a locked one refuses the press.
            throw new InvalidOperationException(target + " refused: its " + control.GetType().Name.ToLowerInvariant() + " is not interactable");
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            Type p = parameters[i].ParameterType;
            string arg = i < args.Length ? args[i].Trim('"') : null;
            values[i] = i >= args.Length ? parameters[i].DefaultValue
                : p.IsEnum ? Enum.Parse(p, arg) : Convert.ChangeType(arg, p, CultureInfo.InvariantCulture);
        }
        object result = method.Invoke(component, values);
        if (result is IEnumerator routine && component is MonoBehaviour behaviour)
        {
            behaviour.StartCoroutine(routine);
        }
    }

    /// <summary>
    /// The button, toggle or dropdown that calls the method: an active one with it among its
    /// listeners, else the one on the component's own object.
    /// </summary>
    static Selectable Control(Component component, MethodInfo method)
    {
        MethodInfo listeners = typeof(UnityEngine.Events.UnityEventBase).GetMethod("Listeners", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (Selectable control in UnityEngine.Object.FindObjectsOfType<Selectable>())
        {
            UnityEngine.Events.UnityEventBase onEvent = control is Button button ? button.onClick
                : control is Toggle toggle ? toggle.onValueChanged
                : control is Dropdown dropdown ? (UnityEngine.Events.UnityEventBase)dropdown.onValueChanged : null;
            if (onEvent != null && ((Delegate[])listeners.Invoke(onEvent, null)).Any(d => d.Target == (object)component && d.Method == method))
            {
                return control;
            }
        }
        return component.GetComponent<Button>() ?? component.GetComponent<Toggle>() ?? (Selectable)component.GetComponent<Dropdown>();
    }

    /// <summary>
    /// Prints the fields of the active component of that type.
    /// </summary>
    static void Show(string typeName)
    {
        Component component = Find(typeName);
        Console.WriteLine(typeName + " on " + component.gameObject.name + ":");
        for (Type t = component.GetType(); t != null && t.Assembly == Game.Assembly; t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                string value = Describe(field.GetValue(component));
                if (value != null)
                {
                    Console.WriteLine("  " + field.Name + " = " + value);
                }
            }
        }
    }

    static string Describe(object value)
    {
        switch (value)
        {
            case Text text: return text ? "\"" + text.text + "\"" : null;
            case Image image: return image ? (image.sprite ? image.sprite.name : "none") + " fill " + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture)
                + (image.color.a < 1f ? " alpha " + image.color.a.ToString("0.##", CultureInfo.InvariantCulture) : "") + (image.enabled ? "" : " disabled") : null;
            case GameObject go: return go ? (go.activeSelf ? "active" : "inactive") : null;
            case Toggle toggle: return toggle ? (toggle.isOn ? "on" : "off") : null;
            case Slider slider: return slider ? slider.value.ToString(CultureInfo.InvariantCulture) : null;
            case string s: return "\"" + s + "\"";
            case Vector3 v: return v.ToString();
            case Vector2 v: return v.ToString();
            case Enum e: return e.ToString();
            case IConvertible c: return Convert.ToString(c, CultureInfo.InvariantCulture);
            default: return null;
        }
    }
}
