// Stand-in for the Native Gallery plug-in (yasirkula): images are not decoded; LoadImageAtPath gives a
// texture that keeps an existing file's bytes (Texture2D.LoadImage), null otherwise (as the plug-in does on failure).
using UnityEngine;

public static class NativeGallery
{
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath) || !System.IO.File.Exists(imagePath)) return null;
        var texture = new Texture2D(1, 1) { name = System.IO.Path.GetFileNameWithoutExtension(imagePath) };
        texture.LoadImage(System.IO.File.ReadAllBytes(imagePath));
        return texture;
    }
}
