// Stand-in for I2 Localization (I2.Loc): LocalizationManager, ScriptLocalization and the string extension
// Get(). Terms and languages come from the game's data file Resources/I2Terms.json, loaded through the
// engine's Resources.Load<TextAsset>("I2Terms"): {"languages":[{"name","code"}...],"terms":{term:[one
// text per language]}}. The first language (English) is the default; a term the file lacks, or that has
// no text in the current language, comes back as the term itself.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static List<string> languages;
        private static Dictionary<string, string[]> terms;
        private static int current;

        public static string CurrentLanguage
        {
            get
            {
                Load();
                return languages.Count > 0 ? languages[current] : "";
            }
            set
            {
                Load();
                int index = languages.FindIndex(l => string.Equals(l, value, System.StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    current = index;
                }
            }
        }

        public static List<string> GetAllLanguages()
        {
            Load();
            return new List<string>(languages);
        }

        public static string GetTranslation(string Term)
        {
            Load();
            string[] texts;
            if (Term != null && terms.TryGetValue(Term, out texts) && current < texts.Length && !string.IsNullOrEmpty(texts[current]))
            {
                return texts[current];
            }
            return Term;
        }

        private static void Load()
        {
            if (languages != null)
            {
                return;
            }
            languages = new List<string>();
            terms = new Dictionary<string, string[]>();
            TextAsset asset = Resources.Load<TextAsset>("I2Terms");
            if (asset == null)
            {
                Debug.LogWarning("I2: Resources/I2Terms not found; terms are shown as they are.");
                return;
            }
            JObject root = JObject.Parse(asset.text);
            foreach (JToken language in (JArray)root["languages"])
            {
                languages.Add((string)language["name"]);
            }
            foreach (JProperty term in ((JObject)root["terms"]).Properties())
            {
                terms[term.Name] = term.Value.ToObject<string[]>();
            }
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTranslation(Term);
        }
    }

    public static class LocalizationExtensions
    {
        // "Rank".Get() is the translation of the term "Rank".
        public static string Get(this string term)
        {
            return LocalizationManager.GetTranslation(term);
        }
    }
}
