/*
 * Registers what the battle scene and its prefabs give their fields. BattleTable writes
 * Builder.Table entries (prefab names, child component types, element counts, a maker function and
 * plain values), adds companion components to Builder.With and sets one builder delegate per
 * prefab name in Builder.PrefabBuilders. Game.Table calls it before any scene is built. Game.Start
 * then asks Builder.Prefab for every registered name; each template's build runs its delegate and
 * then fills the template's fields. The helpers below add trigger spheres, the free-soldier group,
 * the swarm group and the layered swarm colliders.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

/// <summary>
/// The battle's prefabs and what the battle scene gives their fields.
/// </summary>
public static partial class Game
{
    /// <summary>
    /// The Boid sprite-array fields; the loop in BattleTable gives each of them a count of four.
    /// </summary>
    static readonly string[] boidSprites =
    {
        "idleSprites", "attackSprites", "collectSprites", "deathSprites", "rangeAttackSprites", "runningSprites",
        "runningDownSprites", "runningUpSprites", "runningVerticalDownSprites", "runningVerticalUpSprites",
    };

    static partial void BattleTable()
    {
        Dictionary<string, object> t = Builder.Table;
        t["UnitCreator.FreeBoid"] = "FreeBoid";
        t["UnitCreator.RangeAttackTargetZonePref"] = "RangeAttackTargetZone";
        t["UnitCreator.HeroRangeAttackTargetZonePref"] = "HeroRangeAttackTargetZone";
        t["UnitCreator.botAi"] = "BotAi";
        t["UnitCreator.tutorialAi"] = "TutorialAi";
        t["SwarmsController.groupPrefab"] = "SwarmGroup";
        t["SwarmGroupController.fightTransferFxPrefab"] = "FightTransferFx";
        t["SwarmGroupController.tombStonePrefab"] = "Tombstone";
        // A component type makes a new child carrying a SpriteRenderer; listing the field in Shown
        // keeps that child active where the field takes the child object itself.
        t["SwarmGroupController.swarmTarget"] = typeof(SpriteRenderer);
        // Empty makes FillComponent skip the field entirely, leaving it as the component has it.
        t["SwarmGroupController.swarmGroupAiController"] = Builder.Empty;
        Builder.Shown.Add("SwarmGroupController.swarmTarget");
        t["SwarmController.SwarmStrength"] = typeof(SwarmStrength);
        t["SwarmController.SwarmBottom"] = typeof(SwarmBottom);
        // Children that Builder makes for these two component types get an Image added before the
        // component itself.
        Builder.With[typeof(SwarmBoidCount)] = new[] { typeof(UnityEngine.UI.Image) };
        Builder.With[typeof(ShowDeathVignette)] = new[] { typeof(UnityEngine.UI.Image) };
        t["SwarmController.ui"] = typeof(SetAlphaUI);
        Builder.Shown.Add("SwarmController.ui");
        t["LogoAnimationCanvas.connectingPlayerPrefab"] = "ConnectingPlayer";
        t["LeaderboardUI.leaderboardItemData"] = "LeaderboardItem";
        // The sign's label sits on the sign button, which the leaderboard shows and hides; the
        // final standings have none and show every row.
        t["LeaderboardUI.signText"] = (Func<Component, object>)(owner => (bool)Builder.Get(owner, "isFinalResult") ? null :
            Builder.Make("signText", Builder.Make("SignButton", owner.transform).transform, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>());
        // This applies to every Text child that Builder.Child makes, a button's label included;
        // objects made straight through Builder.Make, such as the sign text above, get no Outline.
        Builder.With[typeof(UnityEngine.UI.Text)] = new[] { typeof(UnityEngine.UI.Outline) };
        t["FightFxController.fightFxPrefab"] = "Fx";
        t["SwarmIndicatorController.armyIndicatorPrefab"] = "Indicator";
        t["SwarmIndicatorController.runeStoneIndicatorPrefab"] = "Indicator";
        t["SwarmIndicatorController.treasureIndicatorPrefab"] = "Indicator";
        // A value entry: Value hands it over unchanged only when the field's type can hold a
        // string array.
        t["PowerUpController.powerUps"] = new[] { "PowerUp" };
        // An int makes an array of that many elements named after the field plus an index; sprite
        // elements load from Placeholders/, e.g. sprites0 to sprites2 here.
        t["Mercenary.sprites"] = 3;
        t["GuiGameRespawn.guiGameRespawnItems"] = 3;
        t["SwarmStrength.swarmStrengthSprites"] = 10;
        foreach (string sprites in boidSprites)
        {
            t["Boid." + sprites] = 4;
        }
        string[] pools = { "Soldier1", "Soldier2", "Soldier3", "Hero1", "Hero2", "Hero3", "Catapult" };
        foreach (string pool in pools)
        {
            t["BoidPool.pooled" + pool + "Object"] = pool;
            // Each soldier pool holds 60 objects, and each hero pool and the catapult pool hold 4;
            // the object field names the prefab of the same name.
            t["BoidPool.pooled" + pool + "Amount"] = pool.StartsWith("Soldier") ? 60 : 4;
            // Plain assignment starts the chain for the name and the += lines append to it, so
            // each pool prefab gets SpriteRenderer, Animator and then Boid, in that order.
            Builder.PrefabBuilders[pool] = go => go.AddComponent<SpriteRenderer>();
            Builder.PrefabBuilders[pool] += go => go.AddComponent<Animator>();
            Builder.PrefabBuilders[pool] += go => go.AddComponent<Boid>();
        }
        Builder.PrefabBuilders["Fx"] = go => go.AddComponent<ParticleSystem>();
        List<FXPool.PoolEntry> effects = new List<FXPool.PoolEntry>();
        foreach (FXPool.PoolType type in Enum.GetValues(typeof(FXPool.PoolType)))
        {
            // Only InvincibleFX, LowEnergyFX and types whose names begin with
            // HeroFX_ProtectiveShield count as looping; they get a lifetime of 0, every other type
            // 2.
            bool looping = type == FXPool.PoolType.InvincibleFX || type == FXPool.PoolType.LowEnergyFX || type.ToString().StartsWith("HeroFX_ProtectiveShield");
            // Every pool type shares the one Fx template with two pooled copies; the Fx builder is
            // registered above, before this first request for it.
            effects.Add(new FXPool.PoolEntry { Type = type, Prefab = Builder.Prefab("Fx"), Amount = 2, Lifetime = looping ? 0f : 2f });
        }
        t["FXPool.pooledEffects"] = effects;

        Builder.PrefabBuilders["ConnectingPlayer"] = go => go.AddComponent<GuiConnectingPlayer>();
        Builder.PrefabBuilders["LeaderboardItem"] = go => go.AddComponent<CanvasGroup>();
        Builder.PrefabBuilders["LeaderboardItem"] += go => go.AddComponent<Valkyrie.LeaderboardItemData>();
        // The three indicator fields all name this prefab, so they share one cached template.
        Builder.PrefabBuilders["Indicator"] = go => go.AddComponent<RectTransform>();
        Builder.PrefabBuilders["Tombstone"] = go => go.AddComponent<Tombstone>();
        Builder.PrefabBuilders["FightTransferFx"] = go => go.AddComponent<SpriteRenderer>();
        Builder.PrefabBuilders["FightTransferFx"] += go => Builder.Make("Particles", go.transform, typeof(ParticleSystem));
        Builder.PrefabBuilders["FightTransferFx"] += go => go.AddComponent<FightTransferFx>();
        Builder.PrefabBuilders["BotAi"] = go => go.AddComponent<BehaviorTree>();
        Builder.PrefabBuilders["TutorialAi"] = go => go.AddComponent<BehaviorTree>();
        Builder.PrefabBuilders["RangeAttackTargetZone"] = go => Zone(go, typeof(RangeAttackTargetZone));
        Builder.PrefabBuilders["HeroRangeAttackTargetZone"] = go => Zone(go, typeof(HeroRangeAttackTargetZone));
        Builder.PrefabBuilders["FreeBoid"] = BuildFreeBoid;
        Builder.PrefabBuilders["PowerUp"] = go => Trigger(go, 3f, typeof(PhotonView), typeof(PowerUp));
        Builder.PrefabBuilders["SwarmGroup"] = BuildSwarmGroup;
        Builder.PrefabBuilders["Swarm"] = BuildSwarm;
    }

    /// <summary>
    /// Both range-attack zone prefabs: a trigger sphere of radius 10 carrying a PhotonView and the
    /// given zone component.
    /// </summary>
    static void Zone(GameObject go, Type zone)
    {
        Trigger(go, 10f, typeof(PhotonView), zone);
    }

    /// <summary>
    /// Adds a trigger sphere of that radius and the components.
    /// </summary>
    static void Trigger(GameObject go, float radius, params Type[] components)
    {
        // The sphere goes on first, then the components in the order passed, so the caller decides
        // which is added before which.
        SphereCollider sphere = go.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = radius;
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
    }

    /// <summary>
    /// A group of up to five free soldiers, each an idle sprite.
    /// </summary>
    static void BuildFreeBoid(GameObject go)
    {
        // The Mercenary sits beside a trigger of radius 3; its sprites array comes from the
        // table's count when the template is filled.
        Trigger(go, 3f, typeof(Mercenary));
        GameObject[] members = new GameObject[5];
        SpriteRenderer[] renderers = new SpriteRenderer[5];
        for (int i = 0; i < members.Length; i++)
        {
            members[i] = Builder.Make("Member" + i, go.transform, typeof(SpriteRenderer), typeof(SingleBoidIdleAnimation));
            renderers[i] = members[i].GetComponent<SpriteRenderer>();
        }
        // These arrays are already set when Fill later walks the template, and they have no table
        // entry, so Fill leaves them as built here.
        Builder.Set(go.GetComponent<Mercenary>(), "groupMembers", members);
        Builder.Set(go.GetComponent<Mercenary>(), "spriteRenderers", renderers);
    }

    static void BuildSwarmGroup(GameObject go)
    {
        // The network view and both controllers go on the root; range attack and vision get
        // children of their own, which the template's fill reaches through its children.
        go.AddComponent<PhotonView>();
        go.AddComponent<SwarmGroupController>();
        go.AddComponent<NetworkSwarmGroup>();
        Builder.Make("SwarmRangeAttack", go.transform, typeof(SwarmRangeAttack));
        Builder.Make("AiVision", go.transform, typeof(AiVision));
    }

    /// <summary>
    /// A swarm: its center carries the colliders, scaled by the swarm's radius, on the layers the
    /// fights (Swarm), taps, objectives and trees (WholeSwarm) and merges (MergeSwarm) look for.
    /// </summary>
    static void BuildSwarm(GameObject go)
    {
        go.AddComponent<PhotonView>();
        SwarmController swarm = go.AddComponent<SwarmController>();
        GameObject center = Builder.Make("SwarmCenter", go.transform, typeof(SwarmCenter));
        GameObject size = Builder.Make("ColliderSize", center.transform);
        Builder.Set(center.GetComponent<SwarmCenter>(), "colliderSize", size);
        // All three colliders hang under ColliderSize, so scaling that one object resizes them
        // together; the merge sphere has half the radius of the other two.
        Layer(Builder.Make("SwarmCollider", size.transform, typeof(SwarmCollider)), "Swarm", 1f);
        GameObject whole = Layer(Builder.Make("WholeSwarm", size.transform, typeof(SpriteRenderer), typeof(Rigidbody), typeof(WholeSwarmCollider)), "WholeSwarm", 1f);
        // Unity reports trigger contacts only when one side has a Rigidbody; making it kinematic
        // keeps physics from moving it.
        whole.GetComponent<Rigidbody>().isKinematic = true;
        Layer(Builder.Make("MergeCollider", size.transform, typeof(MergeSwarmCollider)), "MergeSwarm", 0.5f);
        Builder.Set(swarm, "SwarmCenter", center);
        Builder.Set(swarm, "wholeSwarmCollider", whole.GetComponent<WholeSwarmCollider>());
    }

    static GameObject Layer(GameObject go, string layer, float radius)
    {
        go.layer = LayerMask.NameToLayer(layer);
        SphereCollider sphere = go.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = radius;
        return go;
    }
}
