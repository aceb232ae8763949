// Pictures and materials shared by many views (stars, edition and rarity icons, weather icons, avatar frames, pillz),
// set in the scene; icons are found by their asset name (see each getter).
using System;
using System.Collections.Generic;
using UnityEngine;

public class CommonAssetsMng : MonoBehaviour
{
    public static CommonAssetsMng Instance;

    [Header("Avatar frames")]
    public Sprite[] divinityBorderSprites;
    public Sprite[] eternalBorderSprites;
    public Sprite[] supremeBorderSprites;
    public Sprite[] absoluteBorderSprites;
    public Sprite[] ultimateBorderSprites;
    public Sprite[] overniteBorderSprites;
    public Sprite[] immortalBorderSprites;
    public Sprite[] lvl1000BorderSprites;

    [Header("Cards")]
    [SerializeField] private Sprite[] starSprites;      // named after the edition state ("p", "s", "i"...) or the rarity ("common"...)
    [SerializeField] private Sprite starOffSprite;
    [SerializeField] private Material[] starMaterials;  // named after the edition state; none for a normal card
    [SerializeField] private Sprite[] stateIcons;       // named after the edition (see GetStateIcon)
    [SerializeField] private Sprite[] rarityIcons;      // named "leader", "oculus" or after the rarity
    [SerializeField] private Sprite[] weatherIcons;     // named after the weather ("rain"...)
    [SerializeField] private Material grayscaleMaterial;

    [Header("Pillz")]
    [SerializeField] private Texture2D pillzTexture;
    [SerializeField] private float pillzRainbow;

    private Dictionary<int, Texture2D> certificateNumbers = new Dictionary<int, Texture2D>();

    public Material GrayscaleMaterial
    {
        get { return grayscaleMaterial; }
    }

    public CommonAssetsMng()
    {
        Instance = this;
    }

    public Sprite GetStarSprite(RarityConfig.RARITIES rarity, string state)
    {
        return Find(starSprites, string.IsNullOrEmpty(state) ? rarity.ToString().ToLower() : state);
    }

    public Sprite GetStarOffSprite()
    {
        return starOffSprite;
    }

    public Material GetStarMaterial(string state)
    {
        return Find(starMaterials, state);
    }

    public Sprite GetStateIcon(RarityConfig.RARITIES rarity, string state, bool meteora, bool leader, bool oculus, bool noel, bool miss)
    {
        string name = string.IsNullOrEmpty(state) ? "normal" : state;
        if (state == "m1")
            name = meteora ? "andromeda" : leader ? "knightblaze" : (oculus && rarity != RarityConfig.RARITIES.LEGENDARY) ? "void"
                : noel ? "cold" : miss ? "glam" : rarity == RarityConfig.RARITIES.LEGENDARY ? "arcade" : "m1";
        else if ((state == "p" || state == "s") && rarity == RarityConfig.RARITIES.COLLECTOR)
            name = "golden_" + state;
        return Find(stateIcons, name);
    }

    public Sprite GetRarityIcon(bool leader, bool oculus, RarityConfig.RARITIES rarity)
    {
        return Find(rarityIcons, leader ? "leader" : oculus ? "oculus" : rarity.ToString().ToLower());
    }

    public Sprite GetWeatherIcon(WeatherConfig.WEATHER weather)
    {
        return Find(weatherIcons, weather.ToString().ToLower());
    }

    /// <summary>Texture of a certificate's serial number, for the card model's "_Number" slot.</summary>
    public Texture GetCertificateNumber(int serial)
    {
        if (!certificateNumbers.ContainsKey(serial))
            certificateNumbers[serial] = new Texture2D(128, 32) { name = "#" + serial };
        return certificateNumbers[serial];
    }

    public void GetPillzTexture(Action<Texture, float> cb)
    {
        if (cb != null)
            cb(pillzTexture, pillzRainbow);
    }

    private static T Find<T>(T[] assets, string name) where T : UnityEngine.Object
    {
        return assets == null ? null : Array.Find(assets, a => a != null && a.name == name);
    }
}
