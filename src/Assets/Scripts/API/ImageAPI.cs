// Loads a picture from its address (see TextureAPI) into a UI Image as a sprite.
using System;
using UnityEngine;
using UnityEngine.UI;

public class ImageAPI
{
    public static void LoadImage(GameObject caller, string url, Image img, Action cb = null, bool forceRefresh = false)
    {
        TextureAPI.LoadTexture(caller, url, texture =>
        {
            if (img == null) return;
            img.sprite = SpriteAPI.ToSprite(texture as Texture2D);
            if (cb != null) cb();
        }, forceRefresh);
    }
}
