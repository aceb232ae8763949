/*
 * Builds the rift screen's side panels that list the player's and the opponent's leader card and
 * faction groups, rebuilding them from RiftMng's current rift on each refresh. A refresh first
 * destroys every child of both layouts, then finds the leaders, tallies each hand's non-blocked
 * faction cards into normal and prismatic counts, and instantiates an info prefab for each count
 * that reaches the faction's first bonus threshold. On the player side the new tally is also
 * compared with the previous one to collect factions that have just crossed a bonus threshold. A
 * coroutine then glows the player's cards of each such faction and plays its sound, one faction
 * every 1.5 seconds. FactionCount holds the per-faction tallies and orders them by faction ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable 0649

public class OtherInfosInRiftUI : MonoBehaviour
{
    // --- Layouts ---
    [SerializeField] Transform opponentInfosLayout;
    [SerializeField] Transform playerInfosLayout;

    // --- Prefabs ---
    [Header("Prefabs")]
    [SerializeField] GameObject leaderInfosPrefab;
    [SerializeField] GameObject factionInfosPrefab;

    // --- Prefabs ---
    [Header("Small prefabs")]
    [SerializeField] GameObject smallLeaderInfosPrefab;
    [SerializeField] GameObject smallFactionInfosPrefab;

    // --- Player ---
    SortedDictionary<int, FactionCount> factionsInPlayerHand;
    /// <summary>
    /// Tally from the previous player check. CheckForNewFactionsBonuses compares against it and
    /// then replaces it with the current dictionary. It starts empty, so on the first check every
    /// faction counts as absent.
    /// </summary>
    SortedDictionary<int, FactionCount> oldFactionsInPlayerHand = new SortedDictionary<int, FactionCount>();
    RiftCard leaderInPlayerHand;
    bool isLeaderInPlayerHandBlocked;
    List<int> newFactionsBonuses = new List<int>();
    /// <summary>
    /// Factions whose bonus threshold was newly reached. AnimateNewFactions consumes this list and
    /// empties it when it finishes.
    /// </summary>
    public List<int> NewFactionsBonuses { get => newFactionsBonuses; set => newFactionsBonuses = value; }
    /// <summary>
    /// Stays true until the first CheckForNewFactionsBonuses call. That call discards what it
    /// found, so the starting hand triggers no glows or jingles.
    /// </summary>
    bool isFirstNewFactionBonusCheck = true;

    // --- Opponent ---
    SortedDictionary<int, FactionCount> factionsInOpponentHand;
    RiftCard leaderInOpponentHand;

    /// <summary>
    /// Set by each public refresh. It picks the compact or the full prefabs for every entry
    /// instantiated until the next refresh.
    /// </summary>
    bool isSmall;
    /// <summary>
    /// Handle of the animation coroutine, passed by ref when the coroutine is started.
    /// </summary>
    Coroutine animateNewFactionsCr;

    // ---------------------
    // --- Both --- 
    // ---------------------
    public void Refresh(bool small)
    {
        // Leaders are instantiated before factions, so in each layout the leader entry comes
        // before the faction entries.
        isSmall = small;

        ClearFactions();
        RefreshLeaders();
        RefreshFactions();
    }

    public void RefreshPlayerInfos(bool small)
    {
        // ClearFactions empties both layouts, but only the player side is rebuilt here. The
        // opponent panel stays empty until the next full Refresh.
        isSmall = small;

        ClearFactions();

        GetLeaderInPlayerHand();
        DisplayLeaderInPlayerHand();
        CalculateFactionsInPlayerHand();
        DisplayFactionsInPlayerHand();

        CheckForNewFactionsBonuses();
    }

    void RefreshFactions()
    {
        // CheckForNewFactionsBonuses has to run after CalculateFactionsInPlayerHand because it
        // reads the fresh tally and then stores it as the old one.
        CalculateFactionsInPlayerHand();
        DisplayFactionsInPlayerHand();
        CheckForNewFactionsBonuses();

        CalculateFactionsInOpponentHand();
        DisplayFactionsInOpponentHand();
    }

    // ---------------------
    // --- Player --- 
    // ---------------------
    void CalculateFactionsInPlayerHand()
    {
        // A new dictionary is allocated on every call, so oldFactionsInPlayerHand still points at
        // the previous tally instead of being overwritten.
        factionsInPlayerHand = new SortedDictionary<int, FactionCount>();
        bool isBlocked = false;

        foreach (var card in RiftMng.Instance.CurrentRift.PlayerHand.Cards)
        {
            isBlocked = false;

            // Cards with FactionID 0 or below, 7 or 8 are left out of the tally. ID 7 is the one
            // the leader lookups search for.
            if (card.FactionID > 0 && card.FactionID != 7 && card.FactionID != 8)
            {
                // The card is blocked when any stage variable at its position has ID 4 and
                // AffectsPlayer set. The loops keep scanning after a match, which leaves the flag
                // true.
                foreach (var stageSet in RiftMng.Instance.CurrentRift.Stage.StageVariablesSets)
                {
                    foreach (var stageVariable in stageSet.StageVariables)
                    {
                        if (stageVariable.Position == card.Position && stageVariable.AffectsPlayer && stageVariable.ID == 4)
                        {
                            isBlocked = true;
                        }
                    }
                }

                if (!isBlocked)
                {
                    if (!factionsInPlayerHand.ContainsKey(card.FactionID))
                    {
                        factionsInPlayerHand.Add(card.FactionID, new FactionCount(card.FactionID, 0, 0));
                    }

                    // A null or empty State counts as normal and any other State as prismatic. Two
                    // plain cards and one card with a State in the same faction give NormalCount 2
                    // and PrismaticCount 1.
                    if (string.IsNullOrEmpty(card.State))
                    {
                        factionsInPlayerHand[card.FactionID].NormalCount++;
                    }
                    else
                    {
                        factionsInPlayerHand[card.FactionID].PrismaticCount++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Computes the tally first if no refresh has built it yet. A non-empty state checks prismatic
    /// counts, otherwise normal counts. A faction qualifies when that count reaches the Count of
    /// its first bonus, so every faction needs at least one bonus entry. Results come out in
    /// descending faction ID because FactionCount compares by ID.
    /// </summary>
    public List<int> GetPlayerFactionsWithBonusEnabled(string state)
    {
        if (factionsInPlayerHand == null)
        {
            CalculateFactionsInPlayerHand();
        }

        List<int> factionsID = new List<int>();

        foreach (KeyValuePair<int, FactionCount> pair in factionsInPlayerHand.OrderByDescending(key => key.Value))
        {
            if (!string.IsNullOrEmpty(state))
            {
                if (pair.Value.PrismaticCount >= RiftMng.Instance.GetFaction(pair.Key).Bonuses[0].Count && !factionsID.Contains(pair.Key))
                {
                    factionsID.Add(pair.Key);
                }
            }
            else
            {
                if (pair.Value.NormalCount >= RiftMng.Instance.GetFaction(pair.Key).Bonuses[0].Count && !factionsID.Contains(pair.Key))
                {
                    factionsID.Add(pair.Key);
                }
            }
        }

        return factionsID;
    }

    void DisplayFactionsInPlayerHand()
    {
        // A faction can add up to two entries, prismatic first and then normal, each shown only
        // when that count reaches the first bonus threshold. With a threshold of 3, normal 4 and
        // prismatic 1, one normal entry showing 4 appears.
        foreach (KeyValuePair<int, FactionCount> pair in factionsInPlayerHand.OrderByDescending(key => key.Value))
        {
            if (pair.Value.PrismaticCount >= RiftMng.Instance.GetFaction(pair.Key).Bonuses[0].Count)
            {
                GameObject factionInfosPrefabInstance = Instantiate(isSmall ? smallFactionInfosPrefab : factionInfosPrefab, playerInfosLayout, false);
                RiftFactionInfosPrefab riftFactionInfosPrefab = factionInfosPrefabInstance.GetComponent<RiftFactionInfosPrefab>();
                riftFactionInfosPrefab.SetFaction(RiftMng.Instance.GetFaction(pair.Key), pair.Value.PrismaticCount, true);
            }

            if (pair.Value.NormalCount >= RiftMng.Instance.GetFaction(pair.Key).Bonuses[0].Count)
            {
                GameObject factionInfosPrefabInstance = Instantiate(isSmall ? smallFactionInfosPrefab : factionInfosPrefab, playerInfosLayout, false);
                RiftFactionInfosPrefab riftFactionInfosPrefab = factionInfosPrefabInstance.GetComponent<RiftFactionInfosPrefab>();
                riftFactionInfosPrefab.SetFaction(RiftMng.Instance.GetFaction(pair.Key), pair.Value.NormalCount, false);
            }
        }
    }

    void CheckForNewFactionsBonuses()
    {
        // A faction is listed once when, for any of its bonuses, the current normal or prismatic
        // count reaches that bonus Count and the old tally either lacks the faction or was below
        // it. For example, with old normal 2, new normal 3 and bonus Counts 3 and 5, the first
        // bonus qualifies and the faction is added.
        foreach (KeyValuePair<int, FactionCount> pair in factionsInPlayerHand.OrderByDescending(key => key.Value))
        {
            foreach (var bonus in RiftMng.Instance.GetFaction(pair.Key).Bonuses)
            {
                if (pair.Value.PrismaticCount >= bonus.Count)
                {
                    if (!oldFactionsInPlayerHand.ContainsKey(pair.Key))
                    {
                        if (!newFactionsBonuses.Contains(pair.Key))
                        {
                            newFactionsBonuses.Add(pair.Key);
                        }
                    }
                    else
                    {
                        if (oldFactionsInPlayerHand[pair.Key].PrismaticCount < bonus.Count && !newFactionsBonuses.Contains(pair.Key))
                        {
                            newFactionsBonuses.Add(pair.Key);
                        }
                    }
                }

                if (pair.Value.NormalCount >= bonus.Count)
                {
                    if (!oldFactionsInPlayerHand.ContainsKey(pair.Key))
                    {
                        if (!newFactionsBonuses.Contains(pair.Key))
                        {
                            newFactionsBonuses.Add(pair.Key);
                        }
                    }
                    else
                    {
                        if (oldFactionsInPlayerHand[pair.Key].NormalCount < bonus.Count && !newFactionsBonuses.Contains(pair.Key))
                        {
                            newFactionsBonuses.Add(pair.Key);
                        }
                    }
                }
            }
        }

        // The next call to CalculateFactionsInPlayerHand allocates a new dictionary, so this
        // reference keeps the tally as it stands now.
        oldFactionsInPlayerHand = factionsInPlayerHand;

        // The first check only establishes a baseline, so anything it found is dropped before the
        // animation starts.
        if (isFirstNewFactionBonusCheck)
        {
            NewFactionsBonuses.Clear();
            isFirstNewFactionBonusCheck = false;
        }

        //Start animate coroutine
        Coroutines.SecureStart(AnimateNewFactions(),ref animateNewFactionsCr);
    }

    IEnumerator AnimateNewFactions()
    {
        // For each listed faction, every player card of that faction glows in the faction's colour
        // and the faction's jingle plays, then there is a 1.5 second wait. Three factions take 4.5
        // seconds in total.
        foreach (int factionID in newFactionsBonuses)
        {
            foreach (var playerCardPrefab in RiftScene.Instance.GetPlayerCards())
            {
                if (playerCardPrefab.Card.FactionID == factionID)
                {
                    playerCardPrefab.ShowGlowCardVFX(RiftConfig.GetFactionColor((RiftConfig.FACTION)factionID));
                }
            }

            SoundMng.Instance.PlaySFX("rift_factionjingle_" + factionID + "_*", 1f);
            yield return new WaitForSeconds(1.5f);
        }

        // After the last faction the list is emptied, so each crossing is animated once.
        NewFactionsBonuses.Clear();
    }

    // ---------------------
    // --- Opponent --- 
    // ---------------------
    void CalculateFactionsInOpponentHand()
    {
        factionsInOpponentHand = new SortedDictionary<int, FactionCount>();
        bool isBlocked = false;

        foreach (var card in RiftMng.Instance.CurrentRift.OpponentHand.Cards)
        {
            isBlocked = false;

            if (card.FactionID > 0 && card.FactionID != 7 && card.FactionID != 8)
            {
                foreach (var stageSet in RiftMng.Instance.CurrentRift.Stage.StageVariablesSets)
                {
                    foreach (var stageVariable in stageSet.StageVariables)
                    {
                        // This mirrors the player tally, except that a stage variable with ID 4
                        // blocks an opponent card only when AffectsPlayer is false.
                        if (stageVariable.Position == card.Position && !stageVariable.AffectsPlayer && stageVariable.ID == 4)
                        {
                            isBlocked = true;
                        }
                    }
                }

                if (!isBlocked)
                {
                    if (!factionsInOpponentHand.ContainsKey(card.FactionID))
                    {
                        factionsInOpponentHand.Add(card.FactionID, new FactionCount(card.FactionID, 0, 0));
                    }

                    if (string.IsNullOrEmpty(card.State))
                    {
                        factionsInOpponentHand[card.FactionID].NormalCount++;
                    }
                    else
                    {
                        factionsInOpponentHand[card.FactionID].PrismaticCount++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same selection rules as the player version, applied to the opponent tally.
    /// </summary>
    public List<int> GetOpponentFactionsWithBonusEnabled(string state)
    {
        if (factionsInOpponentHand == null)
        {
            CalculateFactionsInOpponentHand();
        }

        List<int> factionsID = new List<int>();

        foreach (KeyValuePair<int, FactionCount> pair in factionsInOpponentHand.OrderByDescending(key => key.Value))
        {
            if (!string.IsNullOrEmpty(state))
            {
                if (pair.Value.PrismaticCount >= RiftMng.Instance.GetFaction(pair.Key).Bonuses[0].Count && !factionsID.Contains(pair.Key))
                {
                    factionsID.Add(pair.Key);
                }
            }
            else
            {
                if (pair.Value.NormalCount >= RiftMng.Instance.GetFaction(pair.Key).Bonuses[0].Count && !factionsID.Contains(pair.Key))
                {
                    factionsID.Add(pair.Key);
                }
            }
        }

        return factionsID;
    }

    void DisplayFactionsInOpponentHand()
    {
        // Uses the same entry rules as the player display, but the entries go into the opponent
        // layout.
        foreach (KeyValuePair<int, FactionCount> pair in factionsInOpponentHand.OrderByDescending(key => key.Value))
        {
            if (pair.Value.PrismaticCount >= RiftMng.Instance.GetFaction(pair.Key).Bonuses[0].Count)
            {
                GameObject factionInfosPrefabInstance = Instantiate(isSmall ? smallFactionInfosPrefab : factionInfosPrefab, opponentInfosLayout, false);
                RiftFactionInfosPrefab riftFactionInfosPrefab = factionInfosPrefabInstance.GetComponent<RiftFactionInfosPrefab>();
                riftFactionInfosPrefab.SetFaction(RiftMng.Instance.GetFaction(pair.Key), pair.Value.PrismaticCount, true);
            }
            if (pair.Value.NormalCount >= RiftMng.Instance.GetFaction(pair.Key).Bonuses[0].Count)
            {
                GameObject factionInfosPrefabInstance = Instantiate(isSmall ? smallFactionInfosPrefab : factionInfosPrefab, opponentInfosLayout, false);
                RiftFactionInfosPrefab riftFactionInfosPrefab = factionInfosPrefabInstance.GetComponent<RiftFactionInfosPrefab>();
                riftFactionInfosPrefab.SetFaction(RiftMng.Instance.GetFaction(pair.Key), pair.Value.NormalCount, false);
            }
        }
    }

    // ---------------------
    // --- Leaders --- 
    // ---------------------
    void RefreshLeaders()
    {
        GetLeaderInPlayerHand();
        DisplayLeaderInPlayerHand();
        GetLeaderInOpponentHand();
        DisplayLeaderInOpponentHand();
    }

    void GetLeaderInPlayerHand()
    {
        // Takes the first FactionID 7 card and stops. The blocked flag is reset only when such a
        // card exists, and it is read only when a leader was found.
        foreach (var card in RiftMng.Instance.CurrentRift.PlayerHand.Cards)
        {
            if (card.FactionID == 7)
            {
                isLeaderInPlayerHandBlocked = false;

                foreach (var stageSet in RiftMng.Instance.CurrentRift.Stage.StageVariablesSets)
                {
                    foreach (var stageVariable in stageSet.StageVariables)
                    {
                        if (stageVariable.Position == card.Position && stageVariable.AffectsPlayer && stageVariable.ID == 4)
                        {
                            isLeaderInPlayerHandBlocked = true;
                        }
                    }
                }

                leaderInPlayerHand = card;
                return;
            }
        }

        leaderInPlayerHand = null;
    }

    void DisplayLeaderInPlayerHand()
    {
        if (leaderInPlayerHand != null)
        {
            GameObject leaderInfosPrefabInstance = Instantiate(isSmall ? smallLeaderInfosPrefab : leaderInfosPrefab, playerInfosLayout, false);
            RiftLeaderInfosPrefab riftLeaderInfosPrefab = leaderInfosPrefabInstance.GetComponent<RiftLeaderInfosPrefab>();
            riftLeaderInfosPrefab.ShowInfos(leaderInPlayerHand);

            // The leader's global bonus ability is shown when present. A blocked leader also gets
            // the locked marker.
            if (RiftMng.Instance.CurrentRift.PlayerLeaderBonusGlobalAbility != null)
            {
                riftLeaderInfosPrefab.DisplayBonus(RiftMng.Instance.CurrentRift.PlayerLeaderBonusGlobalAbility);
            }

            if (isLeaderInPlayerHandBlocked)
            {
                riftLeaderInfosPrefab.ShowLockedBonus();
            }
        }
    }

    void GetLeaderInOpponentHand()
    {
        // Takes the first FactionID 7 card. The opponent leader has no blocked check.
        foreach (var card in RiftMng.Instance.CurrentRift.OpponentHand.Cards)
        {
            if (card.FactionID == 7)
            {
                leaderInOpponentHand = card;
                return;
            }
        }

        leaderInOpponentHand = null;
    }

    void DisplayLeaderInOpponentHand()
    {
        if (leaderInOpponentHand != null)
        {
            GameObject leaderInfosPrefabInstance = Instantiate(isSmall ? smallLeaderInfosPrefab : leaderInfosPrefab, opponentInfosLayout, false);
            RiftLeaderInfosPrefab riftLeaderInfosPrefab = leaderInfosPrefabInstance.GetComponent<RiftLeaderInfosPrefab>();
            riftLeaderInfosPrefab.ShowInfos(leaderInOpponentHand);

            if (RiftMng.Instance.CurrentRift.OpponentLeaderBonusGlobalAbility != null)
            {
                riftLeaderInfosPrefab.DisplayBonus(RiftMng.Instance.CurrentRift.OpponentLeaderBonusGlobalAbility);
            }
        }
    }

    // ---------------------
    // --- Faction related --- 
    // ---------------------
    void ClearFactions()
    {
        // Destroys every leader and faction entry in both layouts. Unity's Destroy takes effect at
        // the end of the frame, so the old children still exist while a refresh appends new ones
        // after them.
        foreach (Transform infoTransform in opponentInfosLayout)
        {
            Destroy(infoTransform.gameObject);
        }

        foreach (Transform infoTransform in playerInfosLayout)
        {
            Destroy(infoTransform.gameObject);
        }
    }

    // ---------------------
    // --- ToolTips --- 
    // ---------------------
    public void OnStageToolTip()
    {
        // Each tooltip handler shows a fixed title and body through GenericToolTipView and reads
        // no panel state.
        GenericToolTipView.Instance.Show(T._("Stages"), T._("A run in The Rift consists of stages that progress until you run out of health points. Aside from some specific stages, each stage contains an opponent to defeat. You must defeat them to advance to the next stage using the map."));
    }

    public void OnFightsToolTip()
    {
        GenericToolTipView.Instance.Show(T._("Fights"), T._("The battle is very simple: when you click the Fight button, each character faces off against the one opposite it; the higher the win-rate, the more likely you are to win. Keep in mind that the outcome of these duels remains random if your win-rate isn't significant enough."));
    }

    public void OnCardsLeftToolTip()
    {
        GenericToolTipView.Instance.Show(T._("Cards left"), T._("At each pick step, 3 new characters are drawn. Their initial power is adjusted based on your progress in the run. The longer you last, the more powerful your draw will be. However, keep in mind that the same applies to your opponent."));
    }

    public void OnRewardsToolTip()
    {
        GenericToolTipView.Instance.Show(T._("Dimensional shards"), T._("The more you can accumulate, the more and better rewards you will receive. Additionally, with certain bonuses acquired through the skill tree, you can further increase the quantity of your rewards and unlock new types."));
    }

    public void OnPrismaticModeToolTip()
    {
        GenericToolTipView.Instance.Show(T._("Prismatic mode"), T._("Once your draw is empty and you unlocked the Prismatic mode skill, you enter Prismatic Mode. In this mode, everything and everyone is way more powerful."));
    }
}

/// <summary>
/// Mutable per-faction tally of normal and prismatic cards. CompareTo looks only at FactionID and
/// ignores the counts, so the OrderByDescending calls above sort factions by descending ID. Null,
/// or an object that is not a FactionCount, compares as smaller.
/// </summary>
public class FactionCount : IComparable
{
    // --- Serialized ---
    int factionID;
    int normalCount;
    int prismaticCount;

    // --- Getter/Setter ---
    public int FactionID
    {
        get
        {
            return factionID;
        }
    }

    public int NormalCount
    {
        get
        {
            return normalCount;
        }

        set
        {
            normalCount = value;
        }
    }

    public int PrismaticCount
    {
        get
        {
            return prismaticCount;
        }

        set
        {
            prismaticCount = value;
        }
    }

    public FactionCount(int id, int nC, int pC)
    {
        factionID = id;
        normalCount = nC;
        prismaticCount = pC;
    }

    public int CompareTo(object obj)
    {
        if (obj == null)
        {
            return 1;
        }

        FactionCount factionC = obj as FactionCount;

        if (factionC != null)
        {
            // The sign of the difference gives the order. Comparing ID 2 with ID 5 returns -3, so
            // 5 comes first in descending order.
            return factionID - factionC.factionID;
        }
        else
        {
            return 1;
        }
    }
}
