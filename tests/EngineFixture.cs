using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The in-process tests share the static engine, so they run one at a time in this collection.
/// </summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
}

/// <summary>
/// Starts the game in this process as the host does (the start scene's controllers with their
/// data, balancing from the backend), on a fresh engine and PlayerPrefs file.
/// </summary>
public static class EngineFixture
{
    /// <summary>
    /// A start with these PlayerPrefs (JSON); by default the tutorial is done, so no tutorial
    /// match opens. Returns once the save has loaded.
    /// </summary>
    public static void Start(string prefs = "{\"TutorialStep\": 6}")
    {
        EngineLoop.Reset();
        // What an earlier start left: its prefab templates and the handlers its objects added to
        // the game's static events.
        ((IDictionary)typeof(Builder).GetField("prefabs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        foreach (FieldInfo field in Game.Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
        {
            if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && !field.FieldType.ContainsGenericParameters)
            {
                field.SetValue(null, null);
            }
        }
        string path = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(path, prefs);
        PlayerPrefs.FilePath = path;
        Game.Start();
        EngineLoop.Advance(1f);
        Assert.True(SaveController.Instance.SavegameLoaded);
    }
}
