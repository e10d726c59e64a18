// Stand-in for the JSONObject plug-in (global namespace): a small mutable JSON tree that the game
// uses to save and read every controller's state and to read its data files. Parsing hands on to
// Newtonsoft.Json; printing is done here and yields standard JSON (invariant-culture numbers,
// escaped strings, keys in insertion order).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    /// <summary>
    /// FullSerializer aside, JSONObject's own Type also has a BAKED member for pre-printed text;
    /// this enum lacks it, so no object here can hold baked JSON.
    /// </summary>
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public delegate void FieldNotFound(string name);

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public long i;
    public bool useInt;
    public bool b;

    // Full precision of a non-integer number (n is its float view).
    private double d;

    public JSONObject()
    {
    }

    public JSONObject(Type t)
    {
        type = t;
    }

    public JSONObject(bool value)
    {
        type = Type.BOOL;
        b = value;
    }

    public JSONObject(long value)
    {
        SetInt(value);
    }

    public JSONObject(float value)
    {
        SetReal(value);
    }

    /// <summary>
    /// Parses JSON text. Empty or malformed text gives a NULL object; maxDepth, storeExcessLevels
    /// and strict are accepted for the callers' sake and have no effect.
    /// </summary>
    public JSONObject(string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return;
        }
        try
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                Absorb(JToken.Load(reader));
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.Comment)
                    {
                        throw new JsonReaderException("Additional text after the JSON value.");
                    }
                }
            }
        }
        catch (JsonException)
        {
            type = Type.NULL;
            list.Clear();
            keys.Clear();
        }
    }

    public static JSONObject StringObject(string value)
    {
        var jo = new JSONObject(Type.STRING);
        jo.str = value;
        return jo;
    }

    public float f
    {
        get { return n; }
    }

    public int Count
    {
        get { return list.Count; }
    }

    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsNumber { get { return type == Type.NUMBER; } }
    public bool IsString { get { return type == Type.STRING; } }
    public bool IsBool { get { return type == Type.BOOL; } }
    public bool IsArray { get { return type == Type.ARRAY; } }
    public bool IsObject { get { return type == Type.OBJECT; } }

    public static implicit operator bool(JSONObject o)
    {
        return (object)o != null;
    }

    public JSONObject this[int index]
    {
        // An index past the end throws here, as the List indexer does, while JSONObject's indexer
        // returns null for an index beyond its count.
        get { return list[index]; }
        set { list[index] = value; }
    }

    public JSONObject this[string name]
    {
        get { return GetField(name); }
        set { SetField(name, value); }
    }

    // ---- building ----

    /// <summary>Appends to an array; a NULL (or scalar) object becomes an array first.</summary>
    public void Add(JSONObject obj)
    {
        if (type == Type.OBJECT)
        {
            keys.Add(list.Count.ToString(CultureInfo.InvariantCulture));
        }
        else if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            list.Clear();
        }
        // A null argument is stored as a JSON null child here, and the same holds in AddField;
        // JSONObject's Add and AddField do nothing when given null, so counts and printed output
        // differ.
        list.Add(obj ?? new JSONObject());
    }

    public void Add(string value) { Add(value == null ? new JSONObject() : StringObject(value)); }

    /// <summary>
    /// Appends a named field. A non-object becomes an object first (array items keep their index
    /// as key). A null value is stored as JSON null.
    /// </summary>
    public void AddField(string name, JSONObject obj)
    {
        if (type != Type.OBJECT)
        {
            keys.Clear();
            if (type == Type.ARRAY)
            {
                for (int k = 0; k < list.Count; k++)
                {
                    keys.Add(k.ToString(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                list.Clear();
            }
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(obj ?? new JSONObject());
    }

    public void AddField(string name, string value) { AddField(name, value == null ? null : StringObject(value)); }
    public void AddField(string name, bool value) { AddField(name, new JSONObject(value)); }
    public void AddField(string name, int value) { AddField(name, new JSONObject((long)value)); }
    public void AddField(string name, long value) { AddField(name, new JSONObject(value)); }
    public void AddField(string name, float value) { AddField(name, new JSONObject(value)); }

    /// <summary>Replaces the field's value, or adds the field when it is missing.</summary>
    public void SetField(string name, JSONObject obj)
    {
        // The field keeps its place in the key order here; JSONObject's SetField removes the old
        // field and appends the new value at the end, which moves that key last when printed.
        int index = IndexOf(name);
        if (index >= 0)
        {
            list[index] = obj ?? new JSONObject();
        }
        else
        {
            AddField(name, obj);
        }
    }

    public void RemoveField(string name)
    {
        int index = IndexOf(name);
        if (index >= 0)
        {
            keys.RemoveAt(index);
            list.RemoveAt(index);
        }
    }

    // ---- reading ----

    public bool HasField(string name)
    {
        return IndexOf(name) >= 0;
    }

    /// <summary>The field's value (a NULL object for JSON null), or null when there is no such field.</summary>
    public JSONObject GetField(string name)
    {
        int index = IndexOf(name);
        return index >= 0 ? list[index] : null;
    }

    // GetField(out x, name[, fallback]): true and the field's value when the field exists and holds
    // a value of a usable kind, otherwise false and the fallback.
    public bool GetField(out int field, string name, int fallback = 0)
    {
        double v;
        // JSONObject's GetField overloads return true for any field that is present and copy its
        // number view (0 for a string or object); here only numbers, bools and numeric strings
        // count, and any other kind gives false and the fallback.
        bool found = TryNumber(name, out v, out long l, out bool isInt);
        field = found ? (isInt ? unchecked((int)l) : (int)v) : fallback;
        return found;
    }

    public bool GetField(out uint field, string name, uint fallback = 0)
    {
        double v;
        bool found = TryNumber(name, out v, out long l, out bool isInt);
        field = found ? (isInt ? unchecked((uint)l) : (uint)v) : fallback;
        return found;
    }

    public bool GetField(out long field, string name, long fallback = 0)
    {
        double v;
        bool found = TryNumber(name, out v, out long l, out bool isInt);
        field = found ? (isInt ? l : (long)v) : fallback;
        return found;
    }

    public bool GetField(out float field, string name, float fallback = 0f)
    {
        double v;
        bool found = TryNumber(name, out v, out long l, out bool isInt);
        field = found ? (isInt ? l : (float)v) : fallback;
        return found;
    }

    /// <summary>Reads true/false; a number reads as true when it is not 0, a string when it says "true".</summary>
    public bool GetField(out bool field, string name, bool fallback = false)
    {
        JSONObject v = GetField(name);
        bool parsed;
        if (v != null && v.type == Type.BOOL)
        {
            field = v.b;
            return true;
        }
        if (v != null && v.type == Type.NUMBER)
        {
            field = v.useInt ? v.i != 0 : v.d != 0;
            return true;
        }
        if (v != null && v.type == Type.STRING && bool.TryParse(v.str, out parsed))
        {
            field = parsed;
            return true;
        }
        field = fallback;
        return false;
    }

    /// <summary>Reads a string; a number, bool, object or array gives its JSON text.</summary>
    public bool GetField(out string field, string name, string fallback = null)
    {
        JSONObject v = GetField(name);
        if (v == null || v.type == Type.NULL)
        {
            field = fallback;
            return false;
        }
        field = v.type == Type.STRING ? v.str : v.Print();
        return true;
    }

    // GetField(ref x, name[, fail]): sets the field only when found; otherwise calls fail.
    public bool GetField(ref string field, string name, FieldNotFound fail = null)
    {
        return Keep(GetField(out string v, name, field), ref field, v, name, fail);
    }

    // ---- printing ----

    public string Print(bool pretty = false)
    {
        var sb = new StringBuilder();
        Stringify(sb, pretty, 0);
        return sb.ToString();
    }

    public override string ToString()
    {
        return Print();
    }

    // ---- internals ----

    private int IndexOf(string name)
    {
        return type == Type.OBJECT ? keys.IndexOf(name) : -1;
    }

    private static bool Keep<T>(bool found, ref T field, T value, string name, FieldNotFound fail)
    {
        if (found)
        {
            field = value;
        }
        else if (fail != null)
        {
            fail(name);
        }
        return found;
    }

    private bool TryNumber(string name, out double v, out long l, out bool isInt)
    {
        JSONObject jo = GetField(name);
        v = 0;
        l = 0;
        isInt = false;
        if (jo == null)
        {
            return false;
        }
        switch (jo.type)
        {
            case Type.NUMBER:
                isInt = jo.useInt;
                l = jo.i;
                v = jo.useInt ? jo.i : jo.d;
                return true;
            case Type.BOOL:
                isInt = true;
                l = jo.b ? 1 : 0;
                return true;
            case Type.STRING:
                if (long.TryParse(jo.str, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                {
                    isInt = true;
                    return true;
                }
                return double.TryParse(jo.str, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
            default:
                return false;
        }
    }

    private void SetInt(long value)
    {
        type = Type.NUMBER;
        useInt = true;
        i = value;
        n = value;
        d = value;
    }

    private void SetReal(double value)
    {
        type = Type.NUMBER;
        useInt = false;
        d = value;
        n = (float)value;
        i = double.IsNaN(value) || double.IsInfinity(value) ? 0 : (long)value;
    }

    private void Absorb(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                type = Type.OBJECT;
                foreach (JProperty p in ((JObject)token).Properties())
                {
                    var child = new JSONObject();
                    child.Absorb(p.Value);
                    keys.Add(p.Name);
                    list.Add(child);
                }
                break;
            case JTokenType.Array:
                type = Type.ARRAY;
                foreach (JToken item in (JArray)token)
                {
                    var child = new JSONObject();
                    child.Absorb(item);
                    list.Add(child);
                }
                break;
            case JTokenType.Integer:
                object raw = ((JValue)token).Value;
                if (raw is long || raw is int)
                {
                    SetInt(System.Convert.ToInt64(raw, CultureInfo.InvariantCulture));
                }
                else
                {
                    SetReal(System.Convert.ToDouble(raw, CultureInfo.InvariantCulture));
                }
                break;
            case JTokenType.Float:
                SetReal(System.Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture));
                break;
            case JTokenType.Boolean:
                type = Type.BOOL;
                b = (bool)token;
                break;
            case JTokenType.Null:
            case JTokenType.Undefined:
                type = Type.NULL;
                break;
            default:
                type = Type.STRING;
                str = (string)token;
                break;
        }
    }

    private void Stringify(StringBuilder sb, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.STRING:
                Quote(sb, str);
                break;
            case Type.NUMBER:
                sb.Append(NumberText());
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool isObject = type == Type.OBJECT;
                sb.Append(isObject ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0)
                    {
                        sb.Append(',');
                    }
                    if (pretty)
                    {
                        sb.Append('\n').Append('\t', depth + 1);
                    }
                    if (isObject)
                    {
                        Quote(sb, k < keys.Count ? keys[k] : k.ToString(CultureInfo.InvariantCulture));
                        sb.Append(pretty ? ": " : ":");
                    }
                    if (list[k] == null)
                    {
                        sb.Append("null");
                    }
                    else
                    {
                        list[k].Stringify(sb, pretty, depth + 1);
                    }
                }
                if (pretty && list.Count > 0)
                {
                    sb.Append('\n').Append('\t', depth);
                }
                sb.Append(isObject ? '}' : ']');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    private string NumberText()
    {
        if (useInt)
        {
            return i.ToString(CultureInfo.InvariantCulture);
        }
        // NaN and infinities print as bare NaN, Infinity and -Infinity here, whereas JSONObject
        // prints them as the quoted strings "NaN", "INFINITY" and "NEGINFINITY".
        if (double.IsNaN(d))
        {
            return "NaN";
        }
        if (double.IsInfinity(d))
        {
            return d > 0 ? "Infinity" : "-Infinity";
        }
        // A value that came from a float prints in its short float form (0.1f gives 0.1).
        return (double)(float)d == d
            ? ((float)d).ToString("R", CultureInfo.InvariantCulture)
            : d.ToString("R", CultureInfo.InvariantCulture);
    }

    private static void Quote(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s ?? string.Empty)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < 0x20 || c == '\u2028' || c == '\u2029')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
    }
}
