/*
 * Keeps an in-memory cache of clan records keyed by id, built from three layers: JSON assets
 * bundled under Resources, JSON files saved under the persistent data path, and paged "clans.get"
 * server results changed since a stored timestamp. A server fetch runs first. It writes each
 * received clan to its own file, updates the matching ClansMng clan object and the cache, then
 * stamps Timestamp.txt. The saved folder is wiped when the game version changes or no saved stamp
 * is newer than the bundled one. Single-clan lookups try the cache, then the saved file, then
 * Resources, then one server round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ClansDB : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor, so it points to the most recently constructed instance.
    /// </summary>
    public static ClansDB Instance;

    /// <summary>
    /// Records from saved files and from the server replace bundled ones that have the same id.
    /// </summary>
    private Dictionary<int, Data> clansData;
    /// <summary>
    /// Counts failed page requests. It is shared by every page of every fetch made by this
    /// instance.
    /// </summary>
    private int pageDownloadRetries;

    #region Public getters

    public Dictionary<int, Data> ClansData
    {
        get { return clansData; }
    }

    #endregion

    #region Public methods

    public ClansDB()
    {
        Instance = this;
        clansData = new Dictionary<int, Data>();
    }

    /// <summary>
    /// Runs the server fetch first, so the callback fires only after the last page has arrived.
    /// Bundled records are loaded first, and saved files then overwrite them by id, so the newer
    /// server data wins. The callback gets the whole cache, including clans cached earlier by other
    /// calls.
    /// </summary>
    public void GetAllClansData(Action<List<Data>> cb)
    {
        // We check for changes since last time user got clans data, and we download it if any
        GetLastClansDataFromServer(delegate
        {
            // Holds only the bundled records. The card import below reads from it, so cards come
            // from the Resources copies and not from the saved files.
            Dictionary<int, Data> tempData = new Dictionary<int, Data>();

            // We retrieve first the Resources data
            TextAsset[] clans = Resources.LoadAll<TextAsset>(GetClansFolder() + "Data/");
            foreach (TextAsset clanFile in clans)
            {
                // The bundled Timestamp asset sits in the same folder but is not a clan record.
                if (clanFile.name == "Timestamp")
                {
                    continue;
                }
                Data clan = new Data(Json.Deserialize(clanFile.text) as Dictionary<string, object>);
                if (clansData.ContainsKey(clan.Get<int>("id")))
                {
                    clansData[clan.Get<int>("id")] = clan;
                }
                else
                {
                    clansData.Add(clan.Get<int>("id"), clan);
                }

                if (tempData.ContainsKey(clan.Get<int>("id")))
                {
                    tempData[clan.Get<int>("id")] = clan;
                }
                else
                {
                    tempData.Add(clan.Get<int>("id"), clan);
                }
            }

            // And then we retrieve servers updates into the same Resources data
            string[] allFiles = AcuteIO.GetAllFilePathsInFolder(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder()));
            foreach (string filePath in allFiles)
            {
                // Timestamp.txt and Version.txt share the folder with the per-clan JSON files.
                // Every other file is parsed as a clan.
                if (!filePath.Contains("Timestamp") && !System.IO.Path.GetFileName(filePath).Equals("Version.txt"))
                {
                    Data clan = new Data(Json.Deserialize(AcuteIO.GetTextFromFile(filePath)) as Dictionary<string, object>);

                    if (clansData.ContainsKey(clan.Get<int>("id")))
                    {
                        clansData[clan.Get<int>("id")] = clan;
                    }
                    else
                    {
                        clansData.Add(clan.Get<int>("id"), clan);
                    }
                }
            }

            // Also load the cards that have been fetched together with the clans for "charactersPerClan"
            foreach (KeyValuePair<int, Data> kv in tempData)
            {
                // A bundled clan may embed a "Characters" list. Each card in it is added to
                // CardsDB, or replaces the entry with the same card ID.
                if (kv.Value.Exist("Characters"))
                {
                    foreach (object rawCardData in kv.Value.Get("Characters") as List<object>)
                    {
                        CardData cardData = new CardData(rawCardData as Dictionary<string, object>);
                        if (CardsDB.Instance.CardsData.ContainsKey(cardData.ID))
                        {
                            CardsDB.Instance.CardsData[cardData.ID] = cardData;
                        }
                        else
                        {
                            CardsDB.Instance.CardsData.Add(cardData.ID, cardData);
                        }
                    }
                }
            }

            Debug.Log("[DATA] All clans data loaded, with cards in each clan");

            if (cb != null)
            {
                cb(clansData.Values.ToList());
            }
        });
    }

    /// <summary>
    /// Answers synchronously when the id is cached. Otherwise the callback may run later, after a
    /// server round, or not at all if no source has the clan.
    /// </summary>
    public void GetClanData(int id, Action<Data> cb)
    {
        if (clansData.ContainsKey(id))
        {
            if (cb != null)
            {
                cb(clansData[id]);
            }
        }
        else
        {
            LoadClanData(id, cb);
        }
    }

    #endregion

    #region Private class methods

    /// <summary>
    /// Checks the saved file before the bundled asset, because the file holds server updates.
    /// </summary>
    private void LoadClanData(int id, Action<Data> cb)
    {
        if (DoesClanFileExists(id))
        {
            LoadClanDataFromFile(id, cb);
        }
        else
        {
            TextAsset clan = Resources.Load<TextAsset>(GetClansFolder() + "Data/" + id.ToString());
            // With no bundled asset either, control falls to the file loader. It finds no text and
            // starts a server fetch.
            if (clan == null)
            {
                Debug.Log("[DATA] Clan data not found locally for id " + id.ToString());
                LoadClanDataFromFile(id, cb);
                return;
            }
            Data cardData = new Data(Json.Deserialize(clan.text) as Dictionary<string, object>);
            cardData.RemoveData("nbOwnedDistinct");
            // Add, not assignment, because GetClanData only calls LoadClanData for ids missing
            // from the cache.
            clansData.Add(id, cardData);

            if (cb != null)
            {
                cb(cardData);
            }
        }
    }

    private bool DoesClanFileExists(int id)
    {
        return AcuteIO.DoesFileExists(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + id.ToString() + ".json"));
    }

    /// <summary>
    /// ignoreServer marks the second attempt, made after a server fetch. If it is set and there is
    /// still no text, the method logs and returns without calling cb.
    /// </summary>
    private void LoadClanDataFromFile(int id, Action<Data> cb, bool ignoreServer = false)
    {
        string clanData = AcuteIO.GetTextFromFile(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + id.ToString() + ".json"));
        // Empty text counts as no saved data.
        if (!clanData.Equals(""))
        {
            Data cardData = new Data(Json.Deserialize(clanData) as Dictionary<string, object>);
            cardData.RemoveData("nbOwnedDistinct");
            // Uses indexer assignment because the server fetch that precedes the retry may already
            // have cached this id.
            clansData[id] = cardData;
            if (cb != null)
            {
                cb(cardData);
            }
        }
        else
        {
            // We retry only one time to retrieve server data (if there was nothing in file we didn't retrieve it from server yet)
            if (ignoreServer)
            {
                Debug.Log("[DATA] Clan with id " + id.ToString() + " can't be fetched from server, skipping data");
                return;
            }

            // The fetch writes each received clan to disk, so rereading the same path finds the
            // clan if the server sent it.
            GetLastClansDataFromServer(delegate
            {
                LoadClanDataFromFile(id, cb, true);

            });
        }
    }

    /// <summary>
    /// Requests every page changed since GetTimestampLastUpdate, which may clear the saved folder
    /// first. The new stamp is written only when at least one clan arrived, so an empty answer
    /// keeps the old stamp.
    /// </summary>
    public void GetLastClansDataFromServer(Action cb)
    {
        Debug.Log("[DATA] Fetching server for clan data");
        GetClansFromServerAtPage(new List<Clan>(), GetTimestampLastUpdate(), 0, delegate (List<Clan> clans)
        {
            SaveNewClansToFiles(clans);

            if (clans.Count > 0)
            {
                AcuteIO.WriteTextToFile(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + "Timestamp.txt"), AcuteUtils.Timestamp.ToString());
            }

            if (cb != null)
            {
                cb();
            }
        });
    }

    /// <summary>
    /// For each received clan, updates ClansMng, the cache and the "&lt;id&gt;.json" file in the
    /// current clans folder.
    /// </summary>
    private void SaveNewClansToFiles(List<Clan> newClans)
    {
        foreach (Clan clan in newClans)
        {
            // Looks up the clan ClansMng already holds with this ID. A null or empty list yields
            // null.
            Clan previousClanData = ClansMng.Instance.Clans != null && ClansMng.Instance.Clans.Count() > 0 ? ClansMng.Instance.Clans.FirstOrDefault(c => c.ID == clan.ID) : null;
            if (previousClanData != null && previousClanData.ID == clan.ID)
            {
                // We need to actualize the existing instance and not create a new one, because clan cards are displaying the clanner instance
                previousClanData.SetData(clan.RawData);
            }
            else
            {
                ClansMng.Instance.Clans.Add(new Clan(clan.RawData));
            }

            if (clansData.ContainsKey(clan.ID))
            {
                clansData[clan.ID] = clan.RawData;
            }
            else
            {
                clansData.Add(clan.ID, clan.RawData);
            }

            AcuteIO.WriteTextToFile(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + clan.ID.ToString() + ".json"), Json.Serialize(clan.RawData.DataDict));
        }
    }

    /// <summary>
    /// Recurses page by page, appending into the same newClans list, and calls cb once after the
    /// last page. Example: pages 0, 1 and 2 answering hasNextPage true, true, false make three
    /// requests and one callback carrying all three pages' clans.
    /// </summary>
    private void GetClansFromServerAtPage(List<Clan> newClans, long timestampLastUpdate, int page, Action<List<Clan>> cb)
    {
        String action = "clans.get";
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("page", page);
        param.Add("timestampLastUpdate", timestampLastUpdate);

        API.DoSingleApiCall(new APICall(action, param, delegate (Data data, ErrorsData errors)
        {
            if (errors != null && errors.HasErrors())
            {
                // A failed page is retried with the same page number. Once two retries have been
                // spent, the popup shows and cb is never called.
                if (pageDownloadRetries < 2)
                {
                    pageDownloadRetries++;
                    GetClansFromServerAtPage(newClans, timestampLastUpdate, page, cb);
                    return;
                }

                GenericPopupView.Instance.Show(T._("Error"), T._("An error occured while downloading clans data, please check your connection and restart the application"));
                return;
            }

            if (data.Exist("Clans"))
            {
                foreach (object rawClanData in data.Get("Clans") as List<object>)
                {
                    newClans.Add(new Clan(new Data(rawClanData)));
                }
            }

            // A missing "hasNextPage" key ends paging, the same as false.
            if (data.Exist("hasNextPage") && data.Get<bool>("hasNextPage"))
            {
                GetClansFromServerAtPage(newClans, timestampLastUpdate, page + 1, cb);
            }
            else
            {
                if (cb != null)
                {
                    cb(newClans);
                }
            }
        }));
    }

    /// <summary>
    /// Returns the newer of the bundled timestamp and the saved Timestamp.txt. Example: bundled
    /// 1000 and saved 1500 give 1500. A saved 900, or empty text, clears the saved folder and gives
    /// 1000. A missing or unparsable bundled timestamp counts as 0, since TryParse yields 0 on
    /// failure.
    /// </summary>
    public long GetTimestampLastUpdate()
    {
        CheckVersion();
        TextAsset timestampFile = Resources.Load<TextAsset>(GetClansFolder() + "Data/Timestamp");
        string text = timestampFile != null ? timestampFile.text : "0";
        long timestampFromStart = 0;
        long.TryParse(text, out timestampFromStart);

        string cardTimestampFile = AcuteIO.GetTextFromFile(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + "Timestamp.txt"));
        if (!cardTimestampFile.Equals(""))
        {
            long latestTimestamp = 0;
            long.TryParse(cardTimestampFile, out latestTimestamp);
            if (latestTimestamp > timestampFromStart)
            {
                return latestTimestamp;
            }
            else
            {
                AcuteIO.ClearDirectory(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder()));
                // Version.txt is rewritten right after clearing, so CheckVersion does not flush
                // again on the next call.
                AcuteIO.WriteTextToFile(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + "Version.txt"), GameConfig.GAME_VERSION);
                return timestampFromStart;
            }
        }
        else
        {
            AcuteIO.ClearDirectory(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder()));
            AcuteIO.WriteTextToFile(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + "Version.txt"), GameConfig.GAME_VERSION);
            return timestampFromStart;
        }
    }

    /// <summary>
    /// Any difference between Version.txt and GameConfig.GAME_VERSION, empty text included, removes
    /// all saved clan files and the saved timestamp. The next fetch then starts from the bundled
    /// timestamp.
    /// </summary>
    private void CheckVersion()
    {
        string versionFile = AcuteIO.GetTextFromFile(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + "Version.txt"));
        if (!versionFile.Equals(GameConfig.GAME_VERSION))
        {
            Debug.Log("[VERSION] Version mismatch, flushing old data");
            AcuteIO.ClearDirectory(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder()));
            AcuteIO.WriteTextToFile(System.IO.Path.Combine(Application.persistentDataPath, GetClansFolder() + "Version.txt"), GameConfig.GAME_VERSION);
        }
        else
        {
            Debug.Log("[VERSION] Version checked, no need to flush cards/clans data");
        }
    }

    /// <summary>
    /// Dev builds use their own folder name, both under Resources and under the persistent path, so
    /// dev and release data never mix.
    /// </summary>
    private string GetClansFolder()
    {
        return ServerConfig.IsDevBuild() ? "Clans_Dev/" : "Clans/";
    }

    #endregion
}
