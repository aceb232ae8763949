/*
 * Holds the filters a mission places on characters, clans, rarities, battle rules and packs.
 * SetSpecificData handles only character entries that are given as a dictionary. Each such entry
 * appends its id to CharactersIDs and its clanID to ClansIDs, so the two lists stay index-aligned.
 */
using System.Collections.Generic;
using System;

public class MissionRequirements : ServerObject
{
    protected List<int> charactersIDs;
    protected List<int> clansIDs;
    protected List<string> rarities;
    protected List<int> battlerulesIDs;
    protected List<int> packsIDs;

    public List<int> CharactersIDs
    {
        get
        {
            return charactersIDs;
        }
    }

    public List<int> ClansIDs
    {
        get
        {
            return clansIDs;
        }
    }

    public List<RarityConfig.RARITIES> Rarities
    {
        get
        {
            List<RarityConfig.RARITIES> raritiesList = new List<RarityConfig.RARITIES>();
            // Builds a new list on every read, converting each stored rarity string through
            // RarityConfig.ToRarity in order. Changing the returned list leaves the stored strings
            // unchanged.
            foreach (string rarity in rarities)
            {
                raritiesList.Add(RarityConfig.ToRarity(rarity));
            }
            return raritiesList;
        }
    }

    public List<int> BattlerulesIDs
    {
        get
        {
            return battlerulesIDs;
        }
    }

    public List<int> PacksIDs
    {
        get
        {
            return packsIDs;
        }
    }

    public MissionRequirements(Data data){
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        // A charactersIDs value that is not a dictionary, such as a list, is skipped. Both lists
        // are created on the first matching entry and stay null until then.
        if (key.Equals("charactersIDs") && value is Dictionary<string, object>)
        {
            Data char_data = new Data(value);
            if (charactersIDs == null)
            {
                charactersIDs = new List<int>();
            }
            charactersIDs.Add(char_data.Get<int>("id"));

            if(clansIDs == null)
            {
                clansIDs = new List<int>();
            }
            clansIDs.Add(char_data.Get<int>("clanID"));
        }
    }
}
