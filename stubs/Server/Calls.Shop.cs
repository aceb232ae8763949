// Stand-in for the game's server: the shop's calls (packs, gauges, Immortal lottery, daily legendary and market offers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        static readonly Random ShopRandom = new Random();

        static JsonObject CardReward(ServerState st, ServerPlayer p, int characterId, int level, string state)
        {
            p.Collection.Add(new OwnedCard { Id = st.NextId++, CharacterId = characterId, Level = level, State = state });
            var ch = (JsonObject)st.Character(characterId).DeepClone();
            ch["level"] = level; ch["state"] = state;
            return new JsonObject { ["type"] = "card", ["character"] = ch };
        }

        // Each card reward's character with the player's collection entry once all are added (RewardsView tells NEW cards by it).
        static JsonArray WithCollection(ServerState st, ServerPlayer p, JsonArray rewards)
        {
            foreach (var r in rewards.SelectMany(n => n is JsonArray l ? l.ToList() : new List<JsonNode> { n }))
                if (r["character"] is JsonObject ch) ch["collectionData"] = CollectionEntry(p, st.Character((int)ch["id"]));
            return rewards;
        }

        static JsonObject PromoGauge(ServerState st, ServerPlayer p)
        {
            var g = (JsonObject)st.Shop["promoGauge"].DeepClone();
            g["currentValue"] = p.PromoCredits;
            g["endTimestamp"] = st.StartTime + (long)g["days"] * 86400;
            return g;
        }

        static JsonObject SkinGauge(ServerState st, ServerPlayer p)
        {
            var g = (JsonObject)st.Shop["skinGauge"].DeepClone();
            g.Remove("characters");
            g["nbCredits"] = p.SkinCredits;
            return g;
        }

        static JsonObject Lottery(ServerState st, ServerPlayer p)
        {
            var l = (JsonObject)st.Shop["lottery"].DeepClone();
            l["endTimestamp"] = st.StartTime + (long)l["days"] * 86400;
            l["nbSpentCredits"] = p.LotteryCredits;
            return l;
        }

        // Credits spent in the shop fill the gauges and count for the lottery.
        static void SpendCredits(ServerPlayer p, long credits)
        {
            if (p.Credits < credits) throw new ServerError(31, "You don't have enough credits");
            p.Credits -= credits;
            p.PromoCredits += credits; p.SkinCredits += credits; p.LotteryCredits += credits;
        }

        partial void RegisterShopCalls()
        {
            Calls["shop.packs"] = c => new JsonObject
            {
                ["Packs"] = c.State.Shop["packs"].DeepClone(), ["PromoGauge"] = PromoGauge(c.State, c.Player), ["SkinGauge"] = SkinGauge(c.State, c.Player),
                ["ShopBundles"] = new JsonArray(), ["ILELottery"] = Lottery(c.State, c.Player),
            };
            Calls["shop.hasPromoGauge"] = c => new JsonObject { ["hasPromoGauge"] = c.State.Shop["promoGauge"] != null };
            Calls["shop.purchasePack"] = c =>
            {
                var pack = c.State.Shop["packs"].AsArray().FirstOrDefault(k => (int)k["id"] == c.Int("id")) ?? throw new ServerError(30, "This pack is not available");
                int amount = c.Int("amount", 1), nbClans = (int)pack["nb_clans"];
                if (amount < 1 || amount > 8) throw new ServerError(32, "You can buy 1 to 8 packs at once");
                var clans = c.Params["selectedClanIDs"] is JsonArray a ? a.Select(n => (int)n).ToList() : new List<int>();
                if (clans.Count < nbClans) throw new ServerError(33, "You didn't select enough clans");
                var excluded = pack["excludedCharacters"]?.AsArray().Select(n => (int)n).ToList() ?? new List<int>();
                var pool = pack["potentialsCharacters"] is JsonArray pc ? pc.Select(n => (int)n).ToList()
                    : c.State.Characters.Where(ch => nbClans == 0 || clans.Contains((int)ch["clanID"])).Select(ch => (int)ch["id"]).Where(id => !excluded.Contains(id)).ToList();
                SpendCredits(c.Player, (long)pack["cost_in_credits"] * amount);
                var rewards = new JsonArray();
                for (int i = 0; i < amount; i++)
                {
                    var cards = new JsonArray();
                    for (int j = 0; j < (int)pack["nb_cards"]; j++)
                    {
                        var ch = c.State.Character(pool[ShopRandom.Next(pool.Count)]);
                        cards.Add(CardReward(c.State, c.Player, (int)ch["id"], (int)ch["levelMin"], ""));
                    }
                    rewards.Add(cards);
                }
                return new JsonObject
                {
                    ["Player"] = c.Player.ToClient(), ["Rewards"] = WithCollection(c.State, c.Player, rewards), ["PromoGauge"] = PromoGauge(c.State, c.Player),
                    ["SkinGauge"] = SkinGauge(c.State, c.Player), ["ILELottery"] = Lottery(c.State, c.Player),
                };
            };
            Calls["shop.purchasePromo"] = c =>
            {
                var g = c.State.Shop["promoGauge"];
                if (c.Player.PromoCredits < (long)g["maxValue"]) throw new ServerError(34, "Spend " + ((long)g["maxValue"] - c.Player.PromoCredits) + " more credits to unlock this offer");
                c.Player.PromoCredits -= (long)g["maxValue"];
                var ids = g["descriptionData"].AsArray().Select(n => (int)n).ToList();
                var ch = c.State.Character(ids[ShopRandom.Next(ids.Count)]);
                return new JsonObject
                {
                    ["PromoGauge"] = PromoGauge(c.State, c.Player),
                    ["Rewards"] = WithCollection(c.State, c.Player, new JsonArray(CardReward(c.State, c.Player, (int)ch["id"], (int)ch["levelMin"], ""))),
                };
            };
            Calls["shop.purchaseSkinGauge"] = c =>
            {
                var g = c.State.Shop["skinGauge"];
                long max = (long)g["maxCredits"];
                if (c.Player.SkinCredits < max) throw new ServerError(35, "Spend " + (max - c.Player.SkinCredits) + " more credits to fill the gauge");
                var rewards = new JsonArray();
                var ids = g["characters"].AsArray().Select(n => (int)n).ToList();
                for (; c.Player.SkinCredits >= max; c.Player.SkinCredits -= max)
                {
                    var ch = c.State.Character(ids[ShopRandom.Next(ids.Count)]);
                    rewards.Add(CardReward(c.State, c.Player, (int)ch["id"], (int)ch["levelMax"], "p"));
                }
                return new JsonObject { ["SkinGauge"] = SkinGauge(c.State, c.Player), ["Rewards"] = WithCollection(c.State, c.Player, rewards) };
            };
            Calls["shop.dailyLds"] = c => new JsonObject
            {
                ["Characters"] = c.State.Shop["dailyLds"].DeepClone(),
                ["alreadyBoughtIDs"] = new JsonArray(c.Player.BoughtLds.Select(i => (JsonNode)i).ToArray()),
            };
            // A daily offer's id is its character's id (LegendaryOfferCard looks the card up by it).
            Calls["shop.purchaseDailyLd"] = c =>
            {
                var offer = c.State.Shop["dailyLds"].AsArray().FirstOrDefault(o => (int)o["id"] == c.Int("id")) ?? throw new ServerError(36, "This offer is not available");
                if (c.Player.BoughtLds.Contains((int)offer["id"])) throw new ServerError(37, "You already bought this offer today");
                SpendCredits(c.Player, (long)offer["costInCredits"]);
                c.Player.BoughtLds.Add((int)offer["id"]);
                return new JsonObject
                {
                    ["Rewards"] = WithCollection(c.State, c.Player, new JsonArray(CardReward(c.State, c.Player, (int)offer["id"], (int)offer["level"], (string)offer["state"]))),
                    ["Player"] = c.Player.ToClient(),
                };
            };
            // A store purchase (Unity IAP, Steam, Tapjoy) checked by the server: credits only for a receipt the store gave, i.e.
            // never from the store stand-in, which answers unpaid (its caller in the game is not in src; a test passes one).
            Calls["shop.validatePurchase"] = c =>
            {
                var offer = c.State.Shop["creditOffers"].AsArray().FirstOrDefault(o => (string)o["productID"] == c.Str("productID")) ?? throw new ServerError(38, "Unknown product");
                if (c.Str("receipt") == "") throw new ServerError(39, "The store did not confirm the payment");
                c.Player.Credits += (long)offer["credits"];
                return new JsonObject
                {
                    ["Rewards"] = new JsonArray(new JsonObject { ["type"] = "credits", ["value"] = (long)offer["credits"] }), ["Player"] = c.Player.ToClient(),
                };
            };
            // The day's market picks: the cheapest public offers of other players, each with its whole character.
            Calls["market.dailyShopSales"] = c =>
            {
                var sales = c.State.MarketSales.Where(s => s.RecipientId == 0 && s.SellerId != c.Player.Id).OrderBy(s => s.Price).Take((int)c.State.Shop["dailyShopSales"]);
                return new JsonObject
                {
                    ["Sales"] = new JsonArray(sales.Select(s =>
                    {
                        var o = Offer(c.State, s, true, s.SellerId);
                        o["character"] = o["Character"].DeepClone();
                        o.Remove("Character");
                        return (JsonNode)o;
                    }).ToArray()),
                };
            };
        }
    }
}
