/*
 * Loads character picture asset bundles keyed by year, in two qualities, SD and HD, and serves
 * textures from them. TryLoadingAssetBundles opens every year's bundles from StreamingAssets under
 * one shared version folder. The download coroutine instead fetches missing years through Unity's
 * versioned bundle cache, flags each version in SaveHandler, and updates a popup gauge and the
 * first loading view. Lookups read the two static dictionaries and pick SD or HD from the HD
 * characters setting. The counting helpers compare SaveHandler flags against the Resources version
 * files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundlesHandler
{
    /// <summary>
    /// Progress counters for the download popup gauge. totalDownloadedBundles grows only for bundle
    /// versions not yet flagged in SaveHandler.
    /// </summary>
    private static int totalMissingBundles, totalDownloadedBundles;
    /// <summary>
    /// Handle for the download coroutine, passed by reference to Coroutines.SecureStart.
    /// </summary>
    private static Coroutine downloadAssetBundleCr;
    /// <summary>
    /// A year present in either dictionary is neither loaded nor downloaded again. Its value can be
    /// null if loading from file failed.
    /// </summary>
    private static Dictionary<int, AssetBundle> bundlesSD = new Dictionary<int, AssetBundle>();
    private static Dictionary<int, AssetBundle> bundlesHD = new Dictionary<int, AssetBundle>();

    #region Public methods

    /// <summary>
    /// Finds the highest version among all years' "&lt;year&gt;_Version" files, defaulting to 1,
    /// and loads every year's bundles from that one folder. Example: files reading 3 and 5 make
    /// every year load from folder "5", including years with no version file. Runs synchronously
    /// and calls cb right after.
    /// </summary>
    public static void TryLoadingAssetBundles(Action cb, bool isStart)
    {
        uint maxVersion = 1;
        for (int year = AssetBundleConfig.STARTING_YEAR; year <= AssetBundleConfig.END_YEAR; year++)
        {
            uint versionTemp = 1;
            TextAsset versionFile = Resources.Load<TextAsset>("AssetBundlesVersions/" + year.ToString() + "_Version");
            if (versionFile != null)
            {
                // Convert.ToUInt32 throws if the version text is not a plain unsigned number.
                versionTemp = Convert.ToUInt32(versionFile.text);
                if (versionTemp > maxVersion)
                {
                    maxVersion = versionTemp;
                }
            }
        }

        for (int year = AssetBundleConfig.STARTING_YEAR; year <= AssetBundleConfig.END_YEAR; year++)
        {
            // The ContainsKey checks keep repeat calls from reopening bundles that are already
            // loaded. A failed LoadFromFile stores null for the year, which
            // GetCharacterPictureFromBundle checks for.
            if (!bundlesSD.ContainsKey(year))
            {
                bundlesSD.Add(year, AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "AssetBundles", AssetBundleConfig.GetCurrentPlatformAssetFolder(), maxVersion.ToString(), "character_pictures_low_" + year.ToString())));
            }

            if (!bundlesHD.ContainsKey(year))
            {
                bundlesHD.Add(year, AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "AssetBundles", AssetBundleConfig.GetCurrentPlatformAssetFolder(), maxVersion.ToString(), "character_pictures_hd_" + year.ToString())));
            }
        }

        if (cb != null)
        {
            cb();
        }
    }

    #endregion

    #region Private class methods

    /// <summary>
    /// Includes HD bundles only when the HD characters setting index is above 0. Logs the loaded
    /// counts of both qualities before calling cb.
    /// </summary>
    private static void StartAssetBundlesDownload(Action cb, bool isStart)
    {
        Coroutines.SecureStart(DownloadAssetsBundles(isStart, SettingsMng.Instance.CurrentHDCharactersIndex > 0, delegate
        {
            Debug.Log("Loaded " + bundlesSD.Count.ToString() + " SD asset bundles");
            Debug.Log("Loaded " + bundlesHD.Count.ToString() + " HD asset bundles");

            if (cb != null)
            {
                cb();
            }
        }), ref downloadAssetBundleCr);
    }

    /// <summary>
    /// Downloads SD bundles, then HD ones when includeHD is set, one request at a time. Years
    /// already in a dictionary, or without a version file, are skipped. A failed request just
    /// leaves that year out. The popup is shown and hidden only when totalMissingBundles is
    /// positive.
    /// </summary>
    private static IEnumerator DownloadAssetsBundles(bool isStart, bool includeHD, Action cb)
    {
        int missingBundlesTemp = 0;

        if (totalMissingBundles > 0)
        {
            missingBundlesTemp = totalMissingBundles;

            GenericPopupView.Instance.Show(T._("Download"), T._("Downloading assets..."));
            GenericPopupView.Instance.HideButtons();
        }
        else
        {
            missingBundlesTemp = AssetBundleConfig.END_YEAR - AssetBundleConfig.STARTING_YEAR;
        }

        for (int year = AssetBundleConfig.STARTING_YEAR; year <= AssetBundleConfig.END_YEAR; year++)
        {
            if (totalMissingBundles > 0)
            {
                GenericPopupView.Instance.SetGauge((float)totalDownloadedBundles / (float)totalMissingBundles, totalDownloadedBundles.ToString() + "/" + totalMissingBundles.ToString());
            }

            TextAsset versionFile = Resources.Load<TextAsset>("AssetBundlesVersions/" + year.ToString() + "_Version");
            if (!bundlesSD.ContainsKey(year) && versionFile != null)
            {
                uint version = Convert.ToUInt32(versionFile.text);
                // Passing the version lets Unity's bundle cache reuse a stored copy of that same
                // version instead of downloading again. The CRC argument 0 turns off the checksum
                // check.
                UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle("https://assets.example/bundles/" + AssetBundleConfig.GetCurrentPlatformAssetFolder().ToLower() + "/character_pictures_low_" + year.ToString(), version, 0);
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.Success)
                {
                    // The SaveHandler flag marks this year and version as fetched before. Only
                    // first-time downloads advance totalDownloadedBundles.
                    if(!SaveHandler.HasValue("BUNDLE_SD_" + year.ToString() + "_" + version.ToString()))
                    {
                        totalDownloadedBundles++;
                    }
                    if (missingBundlesTemp > 0)
                    {
                        missingBundlesTemp--;
                    }
                    SaveHandler.SetValue("BUNDLE_SD_" + year.ToString() + "_" + version.ToString(), true);
                    Debug.Log("Downloaded SD bundle year " + year.ToString());
                    AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(www);
                    bundlesSD.Add(year, bundle);

                    if (isStart)
                    {
                        // Progress is 0.85 plus 0.15 divided by the count of bundles still
                        // missing. Example: with 4 left it is 0.8875, and with 1 left it reaches
                        // 1.0.
                        FirstLoadingView.Instance.SetLoadingInfos(T._("Opening portals to the rift"), 0.85f + (0.15f / missingBundlesTemp));
                    }
                }
            }
        }

        if (includeHD)
        {
            for (int year = AssetBundleConfig.STARTING_YEAR; year <= AssetBundleConfig.END_YEAR; year++)
            {
                if (totalMissingBundles > 0)
                {
                    GenericPopupView.Instance.SetGauge((float)totalDownloadedBundles / (float)totalMissingBundles, totalDownloadedBundles.ToString() + "/" + totalMissingBundles.ToString());
                }

                TextAsset versionFile = Resources.Load<TextAsset>("AssetBundlesVersions/" + year.ToString() + "_Version");
                if (!bundlesHD.ContainsKey(year) && versionFile != null)
                {
                    uint version = Convert.ToUInt32(versionFile.text);
                    UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle("https://assets.example/bundles/" + AssetBundleConfig.GetCurrentPlatformAssetFolder().ToLower() + "/character_pictures_hd_" + year.ToString(), version, 0);
                    yield return www.SendWebRequest();

                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        if (!SaveHandler.HasValue("BUNDLE_HD_" + year.ToString() + "_" + version.ToString()))
                        {
                            totalDownloadedBundles++;
                        }
                        if (missingBundlesTemp > 0)
                        {
                            missingBundlesTemp--;
                        }
                        SaveHandler.SetValue("BUNDLE_HD_" + year.ToString() + "_" + version.ToString(), true);
                        Debug.Log("Downloaded HD bundle year " + year.ToString());
                        AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(www);
                        bundlesHD.Add(year, bundle);

                        if (isStart)
                        {
                            FirstLoadingView.Instance.SetLoadingInfos(T._("Opening portals to the rift"), 0.85f + (0.15f / missingBundlesTemp));
                        }
                    }
                }
            }
        }

        if (totalMissingBundles > 0)
        {
            GenericPopupView.Instance.Hide();
        }

        if (cb != null)
        {
            cb();
        }
    }

    /// <summary>
    /// Uses HD when the HD characters setting index is above 0 and SD otherwise, with no fallback
    /// to the other quality. Returns null when the year's bundle is absent or null, or when no
    /// asset named url is in it.
    /// </summary>
    public static Texture2D GetCharacterPictureFromBundle(string url, int year)
    {
        Texture2D picture = null;

        if (SettingsMng.Instance.CurrentHDCharactersIndex > 0)
        {
            if (bundlesHD.ContainsKey(year) && bundlesHD[year] != null)
            {
                picture = bundlesHD[year].LoadAsset<Texture2D>(url);
            }
        }
        else
        {
            if (bundlesSD.ContainsKey(year) && bundlesSD[year] != null)
            {
                picture = bundlesSD[year].LoadAsset<Texture2D>(url);
            }
        }

        return picture;
    }

    /// <summary>
    /// Counts years that have a Resources version file but no
    /// "BUNDLE_SD_&lt;year&gt;_&lt;version&gt;" flag. Example: raising a year's version file from 2
    /// to 3 makes that year count as missing again, because no flag exists yet for version 3.
    /// </summary>
    private static int GetMissingSDBundlesCount()
    {
        int missing = 0;
        for (int year = AssetBundleConfig.STARTING_YEAR; year <= AssetBundleConfig.END_YEAR; year++)
        {
            TextAsset versionFile = Resources.Load<TextAsset>("AssetBundlesVersions/" + year.ToString() + "_Version");
            if (versionFile != null)
            {
                uint version = Convert.ToUInt32(versionFile.text);
                if (!SaveHandler.HasValue("BUNDLE_SD_" + year.ToString() + "_" + version.ToString()))
                {
                    missing++;
                }
            }
        }
        return missing;
    }

    /// <summary>
    /// Same count, using the HD flags.
    /// </summary>
    private static int GetMissingHDBundlesCount()
    {
        int missing = 0;
        for (int year = AssetBundleConfig.STARTING_YEAR; year <= AssetBundleConfig.END_YEAR; year++)
        {
            TextAsset versionFile = Resources.Load<TextAsset>("AssetBundlesVersions/" + year.ToString() + "_Version");
            if (versionFile != null)
            {
                uint version = Convert.ToUInt32(versionFile.text);
                if (!SaveHandler.HasValue("BUNDLE_HD_" + year.ToString() + "_" + version.ToString()))
                {
                    missing++;
                }
            }
        }
        return missing;
    }

    /// <summary>
    /// Stops at the first year whose current-version HD flag is set. Flags for older versions do
    /// not count.
    /// </summary>
    private static bool HasSomeHDBundles()
    {
        for (int year = AssetBundleConfig.STARTING_YEAR; year <= AssetBundleConfig.END_YEAR; year++)
        {
            TextAsset versionFile = Resources.Load<TextAsset>("AssetBundlesVersions/" + year.ToString() + "_Version");
            if (versionFile != null)
            {
                uint version = Convert.ToUInt32(versionFile.text);
                if (SaveHandler.HasValue("BUNDLE_HD_" + year.ToString() + "_" + version.ToString()))
                {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion
}
