// Stand-in for the game's server: collection and decks state (area 3) — each player's decks, the deck
// formats and the auto-deck settings of seed/collection.json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public class ServerDeck
    {
        public long Id;
        public string Name;
        public List<OwnedCard> Cards = new List<OwnedCard>(); // CharacterId, Level, State of each card (Id unused)
    }

    public partial class ServerPlayer
    {
        List<ServerDeck> decks;
        public long CurrentDeckId;

        /// <summary>The player's decks; a new player starts with one current deck of the cards they own.</summary>
        public List<ServerDeck> Decks(ServerState state)
        {
            if (decks != null) return decks;
            decks = new List<ServerDeck>();
            if (Collection.Count == 0) return decks;
            var starter = new ServerDeck { Id = state.NextId++, Name = "Starter deck" };
            foreach (var o in Collection.Take(8)) starter.Cards.Add(new OwnedCard { CharacterId = o.CharacterId, Level = o.Level, State = o.State });
            decks.Add(starter);
            CurrentDeckId = starter.Id;
            return decks;
        }

        public int MaxDecks => (int?)Extra["maxDecks"] ?? 10;
        public long XpReserve => (long?)Extra["XPReserve"]?["currentXP"] ?? 0;
    }

    public partial class ServerState
    {
        JsonObject collectionSeed;
        public JsonObject CollectionSeed => collectionSeed ??= AreaSeed("collection");
        public JsonArray DeckFormats => CollectionSeed["deckFormats"].AsArray();
    }
}
