// Stand-in for the game's server: the shop's state (packs, promo and skin gauges, Immortal lottery, daily legendary
// offers) seeded from seed/shop.json on first use, and what each player has spent and bought there.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class ServerPlayer
    {
        public long PromoCredits, SkinCredits, LotteryCredits; // credits spent in the shop toward each
        public List<int> BoughtLds = new List<int>();
    }

    public partial class ServerState
    {
        JsonObject shopSeed;
        public JsonObject Shop => shopSeed ??= AreaSeed("shop");
    }
}
