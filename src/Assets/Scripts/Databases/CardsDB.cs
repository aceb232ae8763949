/*
 * Caches card data in three layers: per-card JSON files under persistentDataPath, the in-memory
 * cardsData dictionary, and server API calls. GetCardData tries the file, then memory, then a
 * single-card fetch. GetLastCardsDataFromServer downloads every card changed since the stored
 * timestamp, page by page, then updates collectionCards, cardsData and the files, and records a
 * new timestamp. GetTimestampLastUpdate and CheckVersion wipe the cache folder when the game
 * version differs or the saved timestamp is not newer than the bundled one. The other members
 * compute collection counts, value and per-clan statistics, and fetch boosts and bank prices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class CardsDB : MonoBehaviour
{
    /// <summary>
    /// This is assigned in the constructor, so it points at the most recently constructed instance.
    /// </summary>
    public static CardsDB Instance;

    /// <summary>
    /// This has no initializer. It must be set through CollectionCards before the collection, save
    /// and statistics methods run, because they read it without a null check.
    /// </summary>
    private Dictionary<int, Card> collectionCards;
    public Dictionary<int, Card> CollectionCards
    {
        get
        {
            return collectionCards;
        }
        set
        {
            collectionCards = value;
        }
    }

    /// <summary>
    /// Keyed by card ID. File loads, single-card fetches and page downloads all write into it.
    /// </summary>
    private Dictionary<int, CardData> cardsData = new Dictionary<int, CardData>();
    public Dictionary<int, CardData> CardsData
    {
        get
        {
            return cardsData;
        }
    }

    /// <summary>
    /// LoadCardBoosts replaces this whole dictionary on each successful refresh.
    /// </summary>
    private Dictionary<int, CardBoost> cardsBoosts = new Dictionary<int, CardBoost>();
    public Dictionary<int, CardBoost> CardsBoosts
    {
        get
        {
            return cardsBoosts;
        }
    }

    public CardsDB()
    {
        Instance = this;

        cardsData = new Dictionary<int, CardData>();
    }

    /// <summary>
    /// Starts one GetCardData per collection card and counts toLoad down in each callback, calling
    /// cb once when it reaches 0. File, memory and id-0 answers arrive synchronously, so cb can
    /// fire inside the loop. An empty collection never calls cb, and neither does a failed server
    /// fetch.
    /// </summary>
    public void GetCollectionCardsData(Action cb)
    {
        int toLoad = collectionCards.Count;

        foreach (KeyValuePair<int, Card> pair in collectionCards)
        {
            GetCardData(pair.Value.ID, (CardData data) =>
            {
                // This reads cardsData rather than the callback argument. The id-0 placeholder and
                // a fetch without a "Character" entry are never stored, so those cards keep their
                // old data.
                if (cardsData.ContainsKey(pair.Value.ID))
                {
                    pair.Value.SetCardData(cardsData[pair.Value.ID]);
                }

                toLoad--;

                if (toLoad <= 0 && cb != null)
                {
                    cb();
                }
            });
        }
    }

    /// <summary>
    /// A synchronous variant that uses only what is already in cardsData. cb fires on the last
    /// entry, and never fires when the collection is empty.
    /// </summary>
    public void GetCollectionCardsDataFromCache(Action cb)
    {
        int toLoad = collectionCards.Count;

        foreach (KeyValuePair<int, Card> pair in collectionCards)
        {
            if (cardsData.ContainsKey(pair.Value.ID))
            {
                pair.Value.SetCardData(cardsData[pair.Value.ID]);
            }

            toLoad--;

            if (toLoad <= 0 && cb != null)
            {
                cb();
            }
        }
    }

    /// <summary>
    /// Lookup order: id 0 gets a new placeholder CardData(true), which is not cached. Next comes
    /// the file on disk, which also refreshes cardsData, then memory, then the server. The file
    /// wins over memory, so a cached card with a file is still read from disk.
    /// </summary>
    public void GetCardData(int id, Action<CardData> cb)
    {
        if (id == 0)
        {
            if (cb != null)
            {
                cb(new CardData(true));
            }

            return;
        }

        if (DoesCardFileExists(id))
        {
            if (cb != null)
            {
                cb(LoadCardDataFromFile(id));
            }

            return;
        }
        else if (cardsData.ContainsKey(id))
        {
            if (cb != null)
            {
                cb(cardsData[id]);
            }

            return;
        }

        GetCardFromServerByID(id, cb);
    }

    public bool DoesCardFileExists(int id)
    {
        // For example, id 42 resolves to persistentDataPath/Cards/42.json.
        return AcuteIO.DoesFileExists(Path.Combine(Application.persistentDataPath, GetCardsFolder() + id + ".json"));
    }

    public CardData LoadCardDataFromFile(int id)
    {
        string saveFile = AcuteIO.GetTextFromFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + id + ".json"));
        // An empty read returns CardData(null) and stores nothing.
        if (!saveFile.Equals(""))
        {
            CardData tempCard = new CardData(Json.Deserialize(saveFile) as Dictionary<string, object>);

            if (cardsData.ContainsKey(id))
            {
                cardsData[id] = tempCard;
            }
            else
            {
                cardsData.Add(id, tempCard);
            }

            return tempCard;
        }

        return new CardData(null);
    }

    /// <summary>
    /// On a missing or empty file this runs one full delta sync and then retries with ignoreServer
    /// true. The server is therefore hit at most once, and a second miss hands cb
    /// default(CardData).
    /// </summary>
    public void LoadCardDataFromFile(int id, Action<CardData> cb, bool ignoreServer = false)
    {
        string saveFile = AcuteIO.GetTextFromFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + id + ".json"));
        if (!saveFile.Equals(""))
        {
            CardData tempCard = new CardData(Json.Deserialize(saveFile) as Dictionary<string, object>);

            // Assigning through the indexer adds or replaces the entry, so no ContainsKey check is
            // needed.
            cardsData[id] = tempCard;

            if (cb != null)
            {
                cb(tempCard);
            }
        }
        else
        {
            if (ignoreServer)
            {
                Debug.Log("[DATA] Card with id " + id + " can't be fetched from server, skipping data");

                if (cb != null)
                {
                    cb(default(CardData));
                }
            }
            else
            {
                GetLastCardsDataFromServer(() =>
                {
                    LoadCardDataFromFile(id, cb, true);
                });
            }
        }
    }

    public void GetLastCardsDataFromServer(Action cb)
    {
        Debug.Log("[DATA] Fetching server for card data");

        // GetTimestampLastUpdate runs first and may clear the cache folder before the download
        // starts.
        GetCardsFromServerAtPage(new List<CardData>(), GetTimestampLastUpdate(), 0, (List<CardData> cards) =>
        {
            SaveNewCardsToFiles(cards);

            // The timestamp is written only when cards came back, so an empty delta leaves the old
            // one in place. The new value is the local AcuteUtils.Timestamp, not a server value.
            if (cards.Count > 0)
            {
                AcuteIO.WriteTextToFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + "Timestamp.txt"), AcuteUtils.Timestamp.ToString());
            }

            if (cb != null)
            {
                cb();
            }
        });
    }

    /// <summary>
    /// For each downloaded card, this asks ClansDB to refresh when its clan is unknown. It then
    /// updates the matching collection Card or adds a new one, updates cardsData, and writes the
    /// raw JSON that LoadCardDataFromFile later parses.
    /// </summary>
    private void SaveNewCardsToFiles(List<CardData> newCards)
    {
        foreach (CardData newCard in newCards)
        {
            // The clan refresh passes no callback, so the card is saved without waiting. Several
            // new cards from an unknown clan each start a refresh.
            if (ClansDB.Instance.ClansData != null && !ClansDB.Instance.ClansData.ContainsKey(newCard.ClanID))
            {
                ClansDB.Instance.GetLastClansDataFromServer(null);
            }

            // This is a linear search by Card ID. When nothing matches, FirstOrDefault on the
            // dictionary returns a default pair whose Value is null, hence the null check.
            Card tempCard = (collectionCards != null && collectionCards.Count > 0) ? collectionCards.FirstOrDefault(card => card.Value.ID == newCard.ID).Value : null;
            if (tempCard != null && tempCard.ID == newCard.ID)
            {
                tempCard.SetCardData(newCard);
            }
            else
            {
                collectionCards.Add(newCard.ID, new Card(newCard));
            }

            if (cardsData.ContainsKey(newCard.ID))
            {
                cardsData[newCard.ID] = newCard;
            }
            else
            {
                cardsData.Add(newCard.ID, newCard);
            }

            AcuteIO.WriteTextToFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + newCard.ID + ".json"), Json.Serialize(newCard.DataRaw));
        }
    }

    /// <summary>
    /// Fetches one card. On error it shows a popup and returns without calling cb. On success
    /// without a "Character" entry, cb gets default(CardData) and nothing is cached. This path
    /// never writes a file.
    /// </summary>
    private void GetCardFromServerByID(int id, Action<CardData> cb)
    {
        string apiMethod = "characters.getOne";
        Dictionary<string, object> apiParams = new Dictionary<string, object>
        {
            { "id", id }
        };

        API.DoSingleApiCall(new APICall(apiMethod, apiParams, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
                return;
            }

            // This clears the retry counter it shares with the page download.
            pageDownloadRetries = 0;

            CardData emptyCard = default(CardData);
            if (data.Exist("Character"))
            {
                emptyCard = new CardData(data.Get("Character") as Dictionary<string, object>);
            }

            if (data.Exist("Character")) cardsData[id] = emptyCard;

            if (cb != null)
            {
                cb(emptyCard);
            }
        }));
    }

    /// <summary>
    /// Shared by all page requests. After an error the page is retried while the count is below 2,
    /// and the count resets after every successful page. A page therefore gets three attempts:
    /// errors at counts 0 and 1 retry, an error at 2 shows the popup and cb is never called. After
    /// giving up, the count stays at 2 until a success resets it.
    /// </summary>
    private int pageDownloadRetries = 0;
    /// <summary>
    /// Requests page 0 first, then recurses with page + 1 into the same newCards list until
    /// hasNextPage is missing or false. Only then is the whole list passed to cb.
    /// </summary>
    private void GetCardsFromServerAtPage(List<CardData> newCards, long timestampLastUpdate, int page, Action<List<CardData>> cb)
    {
        string apiMethod = "characters.get";
        Dictionary<string, object> apiParams = new Dictionary<string, object>
        {
            { "page", page },
            { "timestampLastUpdate", timestampLastUpdate }
        };

        API.DoSingleApiCall(new APICall(apiMethod, apiParams, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                if (pageDownloadRetries < 2)
                {
                    pageDownloadRetries++;
                    GetCardsFromServerAtPage(newCards, timestampLastUpdate, page, cb);
                    return;
                }

                GenericPopupView.Instance.Show(T._("Error"), T._("An error occured while downloading characters data, please check your connection and restart the application"));
                return;
            }

            pageDownloadRetries = 0;

            if (data.Exist("Characters"))
            {
                foreach (object item in data.Get("Characters") as List<object>)
                {
                    CardData card = new CardData(item as Dictionary<string, object>);
                    newCards.Add(card);
                }
            }

            if (data.Exist("hasNextPage") && data.Get<bool>("hasNextPage"))
            {
                GetCardsFromServerAtPage(newCards, timestampLastUpdate, page + 1, cb);
                return;
            }

            if (cb != null)
            {
                cb(newCards);
            }
        }));
    }

    /// <summary>
    /// Runs CheckVersion, then reads the bundled timestamp from Resources. A missing asset gives
    /// "0", and unparsable text also gives 0. The saved timestamp is returned only if it is
    /// strictly greater. Otherwise, or when no file exists, the folder is cleared and the bundled
    /// value returned. For example, bundled 1000 and saved 900 clears and returns 1000, while saved
    /// 1500 returns 1500.
    /// </summary>
    public long GetTimestampLastUpdate()
    {
        CheckVersion();

        TextAsset ta = Resources.Load<TextAsset>(GetCardsFolder() + "Data/Timestamp");
        string timestampSave = (ta != null) ? ta.text : "0";

        long timestampDefault = 0;
        long.TryParse(timestampSave, out timestampDefault);

        string timestamp = AcuteIO.GetTextFromFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + "Timestamp.txt"));

        if (!timestamp.Equals(""))
        {
            long ts = 0;
            long.TryParse(timestamp, out ts);

            if (ts > timestampDefault)
            {
                return ts;
            }
            else
            {
                AcuteIO.ClearDirectory(Path.Combine(Application.persistentDataPath, GetCardsFolder()));
                // Clearing the directory also deletes Version.txt, so it is written again here.
                // Otherwise the next CheckVersion would see a mismatch and flush again.
                AcuteIO.WriteTextToFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + "Version.txt"), GameConfig.GAME_VERSION.ToString());
                return timestampDefault;
            }
        }
        else
        {
            AcuteIO.ClearDirectory(Path.Combine(Application.persistentDataPath, GetCardsFolder()));
            AcuteIO.WriteTextToFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + "Version.txt"), GameConfig.GAME_VERSION.ToString());
            return timestampDefault;
        }
    }

    private void CheckVersion()
    {
        string fileVersion = AcuteIO.GetTextFromFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + "Version.txt"));
        // Any difference between the file text and GAME_VERSION clears the folder, including a
        // missing or empty file.
        if (!fileVersion.Equals(GameConfig.GAME_VERSION))
        {
            Debug.Log("[VERSION] Version mismatch, flushing old data");

            AcuteIO.ClearDirectory(Path.Combine(Application.persistentDataPath, GetCardsFolder()));
            AcuteIO.WriteTextToFile(Path.Combine(Application.persistentDataPath, GetCardsFolder() + "Version.txt"), GameConfig.GAME_VERSION.ToString());
        }
        else
        {
            Debug.Log("[VERSION] Version checked, no need to flush cards/clans data");
        }
    }

    /// <summary>
    /// The same folder name prefixes both the persistent cache paths and the Resources path of the
    /// bundled timestamp.
    /// </summary>
    private string GetCardsFolder()
    {
        if (ServerConfig.IsDevBuild())
        {
            return "Cards_Dev/";
        }

        return "Cards/";
    }

    public int GetTotalOwnedDistinct()
    {
        // TotalOwned counts a card owned in any state.
        return CollectionCards.Where(c => c.Value.CollectionData.TotalOwned > 0).Count();
    }

    public int GetTotalCards()
    {
        return CollectionCards.Count();
    }

    /// <summary>
    /// Sums price times owned count over every card and every state in RarityConfig.STATES. For
    /// example, 2 owned at price 50 plus 1 owned at price 300 gives 400.
    /// </summary>
    public long GetTotalCollectionValue()
    {
        long total = 0;

        foreach (KeyValuePair<int, Card> card in collectionCards)
        {
            foreach (string state in RarityConfig.STATES)
            {
                total += card.Value.MarketData.GetPriceForState(state) * card.Value.CollectionData.GetOwnedForState(state);
            }
        }

        return total;
    }

    public int GetTotalOwnedDistinctOfClan(int clanID)
    {
        return CollectionCards.Where(c => c.Value.ClanID == clanID && c.Value.CollectionData.TotalOwned > 0).Count();
    }

    public int GetTotalCardsOfClan(int clanID)
    {
        return CollectionCards.Where(c => c.Value.ClanID == clanID).Count();
    }


    /// <summary>
    /// Builds display strings for one clan. The "X" keys hold "owned/total" and the "XPercent" keys
    /// hold a float ratio from 0 to 1, formatted with the current culture. totalOwnedPercent is the
    /// exception: a floored whole percent with a "%" sign.
    /// </summary>
    public Dictionary<string, string> GetAllClanCardsStats(int clanID)
    {
        Dictionary<string, string> stats = new Dictionary<string, string>();

        Dictionary<int, Card> cards = CollectionCards.Where(c => c.Value.ClanID == clanID).ToDictionary(c => c.Key, c => c.Value);

        int totalOwned = 0;

        int totalOwnedNormal = 0;

        int totalOwnedPrismatic = 0;
        int totalPrismatic = 0;

        int totalPrismaticCommonOwned = 0;
        int totalPrismaticCommon = 0;

        int totalPrismaticUncommonOwned = 0;
        int totalPrismaticUncommon = 0;

        int totalPrismaticRareOwned = 0;
        int totalPrismaticRare = 0;

        int totalPrismaticLegendaryOwned = 0;
        int totalPrismaticLegendary = 0;

        int totalCollectorOwned = 0;
        int totalCollectors = 0;

        int totalGoldenOwned = 0;
        int totalSapphireOwned = 0;
        int totalFrostOwned = 0;
        int totalWonderOwned = 0;

        foreach (KeyValuePair<int, Card> card in cards)
        {
            if (card.Value.CollectionData.TotalOwned > 0)
            {
                totalOwned++;
            }

            // "" is the plain state. "p" counts as golden for COLLECTOR cards and as prismatic for
            // every other rarity. "m1" to "m3" are counted only for COLLECTOR cards.
            if (card.Value.CollectionData.GetOwnedForState("") > 0)
            {
                totalOwnedNormal++;
            }

            if (card.Value.CollectionData.GetOwnedForState("p") > 0)
            {
                if (card.Value.Rarity == RarityConfig.RARITIES.COLLECTOR)
                {
                    totalGoldenOwned++;
                }
                else
                {
                    totalOwnedPrismatic++;
                }
            }

            if (card.Value.CollectionData.GetOwnedForState("m1") > 0 && card.Value.Rarity == RarityConfig.RARITIES.COLLECTOR)
            {
                totalSapphireOwned++;
            }

            if (card.Value.CollectionData.GetOwnedForState("m2") > 0 && card.Value.Rarity == RarityConfig.RARITIES.COLLECTOR)
            {
                totalFrostOwned++;
            }

            if (card.Value.CollectionData.GetOwnedForState("m3") > 0 && card.Value.Rarity == RarityConfig.RARITIES.COLLECTOR)
            {
                totalWonderOwned++;
            }

            // The totals here count every non-collector card of a rarity, whatever it owns. The
            // owned counts use TotalOwned in any state, not ownership of "p".
            switch (card.Value.Rarity)
            {
                case RarityConfig.RARITIES.COMMON:
                    totalPrismaticCommon++;
                    totalPrismatic++;

                    if (card.Value.CollectionData.TotalOwned > 0)
                    {
                        totalPrismaticCommonOwned++;
                    }
                    break;

                case RarityConfig.RARITIES.UNCOMMON:
                    totalPrismaticUncommon++;
                    totalPrismatic++;

                    if (card.Value.CollectionData.TotalOwned > 0)
                    {
                        totalPrismaticUncommonOwned++;
                    }
                    break;

                case RarityConfig.RARITIES.RARE:
                    totalPrismaticRare++;
                    totalPrismatic++;

                    if (card.Value.CollectionData.TotalOwned > 0)
                    {
                        totalPrismaticRareOwned++;
                    }
                    break;

                case RarityConfig.RARITIES.LEGENDARY:
                    totalPrismaticLegendary++;
                    totalPrismatic++;

                    if (card.Value.CollectionData.TotalOwned > 0)
                    {
                        totalPrismaticLegendaryOwned++;
                    }
                    break;

                case RarityConfig.RARITIES.COLLECTOR:
                    totalCollectors++;
                    
                    if (card.Value.CollectionData.TotalOwned > 0)
                    {
                        totalCollectorOwned++;
                    }
                    break;
            }
        }

        // The float casts avoid integer division. For example, 3 of 7 owned gives
        // FloorToInt(42.857) = 42, stored as "42%".
        int totalOwnedPercent = Mathf.FloorToInt((float)totalOwned / (float)cards.Count * 100);

        stats.Add("totalOwnedNormal", totalOwnedNormal + "/" + cards.Count());
        // These ratios are not guarded. With no cards, or no non-collector cards, they divide 0 by
        // 0 as floats and give NaN.
        stats.Add("totalOwnedNormalPercent", ((float)totalOwnedNormal / (float)cards.Count()).ToString());

        stats.Add("totalOwnedPrismatic", totalOwnedPrismatic + "/" + totalPrismatic);
        stats.Add("totalOwnedPrismaticPercent", ((float)totalOwnedPrismatic / (float)totalPrismatic).ToString());

        stats.Add("totalOwnedPercent", totalOwnedPercent + "%");

        // Rarity keys are added only when the clan has that rarity, so callers must check that a
        // key exists before reading it.
        if (totalPrismaticCommon > 0)
        {
            stats.Add("totalCommonOwned", totalPrismaticCommonOwned + "/" + totalPrismaticCommon);
            stats.Add("totalCommonOwnedPercent", ((float)totalPrismaticCommonOwned / (float)totalPrismaticCommon).ToString());
        }

        if (totalPrismaticUncommon > 0)
        {
            stats.Add("totalUncommonOwned", totalPrismaticUncommonOwned + "/" + totalPrismaticUncommon);
            stats.Add("totalUncommonOwnedPercent", ((float)totalPrismaticUncommonOwned / (float)totalPrismaticUncommon).ToString());
        }

        if (totalPrismaticRare > 0)
        {
            stats.Add("totalRareOwned", totalPrismaticRareOwned + "/" + totalPrismaticRare);
            stats.Add("totalRareOwnedPercent", ((float)totalPrismaticRareOwned / (float)totalPrismaticRare).ToString());
        }

        if (totalPrismaticLegendary > 0)
        {
            stats.Add("totalLegendaryOwned", totalPrismaticLegendaryOwned + "/" + totalPrismaticLegendary);
            stats.Add("totalLegendaryOwnedPercent", ((float)totalPrismaticLegendaryOwned / (float)totalPrismaticLegendary).ToString());
        }

        // All four collector variants use the collector total as their denominator.
        if (totalCollectors > 0)
        {
            stats.Add("totalCollectorOwned", totalCollectorOwned + "/" + totalCollectors);
            stats.Add("totalCollectorOwnedPercent", ((float)totalCollectorOwned / (float)totalCollectors).ToString());

            stats.Add("totalGoldenOwned", totalGoldenOwned + "/" + totalCollectors);
            stats.Add("totalGoldenOwnedPercent", ((float)totalGoldenOwned / (float)totalCollectors).ToString());

            stats.Add("totalSapphireOwned", totalSapphireOwned + "/" + totalCollectors);
            stats.Add("totalSapphireOwnedPercent", ((float)totalSapphireOwned / (float)totalCollectors).ToString());

            stats.Add("totalFrostOwned", totalFrostOwned + "/" + totalCollectors);
            stats.Add("totalFrostOwnedPercent", ((float)totalFrostOwned / (float)totalCollectors).ToString());

            stats.Add("totalWonderOwned", totalWonderOwned + "/" + totalCollectors);
            stats.Add("totalWonderOwnedPercent", ((float)totalWonderOwned / (float)totalCollectors).ToString());
        }

        return stats;
    }

    /// <summary>
    /// Starts at 0, so the first call always fetches. It is set only on success, so a failed call
    /// is retried on the next call.
    /// </summary>
    private long lastBoostRefreshTimestamp = 0;
    public void LoadCardBoosts()
    {
        // Calls within 600 AcuteUtils.Timestamp units of the last successful refresh return
        // without a request.
        if (lastBoostRefreshTimestamp > AcuteUtils.Timestamp - 600)
        {
            return;
        }

        API.DoSingleApiCall(new APICall("characters.getBoosters", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                Debug.Log("Can't load current boosts on cards, skipping");
                return;
            }

            lastBoostRefreshTimestamp = AcuteUtils.Timestamp;
            // A new dictionary is built rather than clearing the old one, so code still holding
            // the previous dictionary keeps the old boosts.
            cardsBoosts = new Dictionary<int, CardBoost>();

            foreach (object item in data.Get("boostersData") as List<object>)
            {
                CardBoost card = new CardBoost(new Data(item));
                // For duplicate CharacterIDs, the first boost in the list is kept.
                if (!cardsBoosts.ContainsKey(card.CharacterID))
                {
                    cardsBoosts.Add(card.CharacterID, card);
                }
            }
        }));
    }

    /// <summary>
    /// Requests bank data for one card, applies it with card.SetData, then calls onPriceReceived.
    /// On error it shows a popup and the callback is never called.
    /// </summary>
    public void CardBankPrice(Card card, Action onPriceReceived)
    {
        string apiMethod = "market.characterBankData";
        Dictionary<string, object> apiParams = new Dictionary<string, object>
        {
            { "id", card.ID }
        };

        API.DoSingleApiCall(new APICall(apiMethod, apiParams, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            card.SetData(data);

            if (onPriceReceived != null)
            {
                onPriceReceived();
            }
        }));
    }
}
