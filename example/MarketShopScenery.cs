using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What Home's scene holds inside the shop view (scene content the placeholders can't guess): the
/// shop's buy popup has its 8 pack images (one per pack bought at once).</summary>
public static class MarketShopScenery
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic;

    public static void Home()
    {
        var home = HomeScene.Instance;
        var packImgs = typeof(ShopView).GetField("packImgs", Fields);
        var imgs = (Image[])packImgs.GetValue(home.ShopView);
        packImgs.SetValue(home.ShopView, imgs.Concat(Enumerable.Range(0, 8 - imgs.Length).Select(i => Object.Instantiate(imgs[0], imgs[0].transform.parent))).ToArray());
    }
}
