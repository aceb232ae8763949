/*
 * Talks to the market endpoints of the game API: loading the market listing, paging through
 * private, own and historical sales, buying or cancelling an offer, and selling cards publicly, to
 * a named player or to the bank. Each method issues at most one API call. On an error response,
 * the method shows the first error in a generic popup and returns without running the success
 * callback. Purchases and sales also replace the local player from the returned Player data and
 * update the card's owned copies. This keeps the local collection in step with the server's
 * answer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarketHandler : MonoBehaviour
{
    /// <summary>
    /// The edition argument is sent as onlyState and defaults to all. Because the parsing loop sits
    /// inside the null check, MarketCharacters is only read when a callback is given.
    /// </summary>
    public static void LoadMarket(Action<List<MarketData>> onMarketLoaded, string edition = "all")
    {
        const string EndPoint = "market.characters";
        var kwargs = new Dictionary<string, object>
        {
            { "onlyState", edition },
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            if (onMarketLoaded != null)
            {
                List<MarketData> marketData = new List<MarketData>();
                foreach (var v in data.Get<List<object>>("MarketCharacters"))
                {
                    marketData.Add(new MarketData(new Data(v)));
                }

                onMarketLoaded(marketData);
            }
        }));
    }

    /// <summary>
    /// Requests the given page of private sales, 50 per page, sorted by ascending price. The flag
    /// passed to the callback is true only when hasNextPage exists and is true; a missing key reads
    /// as the last page.
    /// </summary>
    public static void LoadPrivateSales(int page, Action<List<MarketOffer>, bool> onPrivateSalesLoaded)
    {
        const string EndPoint = "market.privateSales";
        var kwargs = new Dictionary<string, object>
        {
            { "page", page },
            { "nbPerPage", 50 },
            { "sortBy", "price" },
            { "orderBy", "asc" },
            { "groupType", "all" }
        };
       
        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            if (onPrivateSalesLoaded != null)
            {
                List<MarketOffer> marketOffers = new List<MarketOffer>();
                foreach (object v in data.Get<List<object>>("Sales"))
                {
                    Data d = new Data(v);
                    // Each sale carries its own Character entry, which becomes a new Card for the
                    // offer. LoadOffers differs here, because it reuses the card it was given.
                    marketOffers.Add(new MarketOffer(d, new Card(d.GetData("Character"))));
                }

                onPrivateSalesLoaded(marketOffers, data.Exist("hasNextPage") && data.Get<bool>("hasNextPage"));
            }
        }));
    }

    /// <summary>
    /// Uses the same paging, parsing and next-page flag as LoadPrivateSales, but for the player's
    /// current sales. It sends no sort or group arguments.
    /// </summary>
    public static void LoadMySales(int page, Action<List<MarketOffer>, bool> onPrivateSalesLoaded)
    {
        const string EndPoint = "market.currentSales";
        var kwargs = new Dictionary<string, object>
        {
            { "page", page },
            { "nbPerPage", 50 }
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            if (onPrivateSalesLoaded != null)
            {
                List<MarketOffer> marketOffers = new List<MarketOffer>();
                foreach (object v in data.Get<List<object>>("Sales"))
                {
                    Data d = new Data(v);
                    marketOffers.Add(new MarketOffer(d, new Card(d.GetData("Character"))));
                }

                onPrivateSalesLoaded(marketOffers, data.Exist("hasNextPage") && data.Get<bool>("hasNextPage"));
            }
        }));
    }

    /// <summary>
    /// Cancels the sale identified by the offer's OfferID. The callback takes no arguments and runs
    /// only when there are no errors.
    /// </summary>
    public static void CancelSale(MarketOffer mO, Action onSaleCancelled)
    {
        const string EndPoint = "market.cancelCurrentSale";
        var kwargs = new Dictionary<string, object>
        {
            { "id", mO.OfferID }
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            if (onSaleCancelled != null)
            {
                onSaleCancelled();
            }
        }));
    }

    /// <summary>
    /// Sales history and purchases history share one endpoint and differ only in the history
    /// argument. Here the offers are parsed before the null check, so History is read even when no
    /// callback is given.
    /// </summary>
    public static void GetSalesHistory(int page, Action<List<MarketOffer>, bool> onHistoryLoaded)
    {
        const string EndPoint = "market.history";
        var kwargs = new Dictionary<string, object>
        {
            { "page", page },
            { "nbPerPage", 50 },
            { "history", "sales" }
        };
       
        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            List<MarketOffer> marketOffers = new List<MarketOffer>();
            foreach (object v in data.Get<List<object>>("History"))
            {
                Data d = new Data(v);
                marketOffers.Add(new MarketOffer(d, new Card(d.GetData("Character"))));
            }

            if (onHistoryLoaded != null)
            {
                onHistoryLoaded(marketOffers, data.Exist("hasNextPage") && data.Get<bool>("hasNextPage"));
            }
        }));
    }

    /// <summary>
    /// Works like GetSalesHistory, with the history argument set to purchases.
    /// </summary>
    public static void GetPurchasesHistory(int page, Action<List<MarketOffer>, bool> onHistoryLoaded)
    {
        const string EndPoint = "market.history";
        var kwargs = new Dictionary<string, object>
        {
            { "page", page },
            { "nbPerPage", 50 },
            { "history", "purchases" }
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            List<MarketOffer> marketOffers = new List<MarketOffer>();
            foreach (object v in data.Get<List<object>>("History"))
            {
                Data d = new Data(v);
                marketOffers.Add(new MarketOffer(d, new Card(d.GetData("Character"))));
            }

            if (onHistoryLoaded != null)
            {
                onHistoryLoaded(marketOffers, data.Exist("hasNextPage") && data.Get<bool>("hasNextPage"));
            }
        }));
    }

    /// <summary>
    /// Lists the sales of one card. It defaults to page 0, up to 999 results and every edition. The
    /// value DoSingleApiCall returns is handed back to the caller, and every offer reuses the given
    /// card instead of building one from the response.
    /// </summary>
    public static long LoadOffers(Card card, Action<List<MarketOffer>> onOffersLoaded, int page = 0, int maxCountResult = 999, string edition = "all")
    {
        const string EndPoint = "market.characterSales";
        var kwargs = new Dictionary<string, object>
        {
            { "id", card.ID },
            { "page", page },
            { "nbPerPage", maxCountResult },
            { "onlyState", edition },
        };

        return API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            if (onOffersLoaded != null)
            {
                List<MarketOffer> marketOffers = new List<MarketOffer>();
                foreach (var v in data.Get<List<object>>("Sales"))
                {
                    marketOffers.Add(new MarketOffer(new Data(v), card));
                }

                onOffersLoaded(marketOffers);
            }
        }));
    }

    /// <summary>
    /// On failure, the popup shows and then onOfferBuyError runs if set. On success, the player is
    /// replaced from the response, one copy is added to the collection card, a spend_valleno event
    /// logs the offer price, and only then does onOfferBought run.
    /// </summary>
    public static void BuyOffer(MarketOffer mO, Action onOfferBought, Action onOfferBuyError = null)
    {
        const string EndPoint = "market.purchase";
        var kwargs = new Dictionary<string, object>
        {
            { "id", mO.OfferID }
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                if (onOfferBuyError != null)
                {
                    onOfferBuyError();
                }
                
                return;
            }

            PlayerMng.Instance.Player.SetData(data.GetData("Player"));
            // Adds one copy at the offer's level and state. The lookup uses the offer card's ID,
            // so that card has to be present in CardsDB's CollectionCards.
            CardsDB.Instance.CollectionCards[mO.Card.ID].CollectionData.AddOwned(mO.Level, mO.State, 1);
            FirebaseMng.Instance.LogEvent("spend_valleno", new Dictionary<string, object>
            {
                { "type", "market" },
                { "quantity", mO.Price }
            });
            if (onOfferBought != null)
            {
                onOfferBought();
            }
        }));
    }

    /// <summary>
    /// Puts quantity copies at the given level and state up for public sale at price. State i needs
    /// a serial; with the default -1, a popup asks for a certificate and no request is sent.
    /// </summary>
    public static void SellCard(Card card, int level, string state, int quantity, long price, Action onSaleDone, int serial = -1)
    {
        var kwargs = new Dictionary<string, object>
        {
            { "id", card.ID },
            { "level", level },
            { "state", state },
            { "quantity", quantity },
            { "price", price },
            { "type", "public" }
        };
        
        // For example, state i with serial 12 adds serial = 12 to the arguments. Any other state
        // ignores serial completely.
        if (state.Equals("i"))
        {
            if (serial == -1)
            {
                GenericPopupView.Instance.Show(T._("Error"), T._("Select a certificate to sell with your Immortal Legacy Edition"));
                return;
            }
            
            kwargs.Add("serial", serial);
        }

        API.DoSingleApiCall(new APICall("market.sell", kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            PlayerMng.Instance.Player.SetData(data.GetData("Player"));

            // A non-null CollectionCharacter in the response replaces the card's collection data.
            // Otherwise the sold copies are removed locally using the same level, state and
            // quantity that were sent.
            if (data.Exist("CollectionCharacter") && data.Get("CollectionCharacter") != null)
            {
                card.CollectionData.SetData(data.GetData("CollectionCharacter"));
            }
            else
            {
                card.CollectionData.RemoveFromOwned(level, state, quantity);
            }

            if (onSaleDone != null)
            {
                onSaleDone();
            }
        }));
    }

    /// <summary>
    /// Works like SellCard, but with type private and the recipient's name as recipientName. The
    /// same serial rule applies for state i.
    /// </summary>
    public static void SellCardToTarget(Card card, int level, string state, int quantity, long price, string target, Action onPrivateSaleDone, int serial = -1)
    {
        var kwargs = new Dictionary<string, object>
        {
            { "id", card.ID },
            { "level", level },
            { "state", state },
            { "quantity", quantity },
            { "price", price },
            { "type", "private" },
            { "recipientName", target }
        };

        if (state.Equals("i"))
        {
            if (serial == -1)
            {
                GenericPopupView.Instance.Show(T._("Error"), T._("Select a certificate to sell with your Immortal Legacy Edition"));
                return;
            }

            kwargs.Add("serial", serial);
        }
        
        API.DoSingleApiCall(new APICall("market.sell", kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            PlayerMng.Instance.Player.SetData(data.GetData("Player"));

            if (data.Exist("CollectionCharacter") && data.Get("CollectionCharacter") != null)
            {
                card.CollectionData.SetData(data.GetData("CollectionCharacter"));
            }
            else
            {
                card.CollectionData.RemoveFromOwned(level, state, quantity);
            }

            if (onPrivateSaleDone != null)
            {
                onPrivateSaleDone();
            }
        }));
    }

    /// <summary>
    /// Sells to the bank with type kate. It sends no price and no serial, and no state check
    /// happens before the request.
    /// </summary>
    public static void SellCardToBank(Card card, int level, string state, int quantity, Action onBankSaleDone)
    {
        const string EndPoint = "market.sell";
        var kwargs = new Dictionary<string, object>
        {
            { "id", card.ID },
            { "level", level },
            { "state", state },
            { "quantity", quantity },
            { "type", "kate" }
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            // Valleno is read before and after SetData so that the info card, when active, can
            // animate the gain. For example, 1000 before and 1250 after animates from 1000 to
            // 1250.
            long vallenoAmountBefore = PlayerMng.Instance.Player.Valleno;
            PlayerMng.Instance.Player.SetData(data.GetData("Player"));
            long vallenoAmountAfter = PlayerMng.Instance.Player.Valleno;

            if (InfoCardView.Instance.isActiveAndEnabled)
            {
                InfoCardView.Instance.ShowVallenoIncreaseAnimation(vallenoAmountBefore, vallenoAmountAfter);
            }

            // Uses the same collection rule as SellCard: replace from CollectionCharacter when it
            // is present and non-null, otherwise remove the sold copies locally.
            if (data.Exist("CollectionCharacter") && data.Get("CollectionCharacter") != null)
            {
                card.CollectionData.SetData(data.GetData("CollectionCharacter"));
            }
            else
            {
                card.CollectionData.RemoveFromOwned(level, state, quantity);
            }

            if (onBankSaleDone != null)
            {
                onBankSaleDone();
            }
        }));
    }
}
