/*
 * Tests for the market screen, run against the in-process server: browsing, filters, buying from
 * each kind of offer row, selling publicly or privately, cancelling, private sales and history.
 * Each test opens the market through `OpenMarket`, which resets the player's coins to the
 * new-player amount, so every expected balance starts from 500 minus the price plus objective
 * prizes. Offers are read from `MarketSales`, and `Me` is this player's server record. `Sell` and
 * `CardView` reach `InfoCardView`'s private fields through reflection to pick the sell type and
 * read the fields.
 */
using System.Linq;
using System.Reflection;
using ServerStub;
using Xunit;

// The market (area 8): browse, filter, buy, sell, my sales, private sales, history, against the server stand-in.
public class MarketTests
{
    /// <summary>
    /// The market view that `HomeScene` holds, used for the grid, filters and title texts.
    /// </summary>
    static MarketView Market => HomeScene.Instance.MarketView;
    static ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];
    // The names of the cards in the market's grid, in order.
    static string[] Grid => Market.CardsOffersLayout.GetComponentsInChildren<MarketCardOffersPrefab>()
        .Select(p => p.GetComponentInChildren<CardPrefab>().Card.Name).ToArray();

    /// <summary>
    /// Waits until the grid holds all 10 cards and the offer lines have loaded before the test goes
    /// on.
    /// </summary>
    static void OpenMarket()
    {
        Game.StartAsNewPlayer();
        Me.Valleno = (long)Game.Server.State.NewPlayer["valleno"]; // the prices below are read against a new player's valleno, before the first fight's reward
        Game.Call("HomeView.OnMarket");
        Assert.True(Game.Until(() => Market.isActiveAndEnabled && Grid.Length == 10 && Game.Shows("Sold by carol")), Game.Screen);
    }

    /// <summary>
    /// Waits for the confirmation text, then answers yes.
    /// </summary>
    static void Confirm(string shown)
    {
        Assert.True(Game.Until(() => Game.Shows(shown)), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
    }

    /// <summary>
    /// Opens an owned card's info, opens its sell panel at the card's `LevelMin`, and steps
    /// `OnNextSellType` until the private `sellType` equals the requested value. It then fills
    /// price and recipient and sells with confirmation.
    /// </summary>
    static void Sell(int characterId, int sellType, string price, string to = "")
    {
        var card = CardsDB.Instance.CollectionCards[characterId];
        InfoCardView.Instance.ShowCardInfos(card, "#owned");
        InfoCardView.Instance.OnSellPanel(card.LevelMin, "");
        while ((int)typeof(InfoCardView).GetField("sellType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(InfoCardView.Instance) != sellType)
            Game.Call("InfoCardView.OnNextSellType"); // public, to a player, to Kate
        CardView<TMPro.TMP_InputField>("sellPriceInput").text = price;
        CardView<TMPro.TMP_InputField>("sellToInput").text = to;
        Game.Call("InfoCardView.OnSell");
        Game.Call("GenericPopupView.OnYes");
    }

    /// <summary>
    /// Waits half a second for the selector popup, then clicks the option at that index.
    /// </summary>
    static void Pick(int option) // an option of the selector popup
    {
        Game.Run(0.5f);
        GenericSelectorPopup.Instance.GetComponentsInChildren<SelectorItemPrefab>()[option].OnClick();
    }

    /// <summary>
    /// Sets the search text and runs the search handler, which must answer "ok".
    /// </summary>
    static void Search(string text) // typed in the search bar
    {
        Market.FiltersUI.SearchInputField.text = text;
        Assert.Equal("ok", Game.Call("MarketView.OnSearchByText " + text));
    }

    /// <summary>
    /// Reads a private instance field of `InfoCardView` by name and casts it to `T`.
    /// </summary>
    static T CardView<T>(string field) => (T)typeof(InfoCardView).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(InfoCardView.Instance);

    [Fact]
    public void BrowseShowsEveryCardWithItsCheapestOffersAndSearches()
    {
        OpenMarket();
        Assert.Equal("Rivet", Grid[0]); // cheapest first
        Assert.True(Game.Until(() => Game.Shows(TextUtils.GetCleanNumber(2500)) && Game.Shows(TextUtils.GetCleanNumber(9000)) && Game.Shows("Sold by bob")), Game.Screen);

        Game.Call("MarketView.OnClickOnClans");
        // The third clan selector leaves three cards, with Ironclad shown as the clan name.
        Market.GetComponentsInChildren<ClanSelectorPrefab>()[2].OnClick(); // all clans, Ghostown, Ironclad, Riverside
        Assert.True(Game.Until(() => Grid.SequenceEqual(new[] { "Rivet", "Foreman Kruger", "Anvil" }) && Market.ClanNameText.text == "Ironclad"), string.Join(",", Grid));

        Search("Kruger");
        // Searching narrows the grid to the one matching card.
        Assert.True(Game.Until(() => Grid.SequenceEqual(new[] { "Foreman Kruger" })), string.Join(",", Grid));
    }

    [Fact]
    public void FiltersSortAndKeepOwnedOrMissing()
    {
        OpenMarket();
        // The arrow reverses the sort order.
        Game.Call("MarketFiltersUI.OnSortByArrow");
        // dearest first, cards without offers (no price) before them
        Assert.True(Game.Until(() => Grid.Length == 10 && Grid.Take(5).SequenceEqual(new[] { "Anvil", "Dockhand Lou", "Banshee", "Foreman Kruger", "Captain Rook" })), string.Join(",", Grid));
        Game.Call("MarketFiltersUI.OnOwned");
        Pick(1); // owned
        // Keeping owned cards leaves 8 of the 10.
        Assert.True(Game.Until(() => Grid.Length == 8 && !Grid.Contains("Foreman Kruger")), string.Join(",", Grid));
        Game.Call("MarketFiltersUI.OnOwned");
        Pick(2); // missing
        // Keeping missing cards leaves two.
        Assert.True(Game.Until(() => Grid.SequenceEqual(new[] { "Banshee", "Foreman Kruger" }) && Game.Shows(TextUtils.GetCleanNumber(2500))), string.Join(",", Grid));
        Game.Call("MarketFiltersUI.OnEdition");
        Pick(2); // prismatic: the market asked again for that edition only
        Assert.True(Game.Until(() => Grid.SequenceEqual(new[] { "Banshee", "Foreman Kruger" }) && Game.Shows(TextUtils.GetCleanNumber(9000)) && !Game.Shows(TextUtils.GetCleanNumber(2500))), Game.Screen);
    }

    [Fact]
    public void BuyingAnOfferPaysTheSellerAndAddsTheCard()
    {
        OpenMarket();
        // The one offer for character 201 identifies the seller whose balance is checked.
        var offer = Game.Server.State.MarketSales.Where(s => s.CharacterId == 201).Single();
        long carol = Game.Server.State.Players[offer.SellerId].Valleno;
        Game.Call("OfferInMarketPrefab.OnClick"); // the cheapest: Rivet for 30
        Confirm("Do you really want to buy <font=\"KOMIKAX_\">Rivet</font> for 30 valleno?");
        Assert.True(Game.Until(() => Game.Shows("You bought Rivet for 30 valleno")), Game.Screen);
        // 500 − 30 = 470, plus 100 for each of the two objectives completed, gives 670.
        Assert.Equal(470 + 100 + 100, Me.Valleno); // and the prizes of the objective "First purchase", done, and with it of "First mission"
        Assert.True(Game.Until(() => Game.Shows("Complete a mission")), Game.Screen); // the objectives done slide in, one after the other
        Game.Call("ProgressedMissionsView.OnSkipMissionShown");
        Assert.True(Game.Until(() => Game.Shows("Buy a card on the market")), Game.Screen);
        Assert.Equal(carol + 30, Game.Server.State.Players[offer.SellerId].Valleno);
        // The player had one copy before, so the purchase makes two.
        Assert.Equal(2, Me.Collection.Count(o => o.CharacterId == 201));
        Assert.DoesNotContain(offer, Game.Server.State.MarketSales);
        // The client shows the same 670 as the server.
        Assert.True(Game.Until(() => PlayerMng.Instance.Player.Valleno == 670 && Game.Shows("670")), Game.Screen);
    }

    [Fact]
    public void BuyingFromTheAllOffersPopupTakesTheRowAway()
    {
        OpenMarket();
        Search("Hollow");
        Assert.True(Game.Until(() => Grid.SequenceEqual(new[] { "Hollow Jack" })));
        Game.Call("MarketCardOffersPrefab.OnOffersBtn");
        // The rows are queried again each time, because the popup rebuilds them.
        System.Func<OfferInMarketPrefab[]> rows = () => SalesPopupView.Instance.GetComponentsInChildren<OfferInMarketPrefab>();
        Assert.True(Game.Until(() => SalesPopupView.Instance.isActiveAndEnabled && rows().Length == 2), Game.Screen);
        Game.Run(1); // the first 20 offers, then all of them
        rows()[0].OnClick(); // the cheapest: 380
        Confirm("Buy Hollow Jack?");
        // After the purchase the 380 row is gone from the screen.
        Assert.True(Game.Until(() => Game.Shows("You bought Hollow Jack for 380 valleno") && !UnityEngine.UI.ScreenText.ActiveTexts().Contains("380")), Game.Screen);
        // 500 − 380 = 120, plus 200 from the first purchase's objectives.
        Assert.Equal(120 + 200, Me.Valleno); // and the first purchase's objectives
    }

    [Fact]
    public void BuyingFromTheCardViewRefreshesItsValleno()
    {
        OpenMarket();
        InfoCardView.Instance.ShowCardInfos(CardsDB.Instance.CollectionCards[102]);
        Game.Call("InfoCardView.OnMarket");
        Assert.True(Game.Until(() => UnityEngine.Object.FindObjectOfType<OfferInInfosPrefab>() != null), Game.Screen);
        Game.Call("OfferInInfosPrefab.OnBuy");
        Confirm("Do you really want to buy <font=\"KOMIKAX_\">Moira</font> for 120 valleno?");
        Assert.True(Game.Until(() => Game.Shows("You bought Moira for 120 valleno") && UnityEngine.Object.FindObjectOfType<OfferInInfosPrefab>() == null), Game.Screen);
        // 500 − 120 = 380, plus 200 from objectives gives 580, which the card view's private
        // `vallenoText` must show.
        Assert.Equal(380 + 200, Me.Valleno); // and the first purchase's objectives
        Assert.True(Game.Until(() => CardView<TMPro.TextMeshProUGUI>("vallenoText").text == "580"), CardView<TMPro.TextMeshProUGUI>("vallenoText").text);
    }

    [Fact]
    public void BuyingWithTooFewVallenoShowsTheServerError()
    {
        OpenMarket();
        Search("Kruger");
        Assert.True(Game.Until(() => Grid.SequenceEqual(new[] { "Foreman Kruger" }) && Game.Shows(TextUtils.GetCleanNumber(2500))));
        Game.Call("OfferInMarketPrefab.OnClick"); // Foreman Kruger for 2 500
        Confirm("Buy Foreman Kruger?");
        Assert.True(Game.Until(() => Game.Shows("You don't have enough Valleno to buy this card")), Game.Screen);
        // The refused purchase leaves the balance at 500 and all 10 offers in place.
        Assert.Equal(500, Me.Valleno);
        Assert.Equal(10, Game.Server.State.MarketSales.Count);
    }

    [Fact]
    public void SellingPutsTheCardOnTheMarketToAPlayerOrToKate()
    {
        OpenMarket();
        Sell(101, 0, "75");
        // `MarketSales` is read under the state's lock.
        Assert.True(Game.Until(() => { lock (Game.Server.State) return Game.Server.State.MarketSales.Any(s => s.SellerId == Me.Id && s.Price == 75); }));
        Assert.Equal(0, Me.Collection.Count(o => o.CharacterId == 101));
        // The client's collection data for the card drops to zero.
        Assert.True(Game.Until(() => CardsDB.Instance.CollectionCards[101].CollectionData.TotalOwned == 0));

        Sell(102, 1, "90", "alice");
        // A private sale stores the recipient's player ID, here 1001.
        Assert.True(Game.Until(() => { lock (Game.Server.State) return Game.Server.State.MarketSales.Any(s => s.RecipientId == 1001 && s.CharacterId == 102 && s.Price == 90); }));

        Sell(301, 2, "");
        // A sale of sell type 2 pays `BankPrice` at once and removes the card, so the balance
        // becomes 500 plus that price.
        Assert.True(Game.Until(() => { lock (Game.Server.State) return Me.Collection.All(o => o.CharacterId != 301) && PlayerMng.Instance.Player.Valleno == 500 + Game.Server.State.BankPrice(301, ""); })); // read while the server sells

        Sell(302, 1, "90", "nobody");
        Assert.True(Game.Until(() => Game.Shows("This player doesn't exist")), Game.Screen);
        // An unknown recipient shows an error and the card is kept.
        Assert.Equal(1, Me.Collection.Count(o => o.CharacterId == 302));
    }

    [Fact]
    public void MySalesListsTheOffersAndCancellingReturnsTheCard()
    {
        OpenMarket();
        Sell(101, 0, "75");
        Assert.True(Game.Until(() => Me.Collection.All(o => o.CharacterId != 101)));
        Game.Call("MarketView.OnMySales");
        Assert.True(Game.Until(() => Game.Shows("My sales") && Game.Shows("75")), Game.Screen);
        // Cancelling returns the card to the collection, removes the offer and empties the list.
        Game.Call("MySalePrefab.OnCancelOffer");
        Assert.True(Game.Until(() => Me.Collection.Any(o => o.CharacterId == 101)));
        Assert.DoesNotContain(Game.Server.State.MarketSales, s => s.SellerId == Me.Id);
        Assert.True(Game.Until(() => UnityEngine.Object.FindObjectOfType<MySalePrefab>() == null), Game.Screen);
    }

    [Fact]
    public void APrivateSaleOfferedToMeCanBeBought()
    {
        OpenMarket();
        // Adds a private sale to this player straight into the server state.
        Game.Server.State.MarketSales.Add(new MarketSale { Id = 77, SellerId = 1002, RecipientId = Me.Id, CharacterId = 303, Level = 3, Price = 200 });
        Game.Call("MarketView.OnPrivateSales");
        Assert.True(Game.Until(() => Game.Shows("Private sales") && Game.Shows("Captain Rook") && Game.Shows("bob")), Game.Screen);
        Game.Call("PrivateSalePrefab.OnBuyOffer");
        Confirm("Buy Captain Rook?");
        Assert.True(Game.Until(() => Game.Shows("You bought Captain Rook for 200 valleno")), Game.Screen);
        // 500 − 200 + 200 = 500, and the market screen shows that 500.
        Assert.Equal(300 + 200, Me.Valleno); // and the first purchase's objectives
        Assert.Equal(2, Me.Collection.Count(o => o.CharacterId == 303));
        Assert.True(Game.Until(() => UnityEngine.UI.ScreenText.ActiveTexts().Contains("500") && UnityEngine.Object.FindObjectOfType<PrivateSalePrefab>() == null), Game.Screen); // the market's valleno, the row gone
    }

    [Fact]
    public void HistoryListsMyPurchasesAndMySales()
    {
        OpenMarket();
        Game.Call("OfferInMarketPrefab.OnClick");
        Confirm("Buy Rivet?");
        Assert.True(Game.Until(() => Game.Shows("You bought Rivet")));
        Sell(302, 0, "95");
        Assert.True(Game.Until(() => Game.Server.State.MarketSales.Any(s => s.SellerId == Me.Id)));
        // Maps a token to player 1002 and sends a raw `market.purchase` through `Server.Api` with
        // it, so that player buys my sale.
        Game.Server.State.AccessTokens["bob-token"] = 1002; // bob buys it
        int sale = Game.Server.State.MarketSales.Single(s => s.SellerId == Me.Id).Id;
        Game.Server.Api("[{\"call\":\"market.purchase\",\"params\":{\"id\":" + sale + "}}]", "OAuth oauth_token=\"bob-token\"", "en", false);

        Game.Call("MarketView.OnPurchaseHistory");
        Assert.True(Game.Until(() => Game.Shows("Purchases history") && Game.Shows("Rivet") && Game.Shows("carol")), Game.Screen);
        Game.Call("MarketView.OnSalesHistory");
        Assert.True(Game.Until(() => Game.Shows("Sales history") && Game.Shows("Marina") && Game.Shows("bob")), Game.Screen);
        // 500 − 30 for the purchase, + 95 from the sale, + 200 from objectives gives 765.
        Assert.Equal(500 - 30 + 95 + 200, Me.Valleno); // and the first purchase's objectives
    }
}
