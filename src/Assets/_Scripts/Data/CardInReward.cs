/*
 * A card given as a reward, carrying the level and state of the copy and returning that level's
 * evo through GetEvo.
 */
using System;
using UnityEngine;
using static RestClient;

public class CardInReward : Card {

    protected int level;
    protected String state = "";

    public int Level => level;
    public string State => state;


    public CardInReward(Data data) : base(data) {
        SetData(data);
    }

    public CardEvo GetEvo() {
        return GetEvo(level);
    }
}
