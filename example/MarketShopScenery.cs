using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>What Home's scene holds inside the shop view (scene content the placeholders can't guess): the
/// shop's buy popup has its 8 pack images (one per pack bought at once); the buy popup and the promo gauge's popup are
/// each their own group, hidden until shown, holding their content (the view's fields declared from the popup to the next
/// one, the last up to buyPromoGaugeExclusiveText); the shop's item prefabs (pack, legendary and market offers, separator)
/// are prefabs holding their component (not placeholders that grow one on GetComponent).</summary>
public static class MarketShopScenery
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic;

    public static void Home()
    {
        var home = HomeScene.Instance;
        var packImgs = typeof(ShopView).GetField("packImgs", Fields);
        var imgs = (Image[])packImgs.GetValue(home.ShopView);
        packImgs.SetValue(home.ShopView, imgs.Concat(Enumerable.Range(0, 8 - imgs.Length).Select(i => Object.Instantiate(imgs[0], imgs[0].transform.parent))).ToArray());

        var fields = typeof(ShopView).GetFields(Fields).Where(f => f.IsDefined(typeof(SerializeField))).ToList();
        int buy = fields.FindIndex(f => f.Name == "buyMotionPopup"), promo = fields.FindIndex(f => f.Name == "buyPromoGaugeMotionPopup");
        InPopup(home.ShopView, fields.GetRange(buy, promo - buy).ToArray());
        InPopup(home.ShopView, fields.GetRange(promo, fields.FindIndex(f => f.Name == "buyPromoGaugeExclusiveText") + 1 - promo).ToArray());

        var prefabs = new GameObject("prefabs"); // prefabs, not objects of the scene
        prefabs.SetActive(false);
        foreach (var (field, type) in new[] { ("cardsPackPrefab", typeof(CardsPackPrefab)), ("legendaryOfferPrefab", typeof(LegendaryOfferInShopPrefab)),
                                              ("marketOfferInShopPrefab", typeof(MarketOfferInShopPrefab)), ("shopSeparatorPrefab", null) })
        {
            var item = new GameObject(field);
            item.transform.SetParent(prefabs.transform, false);
            if (type != null) item.AddComponent(type);
            typeof(ShopView).GetField(field, Fields).SetValue(home.ShopView, item);
        }
    }

    // The popup (the first field) is its own group, hidden, and the objects of the other fields lie in it.
    static void InPopup(ShopView shop, FieldInfo[] fields)
    {
        var popup = (MotionPopup)fields[0].GetValue(shop);
        var group = typeof(MotionPopup).GetField("popupGroup", Fields);
        Object.Destroy((GameObject)group.GetValue(popup));
        group.SetValue(popup, popup.gameObject);
        popup.gameObject.SetActive(false);
        foreach (var value in fields.Skip(1).Select(f => f.GetValue(shop)).SelectMany(v => v is Array a ? a.Cast<object>() : new[] { v }))
            if (value is Component c) c.transform.SetParent(popup.transform, false);
            else if (value is GameObject go) go.transform.SetParent(popup.transform, false);
    }
}
