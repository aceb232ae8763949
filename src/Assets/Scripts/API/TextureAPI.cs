// Downloads pictures (UnityWebRequestTexture) and keeps them by address; character pictures come from the asset bundles when there.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class TextureAPI
{
    /// <summary>
    /// Keyed by the full address, including any "t=" part added for character pictures; entries are
    /// only added or replaced.
    /// </summary>
    private static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

    public static void LoadTexture(GameObject caller, string url, Action<Texture> cb, bool forceRefresh = false)
    {
        // An empty address never calls the callback.
        if (string.IsNullOrEmpty(url))
            return;

        // forceRefresh skips the cache, downloads again and replaces the entry.
        if (!forceRefresh && textures.ContainsKey(url))
        {
            // A destroyed caller compares equal to null in Unity, so its callback is skipped.
            if (caller != null && cb != null) cb(textures[url]);
            return;
        }

        Coroutines.FreeStart(Download(caller, url, cb));
    }

    public static void LoadCharacterPictureTexture(GameObject caller, string url, int year, long timestampLastUpdate, Action<Texture> cb)
    {
        // The year's asset bundle is tried before any download.
        Texture2D picture = AssetBundlesHandler.GetCharacterPictureFromBundle(url, year);
        if (picture != null)
        {
            if (caller != null && cb != null) cb(picture);
            return;
        }

        // the update time in the address makes a changed picture download again
        if (!string.IsNullOrEmpty(url))
            LoadTexture(caller, url + (url.Contains("?") ? "&" : "?") + "t=" + timestampLastUpdate, cb);
    }

    private static IEnumerator Download(GameObject caller, string url, Action<Texture> cb)
    {
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();

            Texture2D texture = request.result == UnityWebRequest.Result.Success ? DownloadHandlerTexture.GetContent(request) : null;
            // On a failed download nothing is cached and the callback is not called.
            if (texture == null)
            {
                Debug.Log("Can't load picture " + url + " : " + request.error);
                yield break;
            }

            textures[url] = texture;
            if (caller != null && cb != null) cb(texture);
        }
    }
}
