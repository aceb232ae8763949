// Stand-in for the game's server: 2v2 team battles. A team of two (a player may invite a friend or the AI),
// team matchmaking (an AI team answers after a short wait), then the team battle's steps: 1 everyone ready,
// 2 bans and 3 picks in turn (A1, B1, A2, B2), 4 decks (8 cards of the picked clans, 25 stars at most),
// 5 battles: member i of each team fights member i of the other (the battle area's fights, AI members played by the server),
// one round in turn in each fight, the team's members watching the fight being played; 6 result: the team with the more
// life left in its fights wins (a team that forfeits loses).
// AI members play their turn at once (no ban, two clans picked). Every change is pushed to the human members (socket 48).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ServerStub
{
    public partial class GameServer
    {
        const int TeamStepSeconds = 60, TeamOpponentsAfterMs = 2000, TeamMaxStars = 25, TeamAiRoundMs = 12000, TeamScoreK = 20;
        public const int TeamBaseScore = 1000;
        const string ModeTeamDraft = "20";
        static readonly Random TeamRandom = new Random();

        JsonObject MemberJson(ServerTeam t, TeamMember m, long battleId)
        {
            var o = m.Ai ? new ServerPlayer { Id = m.PlayerId, Name = m.Name }.ToClient() : State.Players[m.PlayerId].ToClient();
            o["id"] = m.PlayerId; o["aan"] = m.PlayerId; // PlayerInTeam reads "aan", PlayerInTeamBattle "id", Player "aao": the same player
            o["leader"] = t.Members[0] == m ? 1 : 0; o["ready"] = m.Ready ? 1 : 0; o["forfeit"] = m.Forfeit ? 1 : 0;
            o["bans"] = new JsonArray(m.Bans.Select(i => (JsonNode)i).ToArray());
            o["picks"] = new JsonArray(m.Picks.Select(i => (JsonNode)i).ToArray());
            o["id_battle"] = battleId; o["score"] = Score(m); o["deck"] = m.Deck.DeepClone();
            return o;
        }

        JsonObject TeamJson(ServerTeam t, bool withBattle = true)
        {
            var b = t.Battle;
            var o = new JsonObject
            {
                ["id"] = t.Id, ["average_score"] = AverageScore(t), ["manual_team"] = t.Manual ? 1 : 0,
                ["players"] = new JsonArray(t.Members.Select(m => (JsonNode)MemberJson(t, m, b?.Fights.FirstOrDefault(f => f.Side(m.PlayerId) != null)?.Id ?? 0)).ToArray()),
            };
            if (!withBattle || b == null) return o;
            long now = ServerState.Now;
            var battle = new JsonObject
            {
                ["id"] = b.Id, ["date_creation"] = b.Created, ["id_room"] = State.Rooms.FirstOrDefault(r => r["id_battle_rule"].ToString() == ModeTeamDraft)?["id"]?.DeepClone() ?? 0, ["step"] = b.Step,
                ["id_player_step_turn"] = b.Step == 2 || b.Step == 3 ? b.TurnOrder[b.Turn].PlayerId : 0,
                ["teams"] = new JsonArray(b.Teams.Select(x => (JsonNode)TeamJson(x, false)).ToArray()),
                ["ids_battles"] = new JsonArray(b.Fights.Select(f => (JsonNode)f.Id).ToArray()),
                ["id_battle_turn"] = b.Fights.Count > 0 ? b.Fights[b.FightTurn].Id : 0,
                ["time_last_update"] = now, ["time_running"] = now - b.StepStart, ["time_step_max"] = TeamStepSeconds, ["timestamp_last_forfeit"] = b.LastForfeit,
            };
            if (b.Step == 6)
                battle["result"] = new JsonObject
                {
                    ["winningTeamID"] = b.WinningTeamId,
                    ["teams"] = new JsonArray(b.Teams.Select(x => (JsonNode)new JsonObject
                    {
                        ["id"] = x.Id, ["life"] = b.Life[x.Id],
                        ["players"] = new JsonArray(x.Members.Select(m => (JsonNode)new JsonObject
                        {
                            ["id"] = m.PlayerId, ["newScore"] = b.Scores[m.PlayerId].Score,
                            ["rewards"] = new JsonArray(new JsonObject { ["type"] = "xp", ["value"] = b.Scores[m.PlayerId].Xp }),
                        }).ToArray()),
                    }).ToArray()),
                };
            o["TeamBattle"] = battle;
            return o;
        }

        int Score(TeamMember m) => m.Ai ? TeamBaseScore : State.Players[m.PlayerId].TeamScore;
        int AverageScore(ServerTeam t) => (int)t.Members.Average(Score);

        // Step 6: each team's life left in the fights, the winner (by that life unless a team forfeited), and each member's
        // new score (+/- K x (result - expected result from the teams' average scores)) and xp (what their fight gave them).
        void EndTeamBattle(ServerTeamBattle b, int winner = -1)
        {
            foreach (var t in b.Teams) b.Life[t.Id] = t.Members.Sum(m => b.Fights.Select(x => x.Side(m.PlayerId)).FirstOrDefault(s => s != null)?.Life ?? 0);
            int a = b.Life[b.Teams[0].Id], z = b.Life[b.Teams[1].Id];
            b.WinningTeamId = winner >= 0 ? winner : a > z ? b.Teams[0].Id : z > a ? b.Teams[1].Id : 0; // 0: a draw
            b.Step = 6; b.StepStart = ServerState.Now;
            var diffs = b.Teams.ToDictionary(t => t, t => (int)Math.Round(TeamScoreK * ((b.WinningTeamId == t.Id ? 1 : b.WinningTeamId == 0 ? 0.5 : 0)
                - 1 / (1 + Math.Pow(10, (AverageScore(b.Teams.First(x => x != t)) - AverageScore(t)) / 400.0)))));
            foreach (var (t, m) in b.Teams.SelectMany(t => t.Members.Select(m => (t, m))))
            {
                var fight = b.Fights.FirstOrDefault(f => f.Results.ContainsKey(m.PlayerId));
                b.Scores[m.PlayerId] = (Score(m) + diffs[t], fight == null ? 0 : (int)fight.Results[m.PlayerId]["Rewards"][0]["value"]);
                if (!m.Ai) State.Players[m.PlayerId].TeamScore += diffs[t];
            }
        }

        JsonObject TeamAnswer(ServerTeam t) => new JsonObject { ["Team"] = TeamJson(t) };

        void PushTeam(ServerTeam t, string line)
        {
            foreach (var m in (t.Battle?.Teams ?? new List<ServerTeam> { t }).SelectMany(x => x.Members))
                if (!m.Ai) PushToPlayer(m.PlayerId, line);
        }

        ServerTeam NewTeam(params TeamMember[] members)
        {
            var t = new ServerTeam { Id = State.NextId++ };
            t.Members.AddRange(members);
            State.Teams[t.Id] = t;
            return t;
        }

        TeamMember AiMember() => new TeamMember { PlayerId = State.NextId++, Name = "AI " + TeamRandom.Next(100, 999), Ai = true, Ready = true };

        static ServerTeam CallerTeam(CallContext c) => c.State.TeamOf(c.Player.Id) ?? throw new ServerError(30, "You are not in a team");

        static ServerTeamBattle CallerTeamBattle(CallContext c)
        {
            var b = CallerTeam(c).Battle;
            if (b == null || b.Id != c.Int("teamBattleID")) throw new ServerError(31, "Unknown team battle");
            return b;
        }

        static TeamMember Me(ServerTeam t, CallContext c) => t.Members.First(m => !m.Ai && m.PlayerId == c.Player.Id);

        void LeaveTeam(ServerTeam t, int playerId)
        {
            t.Members.RemoveAll(m => !m.Ai && m.PlayerId == playerId);
            if (t.Members.All(m => m.Ai)) State.Teams.Remove(t.Id);
        }

        void StartTeamBattle(ServerTeam a, ServerTeam b)
        {
            var battle = new ServerTeamBattle { Id = State.NextId++, Created = ServerState.Now, StepStart = ServerState.Now };
            battle.Teams.Add(a); battle.Teams.Add(b);
            foreach (var t in battle.Teams) { t.Queued = false; t.Battle = battle; foreach (var m in t.Members) m.Ready = m.Ai; }
            foreach (var m in battle.Teams.SelectMany(t => t.Members).Where(m => !m.Ai)) State.Players[m.PlayerId].TeamMatchmakingState = null;
            PushTeam(a, "42:");
            foreach (var m in battle.Teams.Where(t => !t.Manual).SelectMany(t => t.Members).Where(m => !m.Ai)) PushToPlayer(m.PlayerId, "44:"); // a random team: out of the solo queue it came from
        }

        // Team matchmaking: a team searching meets another (or an AI team after a moment); its members' games are told to create the battle (43).
        void QueueTeam(ServerTeam t)
        {
            t.Queued = true;
            foreach (var m in t.Members.Where(m => !m.Ai)) State.Players[m.PlayerId].TeamMatchmakingState = ModeTeamDraft + "_" + ServerState.Now + "_30";
            PushTeam(t, "40:" + ModeTeamDraft + "_" + ServerState.Now + "_30");
            var other = State.Teams.Values.FirstOrDefault(x => x != t && x.Queued && x.Battle == null);
            if (other != null) PushTeam(t, "43:" + t.Id + ":" + other.Id);
            else Task.Delay(TeamOpponentsAfterMs).ContinueWith(_ =>
            {
                lock (State) if (t.Queued && t.Battle == null && State.Teams.ContainsKey(t.Id)) { var ai = NewTeam(AiMember(), AiMember()); ai.Queued = true; PushTeam(t, "43:" + t.Id + ":" + ai.Id); }
            });
        }

        // Moves the battle on when its step is complete; AI members ban, pick and build their deck at once.
        void AdvanceTeamBattle(ServerTeamBattle b)
        {
            var members = b.Teams.SelectMany(t => t.Members).ToList();
            int step = b.Step;
            if (b.Step == 1 && members.All(m => m.Ready)) { b.Step = 2; b.Turn = 0; }
            while (b.Step == 2 || b.Step == 3)
            {
                var turn = b.TurnOrder[b.Turn];
                if (b.Step == 3 && turn.Picks.Contains(0)) { if (members.All(m => m.Picks.Contains(0))) { b.Step = 4; break; } b.Turn = (b.Turn + 1) % 4; continue; }
                if (!turn.Ai) break;
                var free = State.Clans.Select(k => (int)k["id"]).Except(members.SelectMany(m => m.Bans)).ToList();
                if (b.Step == 3) turn.Picks.AddRange(free.OrderBy(_ => TeamRandom.Next()).Take(2).Append(0)); // an AI bans nothing
                NextTurn(b);
            }
            foreach (var m in members.Where(m => b.Step == 4 && m.Ai && m.Deck.Count == 0))
                foreach (var card in TeamDeck(State, m.Picks)) m.Deck.Add(card);
            if (b.Step == 4 && members.All(m => m.Deck.Count > 0)) { b.Step = 5; StartTeamFights(b); }
            if (b.Step != step) b.StepStart = ServerState.Now;
            PushTeam(b.Teams[0], "48:");
            if (b.Step == 5 && step != 5) foreach (var f in b.Fights) foreach (var s in f.Sides.Where(s => s.Npc == null)) PushToPlayer(s.PlayerId, "17:" + f.Id); // into the fight
        }

        // The cards a team deck is built from: each character of the clans at each of its levels.
        static IEnumerable<JsonObject> TeamCards(ServerState s, IEnumerable<int> clans) =>
            s.Characters.Where(ch => clans.Contains((int)ch["clanID"]))
                .SelectMany(ch => Enumerable.Range((int)ch["levelMin"], (int)ch["levelMax"] - (int)ch["levelMin"] + 1)
                    .Select(l => new JsonObject { ["id"] = (int)ch["id"], ["level"] = l, ["state"] = "" }));

        // A team deck (auto-deck, AI members): the cheapest of those cards, at most 8 and 25 stars.
        static List<JsonObject> TeamDeck(ServerState s, IEnumerable<int> clans)
        {
            int stars = 0;
            return TeamCards(s, clans).OrderBy(k => (int)k["level"]).ThenBy(k => (int)k["id"])
                .TakeWhile(k => (stars += (int)k["level"]) <= TeamMaxStars).Take(8).ToList();
        }

        // Step 5: the team battle's two fights, with the members' team decks (their first 4 cards); an AI member is an NPC side.
        void StartTeamFights(ServerTeamBattle b)
        {
            var seed = State.BattleSeed;
            for (int i = 0; i < 2; i++)
            {
                var f = new ServerBattle { Id = State.NextId++, RuleId = int.Parse(ModeTeamDraft), CreationTime = ServerState.Now, RoundStart = ServerState.Now, TurnPlayerId = b.Teams[0].Members[i].PlayerId, TeamBattleId = b.Id };
                for (int s = 0; s < 2; s++)
                {
                    var m = b.Teams[s].Members[i];
                    var side = new BattleSide { PlayerId = m.PlayerId, Npc = m.Ai ? new JsonObject { ["name"] = m.Name, ["level"] = 1 } : null, Life = (int)seed["life"], BaseLife = (int)seed["life"], Pillz = (int)seed["pillz"], BasePillz = (int)seed["pillz"] };
                    foreach (var d in m.Deck.Take(4)) side.Cards.Add(new BattleCard { InBattleId = State.NextId++, CharacterId = (int)d["id"], Level = (int)d["level"], State = (string)d["state"] ?? "" });
                    f.Sides[s] = side;
                }
                State.Battles[f.Id] = f;
                b.Fights.Add(f);
            }
            b.FightTurn = b.Fights.FindIndex(f => f.Sides.Any(s => s.Npc == null));
        }

        // A fight of a team battle has moved on (a round played, or its end). The fights with a player take turns (the
        // other one if it is still going on); a fight of two AI members plays its rounds a moment after theirs, and on
        // its own when theirs are over. Once all are over, the result. The team battle's players are told (46).
        void TeamFightMoved(ServerBattle f)
        {
            var b = State.TeamBattleOf(f);
            if (b == null || b.Step != 5) return;
            if (b.Fights.All(x => x.Status != "playing")) EndTeamBattle(b);
            else
            {
                var playing = b.Fights.Where(x => x.Status == "playing").ToList();
                var turn = playing.Where(x => x.Sides.Any(s => s.Npc == null)).OrderBy(x => x == f ? 1 : 0).FirstOrDefault() ?? playing[0];
                if (b.Fights.IndexOf(turn) != b.FightTurn) { b.FightTurn = b.Fights.IndexOf(turn); turn.RoundStart = ServerState.Now; }
                int played = b.Fights.Where(x => x.Sides.Any(s => s.Npc == null)).Max(x => x.Status == "playing" ? x.Round : 4);
                foreach (var ai in playing.Where(x => x.Sides.All(s => s.Npc != null) && x.Round < played)) AiFightPlays(ai);
            }
            PushTeam(b.Teams[0], "46:");
        }

        // A round of a fight of two AI members, a moment later.
        void AiFightPlays(ServerBattle f)
        {
            int round = f.Round;
            Task.Delay(TeamAiRoundMs).ContinueWith(_ => { lock (State) if (f.Round == round && f.Status == "playing" && State.TeamBattleOf(f)?.Step == 5) AiRound(f); });
        }

        void AiRound(ServerBattle f)
        {
            foreach (var s in new[] { f.Side(f.TurnPlayerId), f.Other(f.TurnPlayerId) }.Where(s => s.Played(f.Round) == null))
            {
                var left = s.Cards.Where(k => k.RoundPlayed < 0).ToList();
                Play(f, s, left[0], s.Pillz / left.Count, false);
            }
            ResolveRound(State, f);
        }

        // The side of a team battle's fight a team member sees it from: theirs, or their teammate's.
        static BattleSide WatchedSide(CallContext c, ServerBattle f)
        {
            var team = c.State.TeamBattleOf(f)?.Teams.FirstOrDefault(t => t.Members.Any(m => m.PlayerId == c.Player.Id));
            return f.Side(c.Player.Id) ?? f.Sides.FirstOrDefault(s => team != null && team.Members.Any(m => m.PlayerId == s.PlayerId));
        }

        // What battles.result answers a team member watching a fight of the team battle: the fight as their teammate's side had it.
        JsonObject WatcherResult(CallContext c, ServerBattle f)
        {
            var mate = WatchedSide(c, f);
            if (mate == null || f.Status == "playing") return null;
            var sides = new[] { SideJson(c.State, f, mate, mate.PlayerId), SideJson(c.State, f, f.Other(mate.PlayerId), mate.PlayerId) };
            foreach (var j in sides) { var pl = j["Player"].AsObject(); j.Remove("Player"); foreach (var kv in pl.ToList()) { pl.Remove(kv.Key); j[kv.Key] = kv.Value; } }
            return new JsonObject
            {
                ["id"] = f.Id, ["result"] = f.WinnerId == 0 ? "draw" : f.WinnerId == mate.PlayerId ? "win" : "lose", ["score"] = "", ["scoreDiff"] = "0",
                ["Rewards"] = new JsonArray(), ["Player"] = sides[0], ["Opponent"] = sides[1], ["nextTutorialNPCID"] = -1,
            };
        }

        static void NextTurn(ServerTeamBattle b)
        {
            if (b.Step == 2 && ++b.Turn == 4) { b.Step = 3; b.Turn = 0; }
            else if (b.Step == 3) b.Turn = (b.Turn + 1) % 4;
        }

        partial void RegisterTeamBattleCalls()
        {
            Calls["teams.get"] = c => c.State.TeamOf(c.Player.Id) is ServerTeam t ? TeamAnswer(t) : new JsonObject(); // no "Team": not in a team
            Calls["teams.create"] = c =>
            {
                var mates = (c.Params["teamMatesIDs"] as JsonArray ?? new JsonArray()).Select(n => (int)n).Where(c.State.Players.ContainsKey).ToList();
                if (c.State.TeamOf(c.Player.Id) is ServerTeam mine && !mine.Manual && mates.All(id => mine.Members.Any(m => m.PlayerId == id))) return TeamAnswer(mine); // the random team a mate formed
                if (c.State.TeamOf(c.Player.Id) != null) throw new ServerError(32, "You are already in a team");
                foreach (var id in mates) if (c.State.TeamOf(id) is ServerTeam old) LeaveTeam(old, id);
                var t = NewTeam(mates.Prepend(c.Player.Id).Select(id => new TeamMember { PlayerId = id, Name = c.State.Players[id].Name, Ready = mates.Count > 0 }).ToArray());
                t.Manual = !c.Bool("fromQuickTeam");
                PushTeam(t, "48:");
                if (!t.Manual && t.Members.Count == 2) QueueTeam(t);
                return TeamAnswer(t);
            };
            Calls["teams.invitablePlayers"] = c => new JsonObject
            {
                ["Players"] = new JsonArray(c.State.Players.Values.Where(p => p.Id != c.Player.Id && c.State.TeamOf(p.Id) == null)
                    .Take(30).Select(p => (JsonNode)p.ToClient()).ToArray()),
            };
            Calls["teams.invite"] = c =>
            {
                var t = CallerTeam(c);
                if (t.Members.Count >= 2) throw new ServerError(33, "Your team is full");
                int id = c.Int("playerID");
                if (id == 0) { t.Members.Add(AiMember()); PushTeam(t, "48:"); }
                else if (c.State.Players.ContainsKey(id)) PushToPlayer(id, "47:" + c.Player.Id + ":" + c.Player.Name + ":" + t.Id); // seen once online
                else throw new ServerError(34, "Unknown player");
                return TeamAnswer(t);
            };
            Calls["teams.join"] = c =>
            {
                if (!c.State.Teams.TryGetValue(c.Int("teamID"), out var t)) throw new ServerError(35, "This team doesn't exist anymore");
                if (t.Members.Count >= 2) throw new ServerError(33, "This team is full");
                if (c.State.TeamOf(c.Player.Id) is ServerTeam old) LeaveTeam(old, c.Player.Id);
                t.Members.Add(new TeamMember { PlayerId = c.Player.Id, Name = c.Player.Name });
                PushTeam(t, "48:"); // the one who joined too: their team view opens
                return TeamAnswer(t);
            };
            Calls["teams.kick"] = c =>
            {
                var t = CallerTeam(c);
                int id = c.Int("playerID");
                if (id != c.Player.Id && t.Members[0].PlayerId != c.Player.Id) throw new ServerError(36, "Only the team leader can kick");
                if (id == c.Player.Id || t.Members.Any(m => m.PlayerId == id && !m.Ai)) LeaveTeam(t, id);
                else t.Members.RemoveAll(m => m.PlayerId == id);
                PushTeam(t, "48:");
                PushToPlayer(id, "48:"); // the one who left, now without a team
                return c.State.Teams.ContainsKey(t.Id) && id != c.Player.Id ? TeamAnswer(t) : new JsonObject();
            };
            Calls["teams.ready"] = c =>
            {
                var t = CallerTeam(c);
                var me = Me(t, c);
                me.Ready = !me.Ready;
                PushTeam(t, "48:");
                return TeamAnswer(t);
            };
            Calls["teambattles.quickTeamBattle"] = c =>
            {
                var t = CallerTeam(c);
                if (t.Members.Count < 2) throw new ServerError(37, "Your team needs two players");
                if (!t.Members.All(m => m.Ready)) throw new ServerError(38, "Everyone in the team must be ready");
                QueueTeam(t);
                return new JsonObject();
            };
            Calls["teambattles.stopQuickTeamBattle"] = c =>
            {
                var t = CallerTeam(c);
                if (!t.Queued) throw new ServerError(39, "Your team is not searching for opponents");
                t.Queued = false;
                foreach (var m in t.Members.Where(m => !m.Ai)) c.State.Players[m.PlayerId].TeamMatchmakingState = null;
                PushTeam(t, "54:");
                PushTeam(t, "42:"); // out of the queue: the client stops its search and asks for the status
                return new JsonObject();
            };
            Calls["teambattles.create"] = c => // the two teams that matchmaking met (43)
            {
                var t = CallerTeam(c);
                if (t.Id != c.Int("teamID") || !c.State.Teams.TryGetValue(c.Int("opponentTeamID"), out var other) || other == t) throw new ServerError(31, "Unknown team battle");
                if (t.Battle == null && other.Battle == null && t.Queued && other.Queued) StartTeamBattle(t, other);
                return new JsonObject();
            };
            Calls["teambattles.ready"] = c =>
            {
                var b = CallerTeamBattle(c);
                if (b.Step != 1) throw new ServerError(40, "Too late");
                Me(CallerTeam(c), c).Ready = true;
                AdvanceTeamBattle(b);
                return TeamAnswer(CallerTeam(c));
            };
            Calls["teambattles.ban"] = c => TeamTurn(c, 2, (b, me, clans) =>
            {
                if (clans.Count > 2) throw new ServerError(41, "You can't ban more than 2 clans");
                me.Bans.AddRange(clans);
            });
            Calls["teambattles.pick"] = c => TeamTurn(c, 3, (b, me, clans) =>
            {
                if (clans.Any(k => b.Teams.SelectMany(t => t.Members).Any(m => m.Bans.Contains(k)))) throw new ServerError(42, "This clan is banned");
                if (me.Picks.Count(k => k != 0) + clans.Count(k => k != 0) > 8) throw new ServerError(43, "You can't pick more than 8 clans");
                if (clans.SequenceEqual(new[] { 0 }) && me.Picks.Count == 0) // "random": nothing picked yet
                    clans = c.State.Clans.Select(k => (int)k["id"]).Except(b.Teams.SelectMany(t => t.Members).SelectMany(m => m.Bans)).OrderBy(_ => TeamRandom.Next()).Take(2).Append(0).ToList();
                me.Picks.AddRange(clans.Where(k => !me.Picks.Contains(k)));
            });
            Calls["teambattles.clans"] = c => new JsonObject { ["clanIDs"] = new JsonArray(c.State.Clans.Select(k => (JsonNode)(int)k["id"]).ToArray()) };
            Calls["teambattles.charactersForClans"] = c =>
            {
                var clans = (c.Params["clanIDs"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList();
                return new JsonObject
                {
                    ["charactersData"] = new JsonArray(TeamCards(c.State, clans).ToArray<JsonNode>()),
                };
            };
            Calls["teambattles.deck"] = c =>
            {
                var b = CallerTeamBattle(c);
                var me = Me(CallerTeam(c), c);
                if (b.Step != 4) throw new ServerError(40, "Too late");
                var deck = c.Params["charactersData"] as JsonArray ?? new JsonArray();
                if (deck.Count != 8) throw new ServerError(44, "Your deck must have 8 cards");
                if (deck.Sum(d => (int)d["level"]) > TeamMaxStars) throw new ServerError(45, "Your deck has too many stars");
                if (deck.Any(d => !me.Picks.Contains((int)(c.State.Character((int)d["id"])?["clanID"] ?? -1)))) throw new ServerError(46, "These cards are not from your clans");
                me.Deck = (JsonArray)deck.DeepClone();
                AdvanceTeamBattle(b);
                return new JsonObject();
            };
            Calls["teambattles.forfeit"] = c =>
            {
                var b = CallerTeamBattle(c);
                var t = CallerTeam(c);
                if (b.Step != 5) throw new ServerError(40, "Too late");
                if (t.Members.All(m => !m.Forfeit)) b.LastForfeit = ServerState.Now; // a forfeit vote starts
                Me(t, c).Forfeit = true;
                if (t.Members.All(m => m.Forfeit || m.Ai))
                {
                    b.Step = 6; // the fights end without deciding the result
                    foreach (var f in b.Fights.Where(f => f.Status == "playing")) EndBattle(c.State, f, "left", f.Sides.First(s => !t.Members.Any(m => m.PlayerId == s.PlayerId)).PlayerId);
                    EndTeamBattle(b, b.Teams.First(x => x != t).Id);
                }
                PushTeam(t, b.Step == 6 ? "46:" : "48:");
                return new JsonObject();
            };
            Calls["teambattles.end"] = c =>
            {
                var b = CallerTeamBattle(c);
                if (b.Step != 6) throw new ServerError(40, "The team battle isn't over");
                LeaveTeam(CallerTeam(c), c.Player.Id);
                return new JsonObject();
            };
        }

        JsonObject TeamTurn(CallContext c, int step, Action<ServerTeamBattle, TeamMember, List<int>> play)
        {
            var b = CallerTeamBattle(c);
            if (b.Step != step || b.TurnOrder[b.Turn].PlayerId != c.Player.Id) throw new ServerError(47, "It's not your turn");
            var me = b.TurnOrder[b.Turn];
            play(b, me, (c.Params["clanIDs"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList());
            NextTurn(b);
            AdvanceTeamBattle(b);
            return new JsonObject();
        }
    }
}
