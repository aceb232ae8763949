/*
 * A card as played in a battle, with its slot, round results, pillz spent, attack, power, damage,
 * ability, bonus, level and state. SetSpecificData parses the raw values and copies them into the
 * Verified fields only when they are in range. The public properties read the Verified fields, so
 * an out-of-range update leaves the last accepted value visible.
 */
using System;
using UnityEngine;
using static RestClient;

public class CardInBattle : Card {

    protected long inBattleID;
    protected int posInBattle;
    /// <summary>
    /// -1 marks a value not yet received. The raw fields start at -1, while their Verified
    /// counterparts start at 0.
    /// </summary>
    protected int roundPlayed = -1;
    protected bool roundWon;
    protected int pillzUsedVerified;
    protected int pillzUsed = -1;
    protected bool isPlayerCard;
    protected int roundAttack = -1;
    protected int roundAttackVerified;
    protected int roundPower = -1;
    protected int roundPowerVerified;
    protected int roundDamage = -1;
    protected int roundDamageVerified;
    protected bool isFury;
    protected bool extraRound;
    protected int mockCharacterID = -1;
    protected int infiltratedClanID = -1;
    protected Ability ability;
    protected Ability bonus;
    protected int level;
    protected String state = "";
    protected int serial;

    public long InBattleID => inBattleID;
    public int PosInBattle { get => posInBattle; set => posInBattle = value; }
    public int RoundPlayed => roundPlayed;
    public bool RoundWon => roundWon;
    public int PillzUsed => pillzUsedVerified;
    public bool IsPlayerCard { get => isPlayerCard; set => isPlayerCard = value; }
    public int RoundAttack => roundAttackVerified;
    public int RoundPower => roundPowerVerified;
    public int RoundDamage => roundDamageVerified;
    public bool IsFury => isFury;
    public bool ExtraRound => extraRound;
    public int MockCharacterID => mockCharacterID;
    public int InfiltratedClanID => infiltratedClanID;
    /// <summary>
    /// A missing ability or bonus is replaced on first read by a stored placeholder built from the
    /// text No ability or No bonus through T._, so these getters never return null.
    /// </summary>
    public Ability Ability {
        get { if (ability == null)
                ability = new Ability(T._("No ability"), false); return ability; }
    }
    public Ability Bonus {
        get { if (bonus == null)
                bonus = new Ability(T._("No bonus"), true); return bonus; }
    }
    public int Level => level;
    public string State => state;
    public int Serial => serial;

    public CardInBattle(Data data) : base(data) {

    }

    public override void SetData(Data data) {
        base.SetData(data);
    }

    /// <summary>
    /// Each key is tested by its own if, and every key then also goes to base.SetSpecificData.
    /// Attack, power and damage are accepted from 0 up, but pillz only from 1 up; e.g. pillzUsed 3
    /// followed by 0 leaves PillzUsed at 3.
    /// </summary>
    protected override void SetSpecificData(String key, object value) {
        if (key.Equals("roundAttack")) {
            roundAttack = System.Convert.ToInt32(value);
            if (roundAttack >= 0) roundAttackVerified = roundAttack;
        }
        if (key.Equals("roundPower")) {
            roundPower = System.Convert.ToInt32(value);
            if (roundPower >= 0) roundPowerVerified = roundPower;
        }
        if (key.Equals("roundDamage")) {
            roundDamage = System.Convert.ToInt32(value);
            if (roundDamage >= 0) roundDamageVerified = roundDamage;
        }
        if (key.Equals("pillzUsed")) {
            pillzUsed = System.Convert.ToInt32(value);
            if (pillzUsed >= 1) pillzUsedVerified = pillzUsed;
        }
        // These keys are capitalized Ability and Bonus. The bonus is built with true as the second
        // argument, and the ability with false.
        if (key.Equals("Ability")) {
            ability = new Ability(new Data(value), false);
        }
        if (key.Equals("Bonus")) {
            bonus = new Ability(new Data(value), true);
        }
        base.SetSpecificData(key, value);
    }


    public CardEvo GetEvo() {
        return GetEvo(level);
    }

}
