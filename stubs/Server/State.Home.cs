// Stand-in for the game's server: the home-profile area's state (profiles, follows, private messages,
// notifications, club chat), loaded on first use from seed/home.json and changed by Calls.Home.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class ServerPlayer
    {
        public int ClubId;          // 0: no club
        public bool HomeWelcomed;   // the seed's welcome (followers, messages, notifications) given
        public string Number = "";  // phone number of 2FA
        public string Pending2FACode; // the last code "sent" by general.send2FACode
        public long LastLogin;      // when the player's data was last loaded (0: never)
        public int EfcSeasonSeen;   // the EFC season whose popup the player has seen
    }

    public class ServerMessage
    {
        public long Id;
        public int From, To;
        public long Date;
        public string Body;
        public bool IsRead;
    }

    public class ServerConversation
    {
        public long Id;
        public int From, To; // who started it, to whom
        public string Subject;
        public List<ServerMessage> Messages = new List<ServerMessage>();
        public HashSet<int> DeletedBy = new HashSet<int>();
    }

    public class ServerNotification
    {
        public int Id, PlayerId;
        public string Title, Message;
        public long Date;
        public bool IsRead, Claimed;
        public JsonArray Rewards; // null: none
    }

    public class ServerClub
    {
        public int Id;
        public string Name;
        public bool OpenToNewPlayers;
        public List<JsonObject> Messages = new List<JsonObject>(); // chat bubbles: playerID, playerLogin, playerLevel, timestamp, message
    }

    public class HomeState
    {
        public List<ServerConversation> Conversations = new List<ServerConversation>();
        public List<ServerNotification> Notifications = new List<ServerNotification>();
        public HashSet<(int follower, int followed)> Follows = new HashSet<(int, int)>();
        public Dictionary<int, ServerClub> Clubs = new Dictionary<int, ServerClub>();
        public JsonObject Welcome, Login, Recap;
        public long NextId = 1;
    }

    public partial class ServerState
    {
        HomeState home;

        /// <summary>The home area's state, seeded on first use (its players join State.Players then).</summary>
        public HomeState Home
        {
            get
            {
                if (home != null) return home;
                home = new HomeState();
                var seed = AreaSeed("home");
                foreach (var d in seed["players"].AsArray())
                {
                    var p = AddPlayer(d.AsObject());
                    p.Grade = (string)d["grade"] ?? p.Grade;
                    foreach (var k in new[] { "bio", "country", "hallsOfFame" }) if (d[k] != null) p.Extra[k] = d[k].DeepClone();
                }
                foreach (var c in seed["clubs"].AsArray())
                {
                    var club = new ServerClub { Id = (int)c["id"], Name = (string)c["name"], OpenToNewPlayers = (bool?)c["openToNewPlayers"] ?? false };
                    foreach (var m in c["messages"].AsArray())
                    {
                        var b = (JsonObject)m.DeepClone();
                        b["timestamp"] = Now - (long)b["ago"];
                        b.Remove("ago");
                        club.Messages.Add(b);
                    }
                    foreach (var id in c["members"].AsArray()) if (Players.TryGetValue((int)id, out var member)) member.ClubId = club.Id;
                    home.Clubs[club.Id] = club;
                }
                foreach (var f in seed["follows"].AsArray()) home.Follows.Add(((int)f[0], (int)f[1]));
                home.Welcome = seed["welcome"].AsObject();
                home.Login = seed["login"].AsObject();
                home.Recap = seed["yearlyRecap"].AsObject();
                return home;
            }
        }

        /// <summary>A player seen by the home area for the first time: gets the seed's welcome, and the open club if in none.</summary>
        public void Welcome(ServerPlayer p)
        {
            var h = Home;
            if (p.HomeWelcomed) return;
            p.HomeWelcomed = true;
            if (p.ClubId == 0) p.ClubId = h.Clubs.Values.FirstOrDefault(c => c.OpenToNewPlayers)?.Id ?? 0;
            foreach (var f in h.Welcome["followers"].AsArray()) if ((int)f != p.Id) h.Follows.Add(((int)f, p.Id));
            foreach (var c in h.Welcome["conversations"].AsArray())
                if ((int)c["from"] != p.Id) AddMessage(Players[(int)c["from"]], p, (string)c["subject"], (string)c["body"], null);
            foreach (var n in h.Welcome["notifications"].AsArray())
                h.Notifications.Add(new ServerNotification
                {
                    Id = (int)h.NextId++, PlayerId = p.Id, Title = (string)n["title"], Message = (string)n["message"], Date = Now,
                    Rewards = n["rewards"]?.DeepClone().AsArray(),
                });
        }

        /// <summary>What a load of the player's data tells once: welcome back after a long absence, the rewards of a day's
        /// first login, a new EFC season (after the new mission season's popup, which comes first); EFC votes from a level.</summary>
        public JsonObject LoginNews(ServerPlayer p, bool newMissionSeason)
        {
            var login = Home.Login;
            long now = Now, last = p.LastLogin;
            int season = (int)login["efcSeason"];
            var o = new JsonObject
            {
                ["showWelcomeBackPopup"] = last > 0 && now - last >= (int)login["welcomeBackAfterDays"] * 86400L,
                ["showNewEFCSeasonPopup"] = last > 0 && !newMissionSeason && p.EfcSeasonSeen < season,
                ["hasEFCVotes"] = p.Level >= (int)login["efcVoteMinLevel"],
            };
            if (last > 0 && last / 86400 < now / 86400) o["loginRewards"] = GiveRewards(p, login["rewards"].AsArray());
            if (last == 0 || !newMissionSeason) p.EfcSeasonSeen = season;
            p.LastLogin = now;
            return o;
        }

        /// <summary>The recap's time: one of the seed's months.</summary>
        public bool IsYearlyRecapTime => Home.Recap["months"].AsArray().Any(m => (int)m == DateTime.UtcNow.Month);

        /// <summary>Kate's recap messages of the player's year: the seed's texts with the year's fights, wins, cards and level.</summary>
        public JsonArray YearlyRecap(ServerPlayer p)
        {
            int year = DateTime.UtcNow.Year;
            var fights = Battles.Values.Where(b => b.Status != "playing" && b.Side(p.Id) != null && DateTimeOffset.FromUnixTimeSeconds(b.CreationTime).Year == year).ToList();
            var values = new Dictionary<string, object> { ["year"] = year, ["fights"] = fights.Count, ["wins"] = fights.Count(b => b.WinnerId == p.Id), ["cards"] = p.Collection.Count, ["level"] = p.Level };
            string Fill(string t) => values.Aggregate(t ?? "", (r, kv) => r.Replace("{" + kv.Key + "}", kv.Value.ToString()));
            return new JsonArray(Home.Recap["messages"].AsArray().Select((m, i) => (JsonNode)new JsonObject
            {
                ["id"] = (int?)m["id"] ?? i + 1, ["title"] = Fill((string)m["title"]), ["text"] = Fill((string)m["text"]), // a negative id: the player's answer
            }).ToArray());
        }

        /// <summary>A private message: a reply in the conversation, or a new conversation.</summary>
        public ServerConversation AddMessage(ServerPlayer from, ServerPlayer to, string subject, string body, ServerConversation conversation)
        {
            if (conversation == null)
            {
                conversation = new ServerConversation { Id = Home.NextId++, From = from.Id, To = to.Id, Subject = subject };
                Home.Conversations.Add(conversation);
            }
            conversation.DeletedBy.Clear();
            conversation.Messages.Add(new ServerMessage { Id = Home.NextId++, From = from.Id, To = to.Id, Date = Now, Body = body });
            return conversation;
        }

        public IEnumerable<ServerConversation> ConversationsOf(int playerId) =>
            Home.Conversations.Where(c => (c.From == playerId || c.To == playerId) && !c.DeletedBy.Contains(playerId))
                .OrderByDescending(c => c.Messages.Last().Date).ThenByDescending(c => c.Id);

        public int UnreadMessages(int playerId) => ConversationsOf(playerId).Count(c => c.Messages.Any(m => m.To == playerId && !m.IsRead));
        public int UnreadNotifications(int playerId) => Home.Notifications.Count(n => n.PlayerId == playerId && !n.IsRead);
    }
}
