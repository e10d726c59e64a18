using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battlefield's objectives: rune stones, mercenary camps, a treasure, trees, power-up spawn
/// points and the arena borders, and the power-up prefab's data.
/// </summary>
public static partial class Game
{
    static partial void ObjectivesTable()
    {
        Dictionary<string, object> t = Builder.Table;
        t["Treasure.GoldAmount"] = 100;
        t["GuiGameResult.spritesNation"] = 3;
        t["PowerUp.buffs"] = new Json(@"[{""BuffType"": ""Attack"", ""buffValue"": 25}, {""BuffType"": ""Defense"", ""buffValue"": 25},
            {""BuffType"": ""Speed"", ""buffValue"": 25}, {""BuffType"": ""Energy"", ""buffValue"": 50}]");
        Builder.PrefabBuilders["PowerUp"] += go => go.AddComponent<Visibility>();
        // The forest's vignette starts clear; it fades in while the army hides.
        t["ShowHideVignetteHideInTrees.vignetteImage"] = (Func<Component, object>)(owner =>
        {
            UnityEngine.UI.Image image = Builder.Make("Vignette", owner.transform, typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
            image.color = Color.clear;
            return image;
        });
        // Border collisions need a solid swarm body; its trigger neighbours still raise triggers.
        Builder.PrefabBuilders["Swarm"] += go => go.transform.Find("SwarmCenter/ColliderSize/WholeSwarm").GetComponent<SphereCollider>().isTrigger = false;
    }

    static partial void BuildObjectives()
    {
        Objective("RuneStone", typeof(RuneStone), new Vector3(50f, 0f, 50f), new Vector3(-50f, 0f, -50f));
        Objective("MercenaryCamp", typeof(MercenaryCamp), new Vector3(-50f, 0f, 50f), new Vector3(50f, 0f, -50f));
        Objective("Treasure", typeof(Treasure), Vector3.zero);
        // A forest of eight trees north of the centre, enough to hide an army of a hundred.
        for (int i = 0; i < 8; i++)
        {
            GameObject tree = Builder.Make("Tree", null, typeof(SpriteRenderer));
            tree.transform.position = new Vector3(0f, 0f, 100f) + Quaternion.Euler(0f, 45f * i, 0f) * new Vector3(4f, 0f, 0f);
            GameObject trunk = Builder.Make("Trunk", tree.transform, typeof(SpriteRenderer), typeof(Rigidbody));
            trunk.GetComponent<Rigidbody>().isKinematic = true;
            Trigger(trunk, 4f, typeof(HideSwarmInTree), typeof(Visibility));
        }
        GameObject[] points = new GameObject[4];
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = Builder.Make("PowerUpSpawnPoint" + i, null);
            points[i].transform.position = Quaternion.Euler(0f, 90f * i, 0f) * new Vector3(0f, 0f, 90f);
        }
        Builder.Set(UnityEngine.Object.FindObjectOfType<PowerUpController>(), "powerUpSpawnPoints", points);
        foreach (string side in new[] { "Left", "Right", "Top", "Bottom" })
        {
            GameObject border = Builder.Make("Border" + side, null, typeof(BoxCollider), typeof(AiBorderCollision));
            bool vertical = side == "Left" || side == "Right";
            int sign = side == "Right" || side == "Top" ? 1 : -1;
            border.transform.position = vertical ? new Vector3(sign * 150f, 0f, 0f) : new Vector3(0f, 0f, sign * 150f);
            border.GetComponent<BoxCollider>().size = vertical ? new Vector3(10f, 10f, 320f) : new Vector3(320f, 10f, 10f);
        }
    }

    /// <summary>
    /// A conquer object at each position, tagged as BattlefieldInfo looks for it, with its own
    /// trigger, animator and state interface.
    /// </summary>
    static void Objective(string tag, Type type, params Vector3[] positions)
    {
        foreach (Vector3 position in positions)
        {
            GameObject go = Builder.Make(tag, null, typeof(SpriteRenderer), typeof(Animator), typeof(PhotonView));
            go.tag = tag;
            go.transform.position = position;
            Trigger(go, 8f, type, typeof(Visibility));
            Builder.Make("UIConquerObject", go.transform, typeof(UIConquerObject));
        }
    }
}

/// <summary>
/// Tells its object's scripts that their renderer is seen, as Unity does once a camera sees it:
/// the host's camera looks at the whole battlefield, so an enabled renderer is always seen.
/// </summary>
public class Visibility : MonoBehaviour
{
    private bool started;

    private void Start()
    {
        started = true;
        SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
    }

    private void OnEnable()
    {
        if (started)
        {
            SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnDisable()
    {
        SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
    }
}
