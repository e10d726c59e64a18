// Stand-in for Behavior Designer's tree deserialization (the editor's serialized behavior source),
// replaced by a plain JSON tree file:
//   { "variables": { "Name": { "type": "SharedFloat", "value": 0.5 }, ... },
//     "root": { "type": "Sequence", "name": "optional", "fields": { ... }, "children": [ ... ] } }
// "type" is a type name looked up in every loaded assembly (the game's tasks are global; built-in
// tasks and shared variable types may be given without their namespace). "fields" sets the task's
// fields: numbers, bools, strings, enums by name, Vector2/Vector3/Color as arrays. A shared field
// given as { "name": "Var" } is bound to the tree variable Var (made on first use when the file does
// not declare it); any other value gives the field its own unshared variable with that value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    internal static class TreeLoader
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        public static Task Load(string json, Behavior owner, Dictionary<string, SharedVariable> variables, List<Task> allTasks)
        {
            JObject tree = JObject.Parse(json);
            JObject declared = tree["variables"] as JObject;
            if (declared != null)
            {
                foreach (JProperty property in declared.Properties())
                {
                    if (variables.ContainsKey(property.Name))
                    {
                        continue;
                    }
                    Type type = ResolveType((string)property.Value["type"], typeof(SharedVariable));
                    SharedVariable variable = (SharedVariable)Activator.CreateInstance(type);
                    JToken value = property.Value["value"];
                    if (value != null)
                    {
                        variable.SetValue(ToValue(value, ValueTypeOf(type)));
                    }
                    variable.Name = property.Name;
                    variables[property.Name] = variable;
                }
            }
            JObject root = tree["root"] as JObject;
            if (root == null)
            {
                throw new FormatException("the tree file has no \"root\" task");
            }
            return Build(root, owner, variables, allTasks);
        }

        private static Task Build(JObject node, Behavior owner, Dictionary<string, SharedVariable> variables, List<Task> allTasks)
        {
            Type type = ResolveType((string)node["type"], typeof(Task));
            Task task = (Task)Activator.CreateInstance(type);
            task.Owner = owner;
            task.FriendlyName = (string)node["name"] ?? type.Name;
            allTasks.Add(task);
            JObject fields = node["fields"] as JObject;
            if (fields != null)
            {
                foreach (JProperty property in fields.Properties())
                {
                    FieldInfo field = FindField(type, property.Name);
                    if (field == null)
                    {
                        throw new FormatException(type.Name + " has no field " + property.Name);
                    }
                    object value = FieldValue(field.FieldType, property.Value, variables);
                    field.SetValue(task, value);
                    SharedVariable shared = value as SharedVariable;
                    if (shared != null && shared.IsShared)
                    {
                        task.Bindings.Add(new KeyValuePair<FieldInfo, SharedVariable>(field, shared));
                    }
                }
            }
            // Shared fields the file leaves out get their own unshared variable, so .Value works.
            for (Type t = type; t != null && t != typeof(Task); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(FieldFlags))
                {
                    if (typeof(SharedVariable).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && field.GetValue(task) == null)
                    {
                        field.SetValue(task, Activator.CreateInstance(field.FieldType));
                    }
                }
            }
            JArray children = node["children"] as JArray;
            if (children != null)
            {
                ParentTask parent = task as ParentTask;
                if (parent == null)
                {
                    throw new FormatException(type.Name + " cannot have children");
                }
                foreach (JToken child in children)
                {
                    parent.Children.Add(Build((JObject)child, owner, variables, allTasks));
                }
            }
            return task;
        }

        private static object FieldValue(Type fieldType, JToken token, Dictionary<string, SharedVariable> variables)
        {
            if (!typeof(SharedVariable).IsAssignableFrom(fieldType))
            {
                return ToValue(token, fieldType);
            }
            JObject reference = token as JObject;
            if (reference != null && reference["name"] != null)
            {
                string name = (string)reference["name"];
                SharedVariable variable;
                if (!variables.TryGetValue(name, out variable))
                {
                    if (fieldType.IsAbstract)
                    {
                        throw new FormatException("variable " + name + " must be declared with its type");
                    }
                    variable = (SharedVariable)Activator.CreateInstance(fieldType);
                    variable.Name = name;
                    variables[name] = variable;
                }
                if (!fieldType.IsInstanceOfType(variable))
                {
                    throw new FormatException("variable " + name + " is a " + variable.GetType().Name + ", not a " + fieldType.Name);
                }
                return variable;
            }
            SharedVariable own = (SharedVariable)Activator.CreateInstance(fieldType);
            own.SetValue(ToValue(token, ValueTypeOf(fieldType)));
            return own;
        }

        private static Type ValueTypeOf(Type sharedType)
        {
            PropertyInfo value = sharedType.GetProperty("Value");
            return value != null ? value.PropertyType : typeof(object);
        }

        private static object ToValue(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
            }
            if (type == typeof(Vector3))
            {
                return new Vector3((float)token[0], (float)token[1], (float)token[2]);
            }
            if (type == typeof(Vector2))
            {
                return new Vector2((float)token[0], (float)token[1]);
            }
            if (type == typeof(Color))
            {
                JArray rgba = (JArray)token;
                return new Color((float)rgba[0], (float)rgba[1], (float)rgba[2], rgba.Count > 3 ? (float)rgba[3] : 1f);
            }
            return token.ToObject(type);
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, FieldFlags);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        // Finds a type by its full name, or by its short name in the Behavior Designer namespaces.
        private static Type ResolveType(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new FormatException("a node or variable has no \"type\"");
            }
            Type type;
            if (!typeCache.TryGetValue(name, out type))
            {
                type = Search(name);
                if (type == null)
                {
                    // The game's assembly may not be loaded yet when its first tree is built.
                    foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    {
                        try
                        {
                            Assembly.Load(AssemblyName.GetAssemblyName(file));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    type = Search(name);
                }
                typeCache[name] = type;
            }
            if (type == null || !baseType.IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new FormatException("unknown or unusable " + baseType.Name + " type '" + name + "'");
            }
            return type;
        }

        private static Type Search(string name)
        {
            string[] candidates = { name, "BehaviorDesigner.Runtime.Tasks." + name, "BehaviorDesigner.Runtime." + name };
            foreach (string candidate in candidates)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(candidate);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            return null;
        }
    }
}
