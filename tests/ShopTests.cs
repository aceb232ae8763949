using System.Collections.Generic;
using System.Linq;
using ServerStub;
using UnityEngine;
using Xunit;

// The shop (area 9): packs, gauges, legendary and market offers, the Immortal lottery, rewards, against the server stand-in.
public class ShopTests
{
    /// <summary>
    /// Every test opens its own game, so this and Me are read again on each use and are never
    /// cached.
    /// </summary>
    static ShopView Shop => HomeScene.Instance.ShopView;
    static ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];
    /// <summary>
    /// Unity's FindObjectsOfType returns only active objects, in no set order, so sorting is needed
    /// before comparing names.
    /// </summary>
    static T[] Shown<T>() where T : Component => Object.FindObjectsOfType<T>();

    /// <summary>
    /// Credits and valleno are set on the server's copy and then reloaded, so the client starts
    /// from known numbers.
    /// </summary>
    static void OpenShop(long credits)
    {
        Game.StartAsNewPlayer();
        // Set after the new player is created, so onboarding rewards can't change it.
        Me.Credits = credits; // bought on the web shop
        // Resets valleno to the new player's value. The market purchase check then reads 470 +
        // 200.
        Me.Valleno = (long)Game.Server.State.NewPlayer["valleno"]; // a new player's valleno, before the first fight's reward
        // Reloads the player so the client picks up the credits just written on the server.
        PlayerMng.Instance.LoadPlayer(null);
        Assert.True(Game.Until(() => PlayerMng.Instance.Player.Credits == credits));
        Game.Call("HomeScene.OnShop");
        // The three lists arrive separately, so the wait lasts until all of them are shown.
        Assert.True(Game.Until(() => Shown<CardsPackPrefab>().Length == 3 && Shown<LegendaryOfferInShopPrefab>().Length == 2 && Shown<MarketOfferInShopPrefab>().Length == 3), Game.Screen);
    }

    static void BuyPack(int index, int amount, params int[] clanIndexes)
    {
        Shown<CardsPackPrefab>()[index].OnClick();
        for (int i = 1; i < amount; i++) Game.Call("ShopView.OnMorePacks");
        var clans = Shop.GetComponentsInChildren<ClanSelectorPrefab>();
        foreach (int c in clanIndexes) clans[c].OnClick();
        Game.Call("ShopView.OnBuyPacks");
    }

    [Fact]
    public void OpeningTheShopShowsLotteryPacksLegendaryAndMarketOffers()
    {
        OpenShop(0);
        Assert.True(Game.Shows("Drawing in") && Game.Shows("Spring promo") && Game.Shows("0/100"), Game.Screen);
        Assert.Equal(new[] { "Foreman Kruger", "Hollow Jack" }, Shown<LegendaryOfferInShopPrefab>().Select(o => o.GetComponentInChildren<CardUIPrefab>().Card.Name).OrderBy(n => n));
        Assert.True(Game.Shows("Rivet") && Game.Shows("45") && Game.Shows("60"), Game.Screen); // the day's cheapest market offers
        // Unknown shop or market calls must not reach the screen as errors.
        Assert.DoesNotContain("Unknown call shop.", Game.Screen);
        Assert.DoesNotContain("Unknown call market.", Game.Screen);
    }

    [Fact]
    public void BackClosesTheBuyPopupThenGoesHomeAndReopeningListsEachItemOnce()
    {
        OpenShop(0);
        Shown<CardsPackPrefab>()[0].OnClick();
        Assert.True(Game.Until(() => Game.Shows("3 characters of every clan")), Game.Screen);
        Game.Call("ShopView.OnBack");
        // The first Back only closes the popup. The shop stays open.
        Assert.True(Game.Until(() => !Game.Shows("3 characters of every clan")), Game.Screen);
        Game.Call("ShopView.OnBack");
        Assert.True(Game.Until(() => HomeScene.Instance.HomeView.isActiveAndEnabled && !Shop.isActiveAndEnabled), Game.Screen);
        Game.Call("HomeScene.OnShop");
        // Reopening must not add the items again.
        Assert.True(Game.Until(() => Shown<MarketOfferInShopPrefab>().Length == 3), Game.Screen);
        // The extra second catches late duplicates that a second open might spawn.
        Game.Run(1);
        Assert.Equal(new[] { 3, 2, 3 }, new[] { Shown<CardsPackPrefab>().Length, Shown<LegendaryOfferInShopPrefab>().Length, Shown<MarketOfferInShopPrefab>().Length });
    }

    [Fact]
    public void BuyingPacksSpendsCreditsAndAddsTheCards()
    {
        OpenShop(200);
        // Pack 2 is the legends pack: three potential characters and an Immortal note.
        Shown<CardsPackPrefab>()[2].OnClick(); // the legends pack: its potential and excluded characters
        Assert.True(Game.Until(() => Shown<PotentialCharacterPrefab>().Length == 3 && Game.Shows("Immortal editions may drop")), Game.Screen);
        Game.Call("ShopView.OnShowExcludedCharacters");
        // Wisp is only among the excluded characters, so finding it proves they were shown.
        Assert.True(Game.Until(() => Shown<PotentialCharacterPrefab>().Any(p => p.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == "Wisp"))), Game.Screen);
        Game.Call("ShopView.HideBuyPopup");

        int owned = Me.Collection.Count;
        // Clan buttons 0 and 2 are clan IDs 1 and 3, the IDs checked below.
        BuyPack(1, 2, 0, 2); // 2 clans packs of Ghostown and Riverside
        // 2 packs of 4 cards each give 8 reward cards.
        Assert.True(Game.Until(() => RewardsView.Instance.isActiveAndEnabled && RewardsView.Instance.GetComponentsInChildren<RewardCardHandlerPrefab>().Length == 8), Game.Screen);
        // 200 - 140 = 60 for two clans packs, so 30 credits each.
        Assert.Equal(140, Me.Credits);
        Assert.Equal(owned + 8, Me.Collection.Count);
        Assert.All(Me.Collection.Skip(owned), o => Assert.Contains(Game.Server.State.Character(o.CharacterId)["clanID"].GetValue<int>(), new[] { 1, 3 }));
        // The server's balance changes first. The client's balance and the label follow on their
        // own.
        Assert.True(Game.Until(() => PlayerMng.Instance.Player.Credits == 140 && Shop.CreditsText.text == "140"), Shop.CreditsText.text);
    }

    [Fact]
    public void APackNeedsItsClansAndTheGaugeMustBeFull()
    {
        OpenShop(200);
        // A clans pack needs two clans. With one clan nothing is bought and the credits stay at
        // 200.
        BuyPack(1, 1, 0); // one clan of two
        Assert.True(Game.Until(() => Game.Shows("You didn't select enough clans")), Game.Screen);
        Assert.Equal(200, Me.Credits);

        // The promo gauge is still at 0/100, so the purchase is refused before any server call.
        Game.Call("ShopView.OnClickOnPromoGauge");
        Game.Call("ShopView.BuyPromoGaugePack");
        Assert.True(Game.Until(() => Game.Shows("Spend 100 more credits to unlock this offer")), Game.Screen);
        Assert.DoesNotContain("shop.purchasePromo", Game.Server.Log);
    }

    [Fact]
    public void SpendingFillsThePromoAndSkinGauges()
    {
        OpenShop(200);
        // 6 × 20 = 120 credits fills both gauges: the promo at 120/100 and the skin at 120/120.
        BuyPack(0, 6); // 6 classic packs: 120 credits
        Assert.True(Game.Until(() => Game.Shows("120/100") && Game.Shows("120<size=36>/120</size>")), Game.Screen);
        Game.Call("RewardsView.Hide");
        int owned = Me.Collection.Count;

        Game.Call("ShopView.OnClickOnPromoGauge");
        Game.Call("ShopView.BuyPromoGaugePack");
        // The promo pack uses up 100 of the 120, leaving 20/100.
        Assert.True(Game.Until(() => Game.Shows("20/100") && RewardsView.Instance.isActiveAndEnabled), Game.Screen);
        Game.Call("RewardsView.Hide");
        Game.Call("ShopView.OnSkinGauge");
        // The skin gauge goes back to 0 once its reward is taken.
        Assert.True(Game.Until(() => Game.Shows("0<size=36>/120</size>") && RewardsView.Instance.isActiveAndEnabled), Game.Screen);
        // One card from the promo pack and one from the skin gauge.
        Assert.Equal(owned + 2, Me.Collection.Count);
        Assert.Contains(Me.Collection, o => o.CharacterId == 203 && o.State == "p");
    }

    [Fact]
    public void BuyingALegendaryOfferAndADailyMarketCard()
    {
        OpenShop(200);
        var offer = Shown<LegendaryOfferInShopPrefab>().First(o => o.GetComponentInChildren<CardUIPrefab>().Card.Name == "Foreman Kruger");
        // A legendary offer costs 60 here: 200 - 140.
        offer.OnBuy();
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => RewardsView.Instance.isActiveAndEnabled && Me.Credits == 140 && PlayerMng.Instance.Player.Credits == 140), Game.Screen);
        Assert.Contains(Me.Collection, o => o.CharacterId == 203 && o.Level == 4);
        // The client records the bought legendary so it isn't offered again.
        Assert.Contains(203, ShopMng.Instance.AlreadyBoughtLDs);
        Game.Call("RewardsView.Hide");

        Game.Call("MarketOfferInShopPrefab.OnBuy");
        Assert.True(Game.Until(() => Game.Shows("Do you really want to buy")), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => Me.Valleno == 470 + 200 && Shown<MarketOfferInShopPrefab>().Length == 2), Game.Screen); // and the first purchase's objectives
        // 470 + 200 = 670 is the new valleno shown.
        Assert.True(Game.Until(() => Game.Shows("670")), Game.Screen);
    }

    [Fact]
    public void TheImmortalLotteryCountsTheCreditsSpent()
    {
        OpenShop(200);
        // The rich text marks the lottery's first card of three.
        Assert.True(Game.Shows("Foreman Kruger<font=\"KOMIKAX_\" material=\"KOMIKAX_Maskable\"> #<color=#FFD000>1</color><size=32>/3</size> </font>"), Game.Screen);
        Assert.True(Game.Shows("You have to spend some credits in the Shop"), Game.Screen);
        Assert.Equal("ok", Program.Click("textButtonPrefab(Clone)")); // the first card's "i"
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled && Game.Shows("Factory workers with heavy fists.")), Game.Screen);
        BuyPack(0, 1);
        // One classic pack is 20 credits, which is enough to take part in the lottery.
        Assert.True(Game.Until(() => Game.Shows("Participation validated") && Game.Shows("(currently: 20 credits spent!)")), Game.Screen);
        Assert.True(Game.Shows("Drawing in</color> 71 hours"), Game.Screen);
    }

    [Fact]
    public void RewardsOpenOneByOneAutomaticallyOrSkipped()
    {
        OpenShop(200);
        Game.Server.State.Shop["packs"][1]["excludedCharacters"] = new System.Text.Json.Nodes.JsonArray(104); // not Banshee, the one character of these clans a new player hasn't (a new card stops the automatic opening)
        BuyPack(1, 1, 0, 2); // 4 cards, all of characters the new player already has
        Assert.True(Game.Until(() => RewardsView.Instance.isActiveAndEnabled && RewardsView.Instance.GetComponentsInChildren<RewardCardHandlerPrefab>().Length == 4));
        // Distinct, since the summary lists each character once however many copies dropped.
        var names = Me.Collection.Skip(Me.Collection.Count - 4).Select(o => (string)Game.Server.State.Character(o.CharacterId)["name"]).Distinct().ToList();
        Game.Call("RewardsView.OnTouch");
        Game.Call("RewardsView.OnAutoOpen");
        // Skipping while the automatic opening runs must go straight to the summary.
        Game.Call("RewardsView.OnSkipOpening");
        Assert.True(Game.Until(() => Shown<CardInSummaryPrefab>().Length == names.Count), Game.Screen);
        Assert.All(names, n => Assert.True(Game.Shows(n)));
        Game.Run(3); // the automatic opening goes on to the last card: the summary stays as it is
        Assert.Equal(names.Count, Shown<CardInSummaryPrefab>().Length);
        Game.Call("RewardsView.Hide");
        Assert.False(RewardsView.Instance.isActiveAndEnabled);

        BuyPack(1, 1, 0, 2);
        Assert.True(Game.Until(() => RewardsView.Instance.isActiveAndEnabled && RewardsView.Instance.GetComponentsInChildren<RewardCardHandlerPrefab>().Length == 4));
        Game.Call("RewardsView.OnAutoOpen");
        // The second run turns the automatic opening on and shows the summary without a skip.
        Assert.True(Game.Until(() => Game.Shows("Automatic : <color=green>ON</color>") && Shown<CardInSummaryPrefab>().Length > 0), Game.Screen);

        // The reward value is a long, as the server sends it.
        LightRewardsView.Instance.ShowRewards(new List<Reward> { new Reward(new Data(new Dictionary<string, object> { { "type", "credits" }, { "value", 50L } })) });
        Assert.True(Game.Until(() => Game.Shows("x50")), Game.Screen);
    }

    [Fact]
    public void TheStoreAnswersUnpaidUnlessATestPaysThenTheCreditsIncreaseShows()
    {
        OpenShop(0);
        Game.Call("ShopMng.InitPurchaseManager");
        // With no store products, no credits offer is spawned.
        Assert.Empty(Shown<CreditsOfferInShopPrefab>()); // no store products: no credits offer
        // Calls the server's validation directly with a chosen receipt, bypassing the store
        // purchase flow.
        System.Action<string> validate = receipt => API.DoSingleApiCall(new APICall("shop.validatePurchase",
            new Dictionary<string, object> { { "productID", "credits_500" }, { "receipt", receipt } },
            (data, errors) => ShopMng.Instance.ValidatePurchaseSuccess(data, errors, new UnityEngine.Purchasing.Product())));

        validate(""); // the store stand-in's answer: unpaid, no receipt
        Assert.True(Game.Until(() => Game.Shows("The store did not confirm the payment")), Game.Screen);
        // An unconfirmed payment adds nothing.
        Assert.Equal(0, Me.Credits);

        validate("test-receipt"); // this test's own call: paid
        Assert.True(Game.Until(() => Shop.CreditsText.text == "500" && PlayerMng.Instance.Player.Credits == 500), Shop.CreditsText.text);
        Assert.Equal(500, Me.Credits);
    }
}
