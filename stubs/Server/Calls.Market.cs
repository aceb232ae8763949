// Stand-in for the game's server: the market's calls (browse, offers, buy, sell, my sales, private sales, history).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        // An offer as MarketOffer reads it; withCharacter: the whole character under "Character" (private sales, my sales, history).
        static JsonObject Offer(ServerState st, MarketSale s, bool withCharacter, int otherPartyId)
        {
            var ch = withCharacter ? (JsonObject)st.Character(s.CharacterId).DeepClone() : new JsonObject { ["id"] = s.CharacterId };
            ch["level"] = s.Level; ch["state"] = s.State; ch["serial"] = s.Serial;
            var o = new JsonObject
            {
                ["id"] = s.Id, ["price"] = s.Price, ["saleTime"] = s.SoldTime != 0 ? s.SoldTime : s.SaleTime, ["isPrivate"] = s.RecipientId != 0,
                [withCharacter ? "Character" : "character"] = ch,
            };
            o["player"] = st.Players.TryGetValue(otherPartyId, out var p) ? p.ToClient() : new JsonObject { ["id"] = 0, ["aao"] = 0, ["name"] = "" }; // id 0: to the public
            return o;
        }

        static MarketSale MySale(CallContext c) =>
            c.State.MarketSales.FirstOrDefault(s => s.Id == c.Int("id")) ?? throw new ServerError(21, "This offer is no longer available");

        /// <summary>Adds the public offers' counts and lowest prices of the character "id" to e: "sales[_state]", "min_price[_state]".</summary>
        static JsonObject MarketPrices(JsonObject e, ServerState st, string only = "all")
        {
            int id = (int)e["id"];
            e["sales"] = 0; e["min_price"] = 0;
            foreach (var g in st.MarketSales.Where(s => s.CharacterId == id && s.RecipientId == 0 && (only == "all" || s.State == only)).GroupBy(s => s.State))
            {
                string suffix = g.Key == "" ? "" : "_" + g.Key;
                e["sales" + suffix] = g.Count();
                e["min_price" + suffix] = g.Min(s => s.Price);
            }
            return e;
        }

        partial void RegisterMarketCalls()
        {
            Calls["market.characters"] = c =>
            {
                string only = c.Str("onlyState", "all");
                var list = new JsonArray();
                foreach (var ch in c.State.Characters) list.Add(MarketPrices(new JsonObject { ["id"] = (int)ch["id"] }, c.State, only));
                return new JsonObject { ["MarketCharacters"] = list };
            };
            Calls["market.characterSales"] = c =>
            {
                string only = c.Str("onlyState", "all");
                var sales = c.State.MarketSales.Where(s => s.CharacterId == c.Int("id") && s.RecipientId == 0 && (only == "all" || s.State == only))
                    .OrderBy(s => s.Price).Select(s => (JsonNode)Offer(c.State, s, false, s.SellerId));
                return Page(sales, c.Int("page"), c.Int("nbPerPage", 999), "Sales");
            };
            Calls["market.privateSales"] = c => Page(c.State.MarketSales.Where(s => s.RecipientId == c.Player.Id).OrderBy(s => s.Price)
                .Select(s => (JsonNode)Offer(c.State, s, true, s.SellerId)), c.Int("page"), c.Int("nbPerPage", 50), "Sales");
            Calls["market.currentSales"] = c => Page(c.State.MarketSales.Where(s => s.SellerId == c.Player.Id).OrderByDescending(s => s.SaleTime)
                .Select(s => (JsonNode)Offer(c.State, s, true, s.RecipientId)), c.Int("page"), c.Int("nbPerPage", 50), "Sales");
            Calls["market.cancelCurrentSale"] = c =>
            {
                var s = MySale(c);
                if (s.SellerId != c.Player.Id) throw new ServerError(22, "This sale is not yours");
                c.State.MarketSales.Remove(s);
                c.Player.Collection.Add(new OwnedCard { Id = c.State.NextId++, CharacterId = s.CharacterId, Level = s.Level, State = s.State });
                return new JsonObject { ["Player"] = c.Player.ToClient() };
            };
            Calls["market.history"] = c =>
            {
                bool sales = c.Str("history") == "sales";
                var l = c.State.MarketHistory.Where(s => (sales ? s.SellerId : s.BuyerId) == c.Player.Id).OrderByDescending(s => s.SoldTime)
                    .Select(s => (JsonNode)Offer(c.State, s, true, sales ? s.BuyerId : s.SellerId));
                return Page(l, c.Int("page"), c.Int("nbPerPage", 50), "History");
            };
            Calls["market.purchase"] = c =>
            {
                var s = MySale(c);
                if (s.SellerId == c.Player.Id) throw new ServerError(23, "You can't buy your own offer");
                if (s.RecipientId != 0 && s.RecipientId != c.Player.Id) throw new ServerError(21, "This offer is no longer available");
                if (c.Player.Valleno < s.Price) throw new ServerError(24, "You don't have enough Valleno to buy this card");
                c.Player.Valleno -= s.Price;
                if (c.State.Players.TryGetValue(s.SellerId, out var seller)) seller.Valleno += s.Price;
                c.Player.Collection.Add(new OwnedCard { Id = c.State.NextId++, CharacterId = s.CharacterId, Level = s.Level, State = s.State });
                c.State.MarketSales.Remove(s);
                s.BuyerId = c.Player.Id; s.SoldTime = ServerState.Now;
                c.State.MarketHistory.Add(s);
                ProgressMissions(c.Player, "market.buy");
                return new JsonObject { ["Player"] = c.Player.ToClient() };
            };
            Calls["market.sell"] = c =>
            {
                var ch = c.State.Character(c.Int("id")) ?? throw new ServerError(7, "Unknown character");
                int level = c.Int("level"), quantity = c.Int("quantity", 1);
                string state = c.Str("state"), type = c.Str("type");
                long price = c.Long("price");
                var owned = c.Player.Collection.Where(o => o.CharacterId == (int)ch["id"] && o.Level == level && o.State == state).Take(quantity).ToList();
                if (quantity < 1 || owned.Count < quantity) throw new ServerError(25, "You don't have enough copies of this card");
                int recipient = 0;
                if (type == "private")
                {
                    var r = c.State.FindPlayer(c.Str("recipientName").Trim());
                    if (r == null) throw new ServerError(26, "This player doesn't exist");
                    if (r.Id == c.Player.Id) throw new ServerError(27, "You can't sell a card to yourself");
                    recipient = r.Id;
                }
                else if (type != "public" && type != "kate") throw new ServerError(28, "Unknown sale type");
                if (type != "kate" && price <= 0) throw new ServerError(29, "Please enter a price");
                foreach (var o in owned)
                {
                    c.Player.Collection.Remove(o);
                    if (type == "kate") c.Player.Valleno += c.State.BankPrice(o.CharacterId, o.State);
                    else c.State.MarketSales.Add(new MarketSale
                    {
                        Id = c.State.NextId++, SellerId = c.Player.Id, RecipientId = recipient, CharacterId = o.CharacterId, Level = o.Level,
                        State = o.State, Serial = c.Int("serial"), Price = price, SaleTime = ServerState.Now,
                    });
                }
                return new JsonObject { ["Player"] = c.Player.ToClient(), ["CollectionCharacter"] = CollectionEntry(c.Player, ch) };
            };
        }
    }
}
