/*
 * Describes one card as a value type. CardData(bool) builds a placeholder for a card not yet
 * revealed, and CardData(Dictionary) parses the full server dictionary, which is also kept in
 * DataRaw. Evolutions become CardEvo objects that GetEvo looks up by level, and related cards
 * become CardRelation entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static RestClient;

/// <summary>
/// Because this is a struct, assigning a CardData copies its fields, but the lists and dictionaries
/// it holds are references shared between the copies.
/// </summary>
public struct CardData {
    private int id;
    private String name;
    private int clanID;
    private int levelMin;
    private int levelMax;
    private String rarity;
    private Dictionary<String, object> description;
    private bool isMeteora;
    private bool isNoel;
    private bool isMiss;
    private int factionID;
    private String EFC;
    private string tourney;
    private Player artist;
    private List<CardEvo> evos;
    private long timestampAvailable;
    private long timestampLastUpdate;

    private long nextEvoReleaseTime;

    private List<CardRelation> relations;

    private Dictionary<string, object> dataRaw;

    public int ID { get => id; }
    public string Name { get => name; }
    public int ClanID { get => clanID; }
    public int LevelMin { get => levelMin; }
    public int LevelMax { get => levelMax; }
    public string Rarity { get => rarity; }
    public Dictionary<String, object> Description { get => description; }
    public bool IsMeteora => isMeteora;
    public bool IsNoel => isNoel;
    public bool IsMiss => isMiss;
    public int FactionID => factionID;
    public string Efc => EFC;
    public string Tourney => tourney;
    public Player Artist => artist;
    public List<CardEvo> Evos => evos;
    public long TimestampAvailable => timestampAvailable;
    public long TimestampLastUpdate => timestampLastUpdate;
    public long NextEvoReleaseTime => nextEvoReleaseTime;

    public List<CardRelation> Relations => relations;

    public Dictionary<string, object> DataRaw => dataRaw;

    /// <summary>
    /// Placeholder for a hidden card: name and description are ??? and clanID is -999, and the
    /// artist and the single level-1 evo come from their own hidden constructors. Relations is an
    /// empty list here, while the parsing constructor can leave it null.
    /// </summary>
    public CardData(bool hidden) {
        this.dataRaw = new Dictionary<string, object>();
        this.id = 0;
        this.name = "???";
        this.clanID = -999;
        this.levelMin = 1;
        this.levelMax = 1;
        this.rarity = "c";
        this.description = new Dictionary<string, object>() { { "???", "???" } };
        this.isMeteora = false;
        this.isNoel = false;
        this.isMiss = false;
        this.factionID = 1;
        this.EFC = "";
        this.tourney = "";
        this.artist = new Player(hidden);
        this.evos = new List<CardEvo>() { new CardEvo(hidden) };
        this.timestampAvailable = 0;
        this.timestampLastUpdate = 0;
        this.nextEvoReleaseTime = 0;
        this.relations = new List<CardRelation>();
    }

    /// <summary>
    /// Every key read through the indexer is required: a missing one throws KeyNotFoundException,
    /// and a null name, rarity or EFC throws on ToString. Only tourney and related_to are optional.
    /// Numbers go through Convert, so boxed values of other numeric types are accepted.
    /// </summary>
    public CardData(Dictionary<string, object> data) {
        this.dataRaw = data;
        this.id = System.Convert.ToInt32(data["id"]);
        this.name = data["name"].ToString();
        this.clanID = System.Convert.ToInt32(data["clanID"]);
        this.levelMin = System.Convert.ToInt32(data["levelMin"]);
        this.levelMax = System.Convert.ToInt32(data["levelMax"]);
        this.rarity = data["rarity"].ToString();
        this.description = data["description"] as Dictionary<string, object>;
        // These are unboxing casts, so each value must be a boxed bool; a string such as "true"
        // throws InvalidCastException.
        this.isMeteora = (bool)data["isMeteora"];
        this.isNoel = (bool)data["isNoel"];
        this.isMiss = (bool)data["isMiss"];
        this.factionID = System.Convert.ToInt32(data["factionID"]);
        this.EFC = data["EFC"].ToString();
        this.tourney = data.ContainsKey("tourney") ? data["tourney"].ToString() : "";
        this.artist = new Player(new Data(data["artist"]));
        this.evos = new List<CardEvo>();
        // evos is a dictionary keyed by level text, e.g. {"1": {...}, "2": {...}}, giving one
        // CardEvo with Level 1 and one with Level 2. The list follows the dictionary's enumeration
        // order and is not sorted by level.
        foreach (KeyValuePair<string, object> pair in data["evos"] as Dictionary<string, object>) {
            this.evos.Add(new CardEvo(System.Convert.ToInt32(pair.Key), new Data(pair.Value as Dictionary<string, object>)));
        }
        this.timestampAvailable = System.Convert.ToInt64(data["timestampAvailable"]);
        this.timestampLastUpdate = System.Convert.ToInt64(data["timestampLastUpdate"]);
        this.nextEvoReleaseTime = System.Convert.ToInt64(data["next_evo_release_time"]);
        // Without related_to, Relations is null rather than empty, so callers must check for null.
        if (data.ContainsKey("related_to")) {
            this.relations = new List<CardRelation>();
            foreach (object rData in data["related_to"] as List<object>) {
                var d = new Data(rData);
                this.relations.Add(new CardRelation(d.Get<int>("id_character_to"), d.Get<int>("id_relation")));
            }
        }
        else {
            relations = null;
        }
    }

    /// <summary>
    /// Linear search for the first evo whose Level equals l. It returns null when none matches,
    /// e.g. level 2 on a hidden placeholder, which has only a level-1 evo.
    /// </summary>
    public CardEvo GetEvo(int l) {
        foreach (CardEvo evo in this.evos) {
            if (evo.Level == l)
                return evo;
        }
        return null;
    }
}
