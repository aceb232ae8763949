using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the clans of the game (built from ClansDB's data) and their sprites.
/// Clans[0] is the clan "All clans" (ID 0) used by the clan selectors.
/// </summary>
public class ClansMng : MonoBehaviour
{
    public static ClansMng Instance;

    private List<Clan> clans = new List<Clan>();

    public List<Clan> Clans
    {
        get { return clans; }
    }

    public ClansMng()
    {
        Instance = this;
    }

    /// <summary>
    /// Loads all the clans data (resources, saved files and server updates) and builds the clans list.
    /// </summary>
    public void LoadClans(Action cb)
    {
        ClansDB.Instance.GetAllClansData((List<Data> clansData) =>
        {
            foreach (Data data in clansData)
            {
                Clan clan = GetClan(data.Get<int>("id"));
                if (clan != null)
                {
                    // Keep the same instance: cards and views hold it
                    clan.SetData(data);
                }
                else
                {
                    clans.Add(new Clan(data));
                }
            }

            if (GetClan(0) == null)
            {
                clans.Add(new Clan(0, "All"));
            }
            clans.Sort((a, b) => a.ID.CompareTo(b.ID));

            if (cb != null)
            {
                cb();
            }
        });
    }

    public Clan GetClan(int id)
    {
        return clans.FirstOrDefault(c => c.ID == id);
    }

    public Clan GetClan(string codename)
    {
        return clans.FirstOrDefault(c => (c.ID <= 0 || c.Name != null) && c.GetCodename() == codename);
    }

    public Sprite GetClanSprite(Clan clan, bool daytime = false)
    {
        return LoadClanSprite("Icons", clan, daytime);
    }

    public Sprite GetClanSpriteLow(Clan clan, bool daytime = false)
    {
        return LoadClanSprite("IconsLow", clan, daytime);
    }

    public Sprite GetClanFullSprite(Clan clan, bool daytime = false)
    {
        return LoadClanSprite("Full", clan, daytime);
    }

    public Sprite GetClanFullSpriteLow(Clan clan, bool daytime = false)
    {
        return LoadClanSprite("FullLow", clan, daytime);
    }

    public Sprite GetClanQGSprite(Clan clan)
    {
        return LoadClanSprite("QG", clan, false);
    }

    public Sprite GetClanBackground(Clan clan)
    {
        return LoadClanSprite("Backgrounds", clan, false);
    }

    /// <summary>
    /// Sprites are in Resources/Clans/{folder}/{codename}; with daytime, a clan whose night bonus is the current one
    /// takes its "{codename}_night" sprite when there is one.
    /// </summary>
    private Sprite LoadClanSprite(string folder, Clan clan, bool daytime)
    {
        if (clan == null)
        {
            return null;
        }
        string path = "Clans/" + folder + "/" + clan.GetCodename();
        Sprite sprite = null;
        if (daytime && clan.NightBonus != null && clan.GetCurrentBonus() == clan.NightBonus)
        {
            sprite = Resources.Load<Sprite>(path + "_night");
        }
        return sprite != null ? sprite : Resources.Load<Sprite>(path);
    }
}
