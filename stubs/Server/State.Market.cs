// Stand-in for the game's server: the market's state (offers on sale, public or to one player, and the sales
// history), seeded from seed/market.json on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public class MarketSale
    {
        public int Id, SellerId, RecipientId, CharacterId, Level, Serial; // RecipientId 0: public offer
        public string State = "";
        public long Price, SaleTime;
        public int BuyerId; public long SoldTime; // set once bought (then in the history)
    }

    public partial class ServerState
    {
        List<MarketSale> marketSales, marketHistory;
        public List<MarketSale> MarketSales { get { SeedMarket(); return marketSales; } }     // on sale now
        public List<MarketSale> MarketHistory { get { SeedMarket(); return marketHistory; } } // sold

        void SeedMarket()
        {
            if (marketSales != null) return;
            marketSales = new List<MarketSale>();
            marketHistory = new List<MarketSale>();
            var seed = AreaSeed("market");
            foreach (var p in seed["sellers"].AsArray()) if (!Players.ContainsKey((int)p["id"])) AddPlayer(p.AsObject());
            foreach (var s in seed["sales"].AsArray())
                marketSales.Add(new MarketSale
                {
                    Id = NextId++, SellerId = (int)s["seller"], CharacterId = (int)s["character"], Level = (int)s["level"],
                    State = (string)s["state"] ?? "", Price = (long)s["price"], SaleTime = StartTime - (long?)s["age"] ?? 0,
                });
        }

        /// <summary>What Kate (the bank) pays for one card: the bank prices by rarity of seed/collection.json (as
        /// market.characterBankData shows them) when that file is there, times 5 for a prismatic card.</summary>
        public long BankPrice(int characterId, string state)
        {
            var prices = File.Exists(Path.Combine(AppContext.BaseDirectory, "seed", "collection.json")) ? AreaSeed("collection")["bankPrices"] : null;
            long price = (long?)prices?[(string)Character(characterId)["rarity"]] ?? 10;
            return state == "p" ? price * 5 : price;
        }
    }
}
