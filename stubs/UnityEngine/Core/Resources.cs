// Stand-in for Unity's UnityEngine.Resources and TextAsset: Load finds a prefab the host registered
// under the path, a TextAsset read from <Resources.RootPath>/<path>.<any extension>, or, for art and
// sound with no file, a blank placeholder of the asked type named by the path's last part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text
        {
            get { return new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class Resources
    {
        private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        private static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        /// <summary>The folder data files are read from (default: Resources next to the program).</summary>
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Host helper: makes an asset loadable under a path. A GameObject becomes a prefab
        /// template (outside every scene, only cloned by Instantiate).</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                Object.MarkAsAsset(go);
            }
            registered[path] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            if (registered.TryGetValue(path, out Object asset) && asset)
            {
                if (type.IsInstanceOfType(asset))
                {
                    return asset;
                }
                if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(type))
                {
                    return prefab.GetComponent(type);
                }
            }
            if (loaded.TryGetValue((path, type), out Object cached) && cached)
            {
                return cached;
            }
            Object result = null;
            string last = path.Substring(path.LastIndexOf('/') + 1);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path);
                if (file != null)
                {
                    result = new TextAsset(File.ReadAllBytes(file)) { name = last };
                }
            }
            else if (!type.IsAbstract && !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
                && type.GetConstructor(Type.EmptyTypes) != null)
            {
                // Unity returns null when nothing is stored at the path. Here, any concrete Object
                // type with a parameterless constructor that is neither a GameObject nor a
                // component gets a new blank instance, which is then cached like a loaded asset.
                result = (Object)Activator.CreateInstance(type);
                result.name = last;
            }
            if (result != null)
            {
                loaded[(path, type)] = result;
            }
            return result;
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(RootPath, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string baseName = Path.GetFileName(full);
            // Any extension is accepted, and when several files share the base name, the first one
            // listed wins. Unity loads a TextAsset only from its text-asset file types.
            foreach (string file in Directory.GetFiles(dir, baseName + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == baseName)
                {
                    return file;
                }
            }
            return null;
        }

        internal static void Reset()
        {
            registered.Clear();
            loaded.Clear();
        }
    }
}
