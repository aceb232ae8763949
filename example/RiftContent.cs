using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What the Rift's scene, prefab and asset files would hold (they are not here), set on a scene's roots
/// before the roots are activated, as Unity deserializes a whole scene before any Awake / OnEnable:
/// the skill tree of RiftView (a RiftSkillPrefab per skill of the tree and the links between them, in a scroll view),
/// the stage environments of the RiftEnvironmentsDB asset, and in the Rift scene its prefabs as assets (not scene
/// objects) with their sprite / material lists as long as the ids that index them, and the groups that hold some of
/// their parts (reached through a parent by the code).</summary>
public static class RiftContent
{
    // The skill tree as laid out in the Home scene: (skill, the skill before it).
    static readonly (int id, int before)[] skillTree = { (1, 0), (2, 1), (10, 2), (3, 1), (5, 3), (4, 1), (24, 4), (30, 1), (31, 30) };

    static readonly (RiftConfig.STAGE stage, RiftConfig.ENVIRONMENT env, string name)[] environments =
    {
        (RiftConfig.STAGE.NORMAL, RiftConfig.ENVIRONMENT.UNKNOWN, "Clint City streets"),
        (RiftConfig.STAGE.VARIABLE, RiftConfig.ENVIRONMENT.UNKNOWN, "Dominion"),
        (RiftConfig.STAGE.VARIABLE, RiftConfig.ENVIRONMENT.GHOSTOWN, "Ghostown"),
        (RiftConfig.STAGE.MIRROR, RiftConfig.ENVIRONMENT.UNKNOWN, "Mirror hall"),
        (RiftConfig.STAGE.FIRECAMP, RiftConfig.ENVIRONMENT.UNKNOWN, "Campfire"),
        (RiftConfig.STAGE.LEADER, RiftConfig.ENVIRONMENT.UNKNOWN, "Leaders' hideout"),
        (RiftConfig.STAGE.SHIELD_FACTORY, RiftConfig.ENVIRONMENT.UNKNOWN, "Shield factory"),
        (RiftConfig.STAGE.OCULUS, RiftConfig.ENVIRONMENT.UNKNOWN, "Oculus sanctuary"),
        (RiftConfig.STAGE.TRAINING, RiftConfig.ENVIRONMENT.UNKNOWN, "Training room"),
    };

    /// <summary>A scene's roots: all made first, filled, then activated (views that the scene keeps hidden stay so).</summary>
    public static void Scene(params Type[] roots)
    {
        var made = roots.Select(t => { var go = new GameObject(t.Name); go.SetActive(false); go.AddComponent(t); return go; }).ToList();
        foreach (var go in made)
        {
            foreach (var v in go.GetComponentsInChildren<RiftView>(true)) SkillTree(v);
            foreach (var m in go.GetComponentsInChildren<RiftEnvironmentsMng>(true)) Environments(m);
            foreach (var s in go.GetComponentsInChildren<RiftScene>(true)) Prefabs(s);
        }
        for (int i = 0; i < made.Count; i++) made[i].SetActive(!Runtime.StartsHidden(roots[i]));
    }

    static void SkillTree(RiftView view)
    {
        var viewport = (RectTransform)Get(view, "skillTreeViewportRT");
        var scroll = viewport.gameObject.AddComponent<ScrollRect>();
        var content = (RectTransform)new GameObject("Content").transform;
        content.SetParent(viewport, false);
        scroll.content = content;
        scroll.viewport = viewport;
        foreach (var (id, before) in skillTree)
        {
            var node = new GameObject("Skill" + id);
            node.transform.SetParent(content, false);
            Set(node.AddComponent<RiftSkillPrefab>(), "skillID", id);
            if (before == 0) continue;
            var link = new GameObject("Link" + before + "-" + id);
            link.transform.SetParent(content, false);
            var l = link.AddComponent<RiftSkillLinkPrefab>();
            Set(l, "beforeSkillID", before);
            Set(l, "afterSkillID", id);
        }
    }

    static void Environments(RiftEnvironmentsMng mng)
    {
        var db = (RiftEnvironmentsDB)Get(mng, "riftEnvironmentsDB");
        var list = environments.Select(e =>
        {
            object env = new RiftEnvironmentsDB.RiftEnvironment();
            Set(env, "stageType", e.stage);
            Set(env, "environmentType", e.env);
            Set(env, "environmentPrefabName", e.stage.ToString().ToLowerInvariant());
            Set(env, "environmentDisplayName", e.name);
            return (RiftEnvironmentsDB.RiftEnvironment)env;
        }).ToArray();
        Set(db, "riftEnvironments", list);
    }

    // The prefabs' lists, as long as the ids that index them: perks (PERK_TYPE, rarities and their prismatic
    // variants), cards (rarities, leader, oculus; 5 stars), factions (FACTION), map stations (difficulties 0-4, stage types, weathers), winrate bubbles (7 duels), end of run rewards (reward types);
    // and the groups that the code reaches through a parent (a card's bonus bubble, the fight button).
    static void Prefabs(RiftScene scene)
    {
        var perk = Prefab<RiftPerkPrefab>(scene, "riftPerkPrefab");
        Grow(perk, "perksSprites", 12);
        Grow(perk, "perksRaritiesMats", 11);
        foreach (var name in new[] { "riftCardPrefab", "riftHiddenCardPrefab" })
        {
            var card = Prefab<RiftCardPrefab>(scene, name);
            Grow(card, "rarities", 7);
            Grow(card, "stars", 5);
            Nest(((Component)Get(card, "infoText")).transform, "InfoBubble");
        }
        var infos = Get(scene, "otherInfosInRiftUI");
        foreach (var name in new[] { "factionInfosPrefab", "smallFactionInfosPrefab" })
            Grow(Prefab<RiftFactionInfosPrefab>(infos, name), "factionLogos", 9);
        var path = Prefab<RiftPathPrefab>(Get(scene, "riftMapUI"), "riftPathPrefab");
        Grow(path, "difficulties", 5);
        Nest(((GameObject[])Get(path, "difficulties")).Select(d => d.transform).ToArray(), "Difficulties");
        Grow(path, "stageTypeSprites", 3);
        Grow(path, "weatherSprites", 11);
        Grow(Get(scene, "middleInfosInRiftUI"), "winrates", 7);
        Grow(Prefab<RewardResultPrefab>(Get(scene, "resultInRiftUI"), "rewardResultPrefab"), "bgSprites", 7);
        Nest(((Component)Get(scene, "fightBtnText")).transform, "FightButton").gameObject.AddComponent<Button>();
    }

    // Puts objects under a new group in their parent (the bubble / button / row that holds them in the prefab).
    static Transform Nest(Transform item, string group) => Nest(new[] { item }, group);
    static Transform Nest(Transform[] items, string group)
    {
        var g = new GameObject(group).transform;
        g.SetParent(items[0].parent, false);
        foreach (var t in items) t.SetParent(g, false);
        return g;
    }

    // A prefab field: a prefab asset (not an object of the scene) carrying its component.
    static T Prefab<T>(object owner, string field) where T : Component
    {
        var asset = Resources.Load<GameObject>("Rift/Prefabs/" + owner.GetType().Name + "/" + field);
        Set(owner, field, asset);
        return asset.GetComponent<T>();
    }

    static FieldInfo Field(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) return f;
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }
    static object Get(object o, string name) => Field(o, name).GetValue(o);
    static void Set(object o, string name, object value) => Field(o, name).SetValue(o, value);

    // Lengthens a list of sprites / materials / objects to n, the new items made like the first ones.
    static void Grow(object o, string name, int n)
    {
        var list = (System.Collections.IList)Get(o, name);
        var et = list is Array a ? a.GetType().GetElementType() : list.GetType().GetGenericArguments()[0];
        var items = list.Cast<object>().ToList();
        var owner = ((Component)o).gameObject;
        for (int i = items.Count; i < n; i++)
        {
            if (et == typeof(GameObject)) { var go = new GameObject(name + i); go.transform.SetParent(owner.transform, false); items.Add(go); }
            else if (typeof(Component).IsAssignableFrom(et)) { var go = new GameObject(name + i); go.transform.SetParent(owner.transform, false); items.Add(go.AddComponent(et)); }
            else items.Add(Activator.CreateInstance(et, true));
        }
        if (list is Array) { var arr = Array.CreateInstance(et, n); for (int i = 0; i < n; i++) arr.SetValue(items[i], i); Set(o, name, arr); }
        else { list.Clear(); foreach (var item in items) list.Add(item); }
    }
}
