// Stand-in for the FullSerializer plug-in (namespace FullSerializer): fsJsonParser parses JSON text
// into fsData, and fsSerializer fills an object of a given type from it, following FullSerializer's
// member rules (public fields and get/set properties, plus non-public fields marked
// [SerializeField]; [NonSerialized] ones skipped; lists and arrays are replaced, not appended to;
// enums by name or number). The work is handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
    /// <summary>A parsed JSON value.</summary>
    public sealed class fsData
    {
        internal readonly JToken Token;

        internal fsData(JToken token)
        {
            Token = token ?? JValue.CreateNull();
        }

        public override string ToString()
        {
            return Token.ToString(Formatting.None);
        }
    }

    /// <summary>The outcome of a parse or (de)serialization, with its messages.</summary>
    public struct fsResult
    {
        /// <summary>
        /// Only one message is kept and there are no warnings here, unlike FullSerializer's
        /// fsResult, which collects several messages and can succeed while carrying warnings.
        /// </summary>
        private bool failed;
        private string message;

        public static readonly fsResult Success = new fsResult();

        public static fsResult Fail(string message)
        {
            return new fsResult { failed = true, message = message };
        }

        public bool Succeeded { get { return !failed; } }

        public bool Failed { get { return failed; } }

        public string FormattedMessages { get { return message ?? string.Empty; } }

        /// <summary>Throws when the operation failed.</summary>
        public fsResult AssertSuccess()
        {
            if (failed)
            {
                throw new Exception(FormattedMessages);
            }
            return this;
        }
    }

    public static class fsJsonParser
    {
        /// <summary>Parses JSON text; throws when it is not valid JSON.</summary>
        public static fsData Parse(string input)
        {
            try
            {
                using (var reader = new JsonTextReader(new StringReader(input ?? string.Empty)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    return new fsData(JToken.Load(reader));
                }
            }
            catch (JsonException e)
            {
                throw new Exception("fsJsonParser: " + e.Message, e);
            }
        }
    }

    /// <summary>
    /// This class only reads: it has no TrySerialize, whereas FullSerializer's fsSerializer can
    /// also turn objects into fsData.
    /// </summary>
    public class fsSerializer
    {
        private static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new fsMemberRules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new fsAnimationCurveConverter() }
        });

        /// <summary>
        /// Fills result from data. When result is null a new storageType is made with its
        /// parameterless constructor (so members the data leaves out keep their initial values).
        /// </summary>
        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            if (data == null || storageType == null)
            {
                return fsResult.Fail("fsSerializer: no data or no type");
            }
            try
            {
                JToken token = data.Token;
                if (token.Type == JTokenType.Object && !storageType.IsValueType
                    && Json.ContractResolver.ResolveContract(storageType) is JsonObjectContract)
                {
                    object target = result ?? CreateInstance(storageType);
                    using (JsonReader reader = token.CreateReader())
                    {
                        Json.Populate(reader, target);
                    }
                    result = target;
                }
                else
                {
                    result = token.ToObject(storageType, Json);
                }
                return fsResult.Success;
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException
                                      || e is FormatException || e is OverflowException || e is MissingMethodException)
            {
                return fsResult.Fail("fsSerializer: cannot read " + storageType.Name + ": " + e.Message);
            }
        }

        private static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }

    /// <summary>FullSerializer's choice of members, for Newtonsoft.</summary>
    internal sealed class fsMemberRules : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                       | BindingFlags.DeclaredOnly;
            for (Type t = objectType; t != null && t != typeof(object) && !IsEngineObjectBase(t); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (field.IsDefined(typeof(CompilerGeneratedAttribute), false) || field.IsDefined(typeof(NonSerializedAttribute), false)
                        || field.IsInitOnly)
                    {
                        continue;
                    }
                    if (field.IsPublic || field.IsDefined(typeof(UnityEngine.SerializeField), true))
                    {
                        members.Add(field);
                    }
                }
                foreach (PropertyInfo property in t.GetProperties(flags))
                {
                    // Any property with a public getter and setter is taken here, and the
                    // fsProperty and fsIgnore attributes are not looked at; FullSerializer's
                    // default rules skip properties that are not auto-properties and honour those
                    // attributes.
                    if (property.GetIndexParameters().Length == 0 && property.GetGetMethod() != null
                        && property.GetSetMethod() != null)
                    {
                        members.Add(property);
                    }
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            property.Ignored = false;
            return property;
        }

        // The engine's own component classes (Object, Component, Behaviour, MonoBehaviour) carry no data
        // of the game's.
        private static bool IsEngineObjectBase(Type t)
        {
            return t.Namespace == "UnityEngine" && typeof(UnityEngine.Object).IsAssignableFrom(t);
        }
    }

    /// <summary>
    /// Reads an AnimationCurve in FullSerializer's shape:
    /// {"keys":[{"time":..,"value":..,"inTangent":..,"outTangent":..},...], ...}.
    /// </summary>
    internal sealed class fsAnimationCurveConverter : JsonConverter
    {
        public override bool CanWrite { get { return false; } }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(UnityEngine.AnimationCurve);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            JToken keys = token.Type == JTokenType.Array ? token : token["keys"];
            var frames = new List<UnityEngine.Keyframe>();
            if (keys is JArray array)
            {
                foreach (JToken key in array)
                {
                    frames.Add(new UnityEngine.Keyframe(Number(key, "time"), Number(key, "value"),
                        Number(key, "inTangent"), Number(key, "outTangent")));
                }
            }
            return new UnityEngine.AnimationCurve(frames.ToArray());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private static float Number(JToken key, string name)
        {
            JToken v = key[name];
            return v == null || v.Type == JTokenType.Null ? 0f : v.Value<float>();
        }
    }
}
