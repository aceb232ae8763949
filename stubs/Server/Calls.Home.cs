// Stand-in for the game's server: the home-profile area's calls (own profile edits, other players' profiles,
// follows, private messages, notifications, club chat), working on ServerState.Home (State.Home.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServerStub
{
    public partial class GameServer
    {
        /// <summary>Chat state told to a socket that has just been validated: 21 in a club, 22 not.</summary>
        static string ClubChatState(CallContext c)
        {
            c.State.Welcome(c.Player);
            return c.Player.ClubId != 0 ? "21:" : "22:";
        }

        static ServerPlayer Me(CallContext c)
        {
            c.State.Welcome(c.Player);
            return c.Player;
        }

        static ServerPlayer PlayerById(CallContext c, long id) =>
            c.State.Home != null && c.State.Players.TryGetValue((int)id, out var p) ? p : throw new ServerError(20, "This player does not exist");

        static List<long> Ids(CallContext c, string key)
        {
            var n = c.Params[key];
            if (n is JsonArray a) return a.Select(v => long.Parse(v.ToString())).ToList();
            var s = c.Str(key).Trim('[', ']', ' ');
            return s == "" ? new List<long>() : s.Split(',').Select(v => long.Parse(v.Trim(' ', '"'))).ToList();
        }

        static string Text(CallContext c, string key) =>
            c.Bool("encoded") ? Encoding.UTF8.GetString(Convert.FromBase64String(c.Str(key))) : c.Str(key);

        /// <summary>Another player as the client's Player reads it, with the follow state seen by the caller.</summary>
        static JsonObject PlayerView(CallContext c, ServerPlayer p)
        {
            var o = p.ToClient();
            if (p.Id != c.Player.Id) { o.Remove("email"); o.Remove("number"); }
            o["followed"] = c.State.Home.Follows.Contains((c.Player.Id, p.Id));   // the caller follows them
            o["following"] = c.State.Home.Follows.Contains((p.Id, c.Player.Id));  // they follow the caller
            if (c.State.Home.Clubs.TryGetValue(p.ClubId, out var club)) o["Club"] = new JsonObject { ["id"] = club.Id, ["name"] = club.Name };
            if (o["hallsOfFame"] == null) o["hallsOfFame"] = new JsonObject();
            return o;
        }

        static JsonObject ConversationView(CallContext c, ServerConversation v)
        {
            var other = c.State.Players[v.From == c.Player.Id ? v.To : v.From];
            var last = v.Messages.Last();
            return new JsonObject
            {
                ["id"] = v.Id, ["conversationID"] = v.Id, ["dateCreation"] = last.Date, ["fromPlayerID"] = last.From, ["toPlayerID"] = last.To,
                ["type"] = "private", ["subject"] = v.Subject, ["body"] = last.Body,
                ["isRead"] = !v.Messages.Any(m => m.To == c.Player.Id && !m.IsRead),
                ["otherPlayer"] = new JsonObject { ["id"] = other.Id, ["login"] = other.Name, ["pictureURL"] = (string)other.ToClient()["pictureURL"], ["level"] = other.Level },
            };
        }

        void PushUnreadMessages(ServerState s, int playerId) => PushToPlayer(playerId, "10:" + s.UnreadMessages(playerId));
        void PushUnreadNotifications(ServerState s, int playerId) => PushToPlayer(playerId, "9:" + s.UnreadNotifications(playerId));

        static void Check2FA(CallContext c)
        {
            var p = c.Player;
            if (p.Number == "") return;
            string code = c.Str("2FACode");
            if (code == "") throw new ServerError(21, "A 2FA code is required");
            if (code != p.Pending2FACode) throw new ServerError(22, "Wrong 2FA code");
            p.Pending2FACode = null;
        }

        partial void RegisterHomeCalls()
        {
            // --- own profile ---
            Calls["general.yearlyRecap"] = c => new JsonObject { ["messages"] = c.State.YearlyRecap(c.Player) };
            Calls["general.setBio"] = c =>
            {
                string bio = c.Str("bio").Trim();
                if (bio.Length > 500) throw new ServerError(23, "Your biography is too long (500 characters at most)");
                Me(c).Extra["bio"] = bio;
                return new JsonObject();
            };
            Calls["general.setLogin"] = c =>
            {
                string login = c.Str("login").Trim();
                if (login.Length < 3 || login.Length > 20) throw new ServerError(24, "A username has 3 to 20 characters");
                var other = c.State.FindPlayer(login);
                if (other != null && other != c.Player) throw new ServerError(3, "This nickname is already taken");
                Me(c).Name = login;
                return new JsonObject();
            };
            Calls["general.setEmail"] = c =>
            {
                string email = c.Str("email").Trim();
                if (!System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw new ServerError(25, "This e-mail address is not valid");
                var other = c.State.FindPlayer(email);
                if (other != null && other != c.Player) throw new ServerError(3, "This e-mail is already used");
                Check2FA(c);
                Me(c).Email = email;
                return new JsonObject();
            };
            Calls["general.changePassword"] = c =>
            {
                var p = Me(c);
                if (p.Password != "" && c.Str("oldPassword") != p.Password) throw new ServerError(26, "Your current password is wrong");
                if (c.Str("newPassword").Length < 6) throw new ServerError(27, "A password has at least 6 characters");
                Check2FA(c);
                p.Password = c.Str("newPassword");
                return new JsonObject();
            };
            Calls["general.setPicture"] = c =>
            {
                string ext = c.Str("extension");
                if (ext != "gif" && ext != "jpg") throw new ServerError(28, "Only gif and jpg pictures are accepted");
                byte[] bytes;
                try { bytes = Convert.FromBase64String(c.Str("fileInBase64")); } catch (FormatException) { bytes = new byte[0]; }
                if (bytes.Length == 0) throw new ServerError(29, "The picture could not be read");
                var p = Me(c);
                p.Extra["pictureURL"] = c.State.BaseUrl + "img/avatars/" + p.Id + "_" + c.State.Home.NextId++ + "." + ext;
                return new JsonObject();
            };
            Calls["general.setAvatarFrame"] = c =>
            {
                var p = Me(c);
                string frame = c.Str("avatarFrame");
                var available = (p.ToClient()["availableAvatarFrames"] as JsonArray).Select(f => (string)f).Append("best");
                if (!available.Contains(frame)) throw new ServerError(30, "This avatar frame is not available to you");
                p.Extra["avatarFrame"] = frame;
                return new JsonObject();
            };
            Calls["general.send2FACode"] = c =>
            {
                var p = Me(c);
                p.Pending2FACode = new Random().Next(100000, 1000000).ToString();
                Console.WriteLine("[Server] 2FA code for " + p.Name + ": " + p.Pending2FACode); // the text message the player gets
                return new JsonObject { ["endDelayTimestamp"] = ServerState.Now + 60 };
            };
            Calls["general.setNumber"] = c =>
            {
                var p = Me(c);
                string number = c.Str("number");
                if (number.Length < 6) throw new ServerError(31, "This phone number is not valid");
                if (p.Pending2FACode == null || c.Str("2FACode") != p.Pending2FACode) throw new ServerError(22, "Wrong 2FA code");
                p.Pending2FACode = null;
                p.Number = number;
                p.Extra["number"] = "******" + number.Substring(number.Length - 4);
                return new JsonObject();
            };
            Calls["general.revoke2FA"] = c =>
            {
                var p = Me(c);
                if (p.Number == "") throw new ServerError(32, "Two-factor authentication is not enabled");
                Check2FA(c);
                p.Number = "";
                p.Extra.Remove("number");
                return new JsonObject();
            };
            Calls["general.unlinkExternalAccount"] = c => throw new ServerError(33, "No such account is linked");

            // --- other players and follows ---
            Calls["players.profile"] = c => { Me(c); return new JsonObject { ["Profile"] = PlayerView(c, PlayerById(c, c.Long("id"))) }; };
            Calls["spot.followers"] = c =>
            {
                var me = Me(c);
                return Page(c.State.Home.Follows.Where(f => f.followed == me.Id).Select(f => (JsonNode)PlayerView(c, c.State.Players[f.follower])), c.Int("page"), c.Int("nbPerPage", 50), "Followers");
            };
            Calls["spot.followed"] = c =>
            {
                var me = Me(c);
                return Page(c.State.Home.Follows.Where(f => f.follower == me.Id).Select(f => (JsonNode)PlayerView(c, c.State.Players[f.followed])), c.Int("page"), c.Int("nbPerPage", 50), "Followed");
            };
            Calls["spot.follow"] = c =>
            {
                var me = Me(c);
                var p = PlayerById(c, c.Long("id"));
                if (p == me) throw new ServerError(34, "You can't follow yourself");
                if (!c.State.Home.Follows.Add((me.Id, p.Id))) throw new ServerError(35, "You already follow this player");
                return new JsonObject();
            };
            Calls["spot.unfollow"] = c =>
            {
                var me = Me(c);
                if (!c.State.Home.Follows.Remove((me.Id, PlayerById(c, c.Long("id")).Id))) throw new ServerError(36, "You don't follow this player");
                return new JsonObject();
            };

            // --- private messages ---
            Calls["messaging.unreadCount"] = c => new JsonObject { ["nbUnread"] = c.State.UnreadMessages(Me(c).Id) };
            Calls["messaging.conversations"] = c => Page(c.State.ConversationsOf(Me(c).Id).Select(v => (JsonNode)ConversationView(c, v)), c.Int("page"), c.Int("nbPerPage", 10), "conversations");
            Calls["messaging.conversationMessages"] = c =>
            {
                var me = Me(c);
                var v = c.State.ConversationsOf(me.Id).FirstOrDefault(x => x.Id == c.Long("conversationID")) ?? throw new ServerError(37, "This conversation does not exist");
                var page = Page(v.Messages.Select(m => (JsonNode)new JsonObject
                {
                    ["id"] = m.Id, ["conversationID"] = v.Id, ["dateCreation"] = m.Date, ["fromPlayerID"] = m.From, ["toPlayerID"] = m.To, ["body"] = m.Body, ["isRead"] = m.IsRead,
                }), c.Int("page"), c.Int("nbPerPage", 100), "messages");
                bool read = false;
                foreach (var m in v.Messages.Where(m => m.To == me.Id && !m.IsRead)) { m.IsRead = true; read = true; }
                if (read) PushUnreadMessages(c.State, me.Id);
                return page;
            };
            Calls["messaging.send"] = c =>
            {
                var me = Me(c);
                string to = c.Str("toIDOrLogin").Trim(), subject = Text(c, "subject").Trim(), body = Text(c, "body");
                var target = (int.TryParse(to, out int id) ? c.State.Players.GetValueOrDefault(id) : null) ?? c.State.FindPlayer(to) ?? throw new ServerError(20, "This player does not exist");
                if (target == me) throw new ServerError(38, "You can't send a message to yourself");
                if (body.Trim() == "") throw new ServerError(39, "Your message is empty");
                ServerConversation v = null;
                if (c.Params["conversationID"] != null)
                    v = c.State.ConversationsOf(me.Id).FirstOrDefault(x => x.Id == c.Long("conversationID")) ?? throw new ServerError(37, "This conversation does not exist");
                else if (subject == "") throw new ServerError(40, "Your message has no subject");
                c.State.Welcome(target);
                v = c.State.AddMessage(me, target, subject, body, v);
                PushUnreadMessages(c.State, target.Id);
                return new JsonObject { ["conversationID"] = v.Id };
            };
            Calls["messaging.deleteConversations"] = c =>
            {
                var me = Me(c);
                foreach (long id in Ids(c, "conversationsIDs"))
                    (c.State.ConversationsOf(me.Id).FirstOrDefault(x => x.Id == id) ?? throw new ServerError(37, "This conversation does not exist")).DeletedBy.Add(me.Id);
                PushUnreadMessages(c.State, me.Id);
                return new JsonObject();
            };

            // --- notifications ---
            Func<CallContext, long, ServerNotification> notification = (c, id) =>
                c.State.Home.Notifications.FirstOrDefault(n => n.Id == id && n.PlayerId == c.Player.Id) ?? throw new ServerError(41, "This notification does not exist");
            Calls["notifications.unreadCount"] = c => new JsonObject { ["nbUnread"] = c.State.UnreadNotifications(Me(c).Id) };
            Calls["notifications.get"] = c =>
            {
                var me = Me(c);
                var l = c.State.Home.Notifications.Where(n => n.PlayerId == me.Id).OrderByDescending(n => n.Date).ThenByDescending(n => n.Id).Select(n => (JsonNode)new JsonObject
                {
                    ["id"] = n.Id, ["title"] = n.Title, ["message"] = n.Message, ["date"] = n.Date, ["isRead"] = n.IsRead, ["rewards"] = n.Rewards != null && !n.Claimed,
                });
                var o = Page(l, c.Int("page"), c.Int("nbPerPage", 10), "Notifications");
                o.Remove("hasNextPage");
                return o;
            };
            Calls["notifications.setRead"] = c =>
            {
                Me(c);
                foreach (long id in Ids(c, "notificationsIDs")) notification(c, id).IsRead = true;
                PushUnreadNotifications(c.State, c.Player.Id);
                return new JsonObject();
            };
            Calls["notifications.delete"] = c =>
            {
                Me(c);
                foreach (long id in Ids(c, "notificationsIDs")) c.State.Home.Notifications.Remove(notification(c, id));
                PushUnreadNotifications(c.State, c.Player.Id);
                return new JsonObject();
            };
            Calls["notifications.notificationRewards"] = c =>
            {
                var p = Me(c);
                var n = notification(c, c.Long("id"));
                if (n.Rewards == null || n.Claimed) throw new ServerError(42, "There is no reward to claim in this notification");
                foreach (var r in n.Rewards)
                {
                    if ((string)r["type"] == "valleno") p.Valleno += (long)r["value"];
                    else if ((string)r["type"] == "credits") p.Credits += (long)r["value"];
                }
                n.Claimed = true;
                return new JsonObject { ["Rewards"] = n.Rewards.DeepClone() };
            };

            // --- club chat ---
            Func<CallContext, ServerClub> club = c =>
                c.State.Home.Clubs.GetValueOrDefault(Me(c).ClubId) ?? throw new ServerError(43, "You are not in a club");
            Calls["clubchat.messages"] = c =>
            {
                var l = club(c).Messages;
                int n = c.Int("nbPerPage", 100);
                return new JsonObject { ["messages"] = new JsonArray(l.Skip(Math.Max(0, l.Count - n)).Select(m => m.DeepClone()).ToArray()) };
            };
            Calls["clubchat.send"] = c =>
            {
                var k = club(c);
                string text = Text(c, "message");
                if (text.Trim() == "") throw new ServerError(39, "Your message is empty");
                var bubble = new JsonObject { ["playerID"] = c.Player.Id, ["playerLogin"] = c.Player.Name, ["playerLevel"] = c.Player.Level, ["timestamp"] = ServerState.Now, ["message"] = text };
                k.Messages.Add(bubble);
                if (k.Messages.Count > 100) k.Messages.RemoveAt(0);
                foreach (var member in c.State.Players.Values.Where(p => p.ClubId == k.Id)) PushToPlayer(member.Id, "23:" + bubble.ToJsonString(Out));
                return new JsonObject();
            };
        }
    }
}
