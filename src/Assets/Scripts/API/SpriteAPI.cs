// Loads a character picture (see TextureAPI) into a UI Image as a sprite.
using UnityEngine;
using UnityEngine.UI;

public class SpriteAPI
{
    public static void LoadCharacterPictureSprite(GameObject caller, string url, int year, long timestampLastUpdate, Image img)
    {
        TextureAPI.LoadCharacterPictureTexture(caller, url, year, timestampLastUpdate, texture =>
        {
            if (img != null)
                img.sprite = ToSprite(texture as Texture2D);
        });
    }

    public static Sprite ToSprite(Texture2D texture)
    {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
