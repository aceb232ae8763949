// Stand-in for the game's server: the collection and decks calls (area 3) — decks, evolve / devolve,
// deck formats, auto-deck and the bank price of a character — on ServerState.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        // A card of a deck as the client's CardInDeck reads it: the character's data with its level and state.
        static JsonObject DeckCard(ServerState s, OwnedCard o)
        {
            var ch = (JsonObject)s.Character(o.CharacterId).DeepClone();
            ch["level"] = o.Level;
            ch["state"] = o.State;
            return ch;
        }

        static JsonObject DeckJson(ServerState s, ServerPlayer p, ServerDeck d) => new JsonObject
        {
            ["id"] = d.Id, ["name"] = d.Name, ["isCurrent"] = d.Id == p.CurrentDeckId,
            ["Characters"] = new JsonArray(d.Cards.Select(o => (JsonNode)DeckCard(s, o)).ToArray()),
        };

        static ServerDeck FindDeck(CallContext c) =>
            c.Player.Decks(c.State).FirstOrDefault(d => d.Id == c.Long("id")) ?? throw new ServerError(30, "This deck doesn't exist");

        static List<OwnedCard> Copies(ServerPlayer p, int id, int level, string state) =>
            p.Collection.Where(o => o.CharacterId == id && o.Level == level && o.State == state).ToList();

        // Whether a deck meets a format's criteria (those the seeded formats use).
        static bool FollowsFormat(ServerState s, ServerDeck d, JsonNode format) => format["criteria"].AsArray().All(k =>
        {
            var v = k["value"];
            switch ((string)k["name"])
            {
                case "min_characters": return d.Cards.Count >= (int)v;
                case "max_characters": return d.Cards.Count <= (int)v;
                case "max_stars": return d.Cards.Sum(o => o.Level) <= (int)v;
                case "no_doubles": return d.Cards.Select(o => o.CharacterId).Distinct().Count() == d.Cards.Count;
                case "forbidden_character_list": return !d.Cards.Any(o => v.AsArray().Any(n => (int)n == o.CharacterId));
                case "forbidden_clan_list": return !d.Cards.Any(o => v.AsArray().Any(n => (int)n == (int)s.Character(o.CharacterId)["clanID"]));
                default: return true;
            }
        });

        partial void RegisterCollectionCalls()
        {
            Calls["collections.decks"] = c =>
            {
                var format = c.State.DeckFormats.FirstOrDefault(f => (long)f["id"] == c.Long("deckFormatID", -1));
                return new JsonObject
                {
                    ["Decks"] = new JsonArray(c.Player.Decks(c.State).Where(d => format == null || FollowsFormat(c.State, d, format))
                        .Select(d => (JsonNode)DeckJson(c.State, c.Player, d)).ToArray()),
                };
            };
            Calls["collections.deck"] = c => new JsonObject { ["Deck"] = DeckJson(c.State, c.Player, FindDeck(c)) };
            Calls["collections.setCurrentDeckID"] = c => { c.Player.CurrentDeckId = FindDeck(c).Id; return new JsonObject(); };
            Calls["collections.saveDeck"] = c =>
            {
                var decks = c.Player.Decks(c.State);
                var deck = c.Params["id"] != null ? FindDeck(c) : null;
                if (deck == null && decks.Count >= c.Player.MaxDecks) throw new ServerError(31, "You already have " + c.Player.MaxDecks + " decks");
                string name = c.Str("name").Trim();
                if (name == "") throw new ServerError(32, "Your deck needs a name");
                var cards = new List<OwnedCard>();
                foreach (var e in c.Params["charactersData"]?.AsArray() ?? new JsonArray())
                    cards.Add(new OwnedCard { CharacterId = (int)e["id"], Level = (int)e["level"], State = (string)e["state"] ?? "" });
                foreach (var g in cards.GroupBy(o => (o.CharacterId, o.Level, o.State)))
                    if (Copies(c.Player, g.Key.CharacterId, g.Key.Level, g.Key.State).Count < g.Count())
                        throw new ServerError(33, "You don't own enough copies of " + ((string)c.State.Character(g.Key.CharacterId)?["name"] ?? "this character"));
                if (deck == null) decks.Add(deck = new ServerDeck { Id = c.State.NextId++ });
                deck.Name = name;
                deck.Cards = cards;
                return new JsonObject { ["Deck"] = DeckJson(c.State, c.Player, deck) };
            };
            Calls["collections.deleteDeck"] = c =>
            {
                var deck = FindDeck(c);
                c.Player.Decks(c.State).Remove(deck);
                if (c.Player.CurrentDeckId == deck.Id) c.Player.CurrentDeckId = c.Player.Decks(c.State).FirstOrDefault()?.Id ?? 0;
                return new JsonObject();
            };

            // Evolve: `quantity` copies of (id, level, state) go one level up, paid with the XP reserve then valleno.
            Func<CallContext, int, JsonObject> evolve = (c, step) =>
            {
                var ch = c.State.Character(c.Int("id")) ?? throw new ServerError(7, "Unknown character");
                int level = c.Int("level"), quantity = Math.Max(1, c.Int("quantity", 1));
                string state = c.Str("state");
                var copies = Copies(c.Player, (int)ch["id"], level, state);
                if (copies.Count < quantity) throw new ServerError(34, "You don't own enough copies of this character");
                if (step > 0 && level >= (int)ch["levelMax"]) throw new ServerError(35, "This character is already at its highest level");
                if (step < 0 && (level <= (int)ch["levelMin"] || state != "i")) throw new ServerError(36, "This character can't be devolved");
                if (step > 0 && state != "i")
                {
                    long xpCost = (long)c.State.Config["evoCostTable"][(level + 1).ToString()] * quantity;
                    long xp = Math.Min(xpCost, c.Player.XpReserve);
                    long valleno = (long)Math.Round((xpCost - xp) * (double)c.State.Config["vallenoFor100CharacterXP"] / 100);
                    if (valleno > c.Player.Valleno) throw new ServerError(37, "You don't have enough Valleno");
                    c.Player.Valleno -= valleno;
                    if (xp > 0) c.Player.Extra["XPReserve"] = new JsonObject { ["currentXP"] = c.Player.XpReserve - xp, ["maxXP"] = 1000 };
                }
                foreach (var o in copies.Take(quantity)) o.Level += step;
                foreach (var d in c.Player.Decks(c.State)) // a deck keeps no more of the old level than remain owned
                    foreach (var o in d.Cards.Where(k => k.CharacterId == (int)ch["id"] && k.Level == level && k.State == state).Skip(copies.Count - quantity).ToList())
                        o.Level += step;
                return new JsonObject { ["Player"] = c.Player.ToClient(), ["CollectionCharacter"] = CollectionEntry(c.Player, ch) };
            };
            Calls["collections.evolve"] = c => evolve(c, 1);
            Calls["collections.devolve"] = c => evolve(c, -1);

            Calls["deckformats.get"] = c => new JsonObject { ["DeckFormats"] = c.State.DeckFormats.DeepClone() };

            // Auto-deck: the clans the player owns cards of, then a deck of the best owned cards of the chosen clans.
            Calls["autodeck.clans"] = c =>
            {
                var seed = c.State.CollectionSeed["autodeck"];
                var clans = c.State.Clans.Select(k => (int)k["id"])
                    .Select(id => new { id, n = c.Player.Collection.Count(o => (int)c.State.Character(o.CharacterId)["clanID"] == id) })
                    .Where(k => k.n > 0);
                return new JsonObject
                {
                    ["maxClansSelected"] = (int)seed["maxClansSelected"], ["nbMinCharacters"] = (int)seed["nbMinCharacters"],
                    ["Clans"] = new JsonArray(clans.Select(k => (JsonNode)new JsonObject { ["id"] = k.id, ["nbCompatibleChars"] = k.n }).ToArray()),
                };
            };
            Calls["autodeck.generate"] = c =>
            {
                var seed = c.State.CollectionSeed["autodeck"];
                var ids = c.Params["selectedClansIDs"]?.AsArray().Select(n => (int)n).ToList() ?? new List<int>();
                if (c.State.Room(c.Long("roomID"))?["id_battle_rule"].ToString() == ModeTeamDraft) // a team deck, from all the cards of the picked clans
                    return new JsonObject { ["Characters"] = new JsonArray(TeamDeck(c.State, ids).ToArray()) };
                if (ids.Count == 0 || ids.Count > (int)seed["maxClansSelected"]) throw new ServerError(38, "Select between 1 and " + (int)seed["maxClansSelected"] + " clans");
                var cards = c.Player.Collection.Where(o => ids.Contains((int)c.State.Character(o.CharacterId)["clanID"]))
                    .OrderByDescending(o => o.Level).Take((int)seed["deckSize"]).ToList();
                if (cards.Count < (int)seed["nbMinCharacters"]) throw new ServerError(39, "Not enough characters in these clans");
                return new JsonObject { ["Characters"] = new JsonArray(cards.Select(o => (JsonNode)DeckCard(c.State, o)).ToArray()) };
            };

            // The bank's price of a character per state ("" normal...), by rarity.
            Calls["market.characterBankData"] = c =>
            {
                var ch = c.State.Character(c.Int("id")) ?? throw new ServerError(7, "Unknown character");
                long price = (long?)c.State.CollectionSeed["bankPrices"][(string)ch["rarity"]] ?? 10;
                return new JsonObject { ["bankData"] = new JsonObject { [""] = price, ["p"] = price * 5 } };
            };
        }
    }
}
