// Stand-in for the game's server: HTTP on http://127.0.0.1:PORT/ (API api/private/, classic API api/, status page
// api/clientdata/, web login api/private/weblogin/, character pictures img/) and the text socket of SocketMng
// (WebSocketSharp) on ws://127.0.0.1:PORT+1/. Calls are plain handlers keyed by call name (Calls.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace ServerStub
{
    /// <summary>An error answered to one call: {"id", "errorCode", "message"} as the client's Error reads.</summary>
    public class ServerError : Exception
    {
        public int Code;
        public ServerError(int code, string message) : base(message) { Code = code; }
    }

    public class CallContext
    {
        public GameServer Server;
        public ServerState State;
        public string Name, Token, Language;
        public JsonObject Params;
        public ServerPlayer Player; // owner of the access token (null on the calls that need none)

        public string Str(string k, string d = "")
        {
            var n = Params[k];
            return n == null ? d : n.GetValueKind() == JsonValueKind.String ? (string)n : n.ToJsonString();
        }
        public long Long(string k, long d = 0) => long.TryParse(Str(k, null), out long v) ? v : d;
        public int Int(string k, int d = 0) => (int)Long(k, d);
        public bool Bool(string k) { string s = Str(k, "false").ToLowerInvariant(); return s == "true" || s == "1"; }
    }

    public class SocketSession : WebSocketBehavior
    {
        public GameServer Server;
        public int PlayerId;
        public bool Valid; // set once general.loginToSocketServer has come over HTTP
        public void SendText(string s) { if (State == WebSocketState.Open) Send(s); }
        protected override void OnMessage(MessageEventArgs e) => Server.OnSocketMessage(this, e.Data);
        protected override void OnClose(CloseEventArgs e) { lock (Server.Sockets) Server.Sockets.Remove(this); Server.SocketClosed(PlayerId); }
    }

    public partial class GameServer
    {
        public ServerState State { get; private set; }
        public int Port { get; private set; }
        public int SocketPort => Port + 1;
        public string Url => "http://127.0.0.1:" + Port + "/";
        public readonly Dictionary<string, Func<CallContext, JsonObject>> Calls = new Dictionary<string, Func<CallContext, JsonObject>>();
        public readonly List<SocketSession> Sockets = new List<SocketSession>();
        readonly List<string> log = new List<string>();
        public List<string> Log { get { lock (State) return new List<string>(log); } } // call names received, in order (a copy)
        public readonly List<Action<SocketSession, ServerPlayer, string>> SocketCommands = new List<Action<SocketSession, ServerPlayer, string>>(); // further socket texts, by area
        static readonly HashSet<string> NoToken = new HashSet<string> { "auth.getRequestToken", "auth.register", "auth.authorizeToken", "auth.getAccessToken", "auth.forgottenPassword", "general.config", "clans.get", "characters.get", "characters.getOne" }; // public game data needs no player
        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        HttpListener http;
        WebSocketServer ws;

        public GameServer() { RegisterCalls(); }

        /// <summary>Starts on PORT (0: a free port whose next one is free too) with the seed file (default: seed.json beside the program).</summary>
        public void Start(int port = 0, string seedPath = null)
        {
            Port = port != 0 ? port : FreePort();
            State = new ServerState(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), Url);
            http = new HttpListener();
            http.Prefixes.Add(Url);
            http.Start();
            ws = new WebSocketServer(IPAddress.Loopback, SocketPort, false);
            ws.Log.Output = (d, f) => { };
            ws.AddWebSocketService<SocketSession>("/", s => s.Server = this);
            ws.Start();
            new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = http.GetContext(); } catch { break; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            while (true)
            {
                var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int p = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                try { var n = new System.Net.Sockets.TcpListener(IPAddress.Loopback, p + 1); n.Start(); n.Stop(); return p; } catch { }
            }
        }

        public void Stop()
        {
            try { http?.Stop(); http?.Close(); } catch { }
            try { ws?.Stop(); } catch { }
        }

        /// <summary>Sends a "cmd:value" line to every socket of the player; returns how many got it.</summary>
        public int PushToPlayer(int playerId, string line)
        {
            List<SocketSession> l;
            lock (Sockets) l = Sockets.Where(s => s.PlayerId == playerId).ToList();
            foreach (var s in l) s.SendText(line);
            return l.Count;
        }

        public bool IsSocketValid(int playerId) { lock (Sockets) return Sockets.Any(s => s.PlayerId == playerId && s.Valid); }

        /// <summary>The web login page's work: binds the request token to the player if name and password match.</summary>
        public bool WebLogin(string requestToken, string login, string password)
        {
            lock (State)
            {
                var p = State.FindPlayer(login ?? "");
                if (p == null || p.Password != password || requestToken == null || !State.RequestTokens.ContainsKey(requestToken)) return false;
                State.RequestTokens[requestToken] = p.Id;
                return true;
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int code = 200;
            string type = "application/json; charset=utf-8", text;
            byte[] bytes = null;
            try
            {
                string path = req.Url.AbsolutePath.ToLowerInvariant().TrimEnd('/') + "/";
                var form = new Dictionary<string, string>();
                foreach (string k in req.QueryString.AllKeys) if (k != null) form[k] = req.QueryString[k];
                string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int i = pair.IndexOf('=');
                    if (i > 0) form[WebUtility.UrlDecode(pair[..i])] = WebUtility.UrlDecode(pair[(i + 1)..]);
                }
                string auth = req.Headers["Authorization"], lang = req.Headers["Accept-Language"];
                if (path.StartsWith("/api/private/weblogin/")) { type = "text/html; charset=utf-8"; text = WebLoginPage(form, ref code); }
                else if (path.StartsWith("/api/private/")) text = Api(form.GetValueOrDefault("requests"), auth, lang, false);
                else if (path == "/api/clientdata/")
                    lock (State) text = new JsonObject { ["maintenance"] = State.Maintenance, ["endTimestamp"] = State.MaintenanceEnd, ["ur_windows"] = State.RequiredVersion }.ToJsonString();
                else if (path.StartsWith("/api/")) text = Api(form.GetValueOrDefault("request"), auth, lang, true);
                else if (path.StartsWith("/img/")) { type = "image/png"; text = null; bytes = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="); }
                else { code = 404; text = "{}"; }
            }
            catch (Exception e) { code = 500; text = "{}"; Console.Error.WriteLine("[Server] " + e); }
            try
            {
                bytes ??= Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = code;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        static JsonObject Err(int code, string message) => new JsonObject { ["id"] = code, ["errorCode"] = code, ["message"] = message };

        /// <summary>Runs a list of {call, params}; answers {callName: {"data": {...}} | {"errors": [...]}} (classic: {"context": ...}).</summary>
        public string Api(string requests, string auth, string lang, bool classic)
        {
            var result = new JsonObject();
            JsonArray list;
            try { list = JsonNode.Parse(requests ?? "").AsArray(); }
            catch { result["error"] = Err(2, "Malformed request"); return result.ToJsonString(Out); }
            string token = Uri.UnescapeDataString(Regex.Match(auth ?? "", "oauth_token=\"([^\"]*)\"").Groups[1].Value);
            lock (State)
            {
                var player = State.AccessTokens.TryGetValue(token, out int id) ? State.Players.GetValueOrDefault(id) : null;
                foreach (var item in list)
                {
                    string name = (string)item["call"];
                    log.Add(name);
                    JsonObject entry;
                    try
                    {
                        if (!Calls.TryGetValue(name, out var handler)) throw new ServerError(404, "Unknown call " + name);
                        if (player == null && !NoToken.Contains(name))
                        {
                            result["error"] = Err(1, "Invalid or expired token");
                            throw new ServerError(1, "Invalid or expired token");
                        }
                        var c = new CallContext { Server = this, State = State, Name = name, Token = token, Language = lang, Player = player, Params = item["params"] as JsonObject ?? new JsonObject() };
                        var data = handler(c) ?? new JsonObject();
                        if (classic) data["error"] = false;
                        entry = new JsonObject { [classic ? "context" : "data"] = data };
                    }
                    catch (Exception e)
                    {
                        int code = (e as ServerError)?.Code ?? 500;
                        if (!(e is ServerError)) Console.Error.WriteLine("[Server] " + name + ": " + e);
                        entry = classic
                            ? new JsonObject { ["context"] = new JsonObject { ["error"] = true, ["errorCode"] = code, ["internalCode"] = code, ["errorMsg"] = e.Message } }
                            : new JsonObject { ["errors"] = new JsonArray(Err(code, e.Message)) };
                    }
                    result[name] = entry;
                }
            }
            return result.ToJsonString(Out);
        }

        string WebLoginPage(Dictionary<string, string> form, ref int code)
        {
            string authParam = form.GetValueOrDefault("auth") ?? "", token = null;
            try { token = (string)JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(authParam.Replace(" ", "+"))))["token_key"]; } catch { }
            if (!form.ContainsKey("login"))
                return "<form method=\"post\"><input type=\"hidden\" name=\"auth\" value=\"" + WebUtility.HtmlEncode(authParam) + "\">"
                    + "<input name=\"login\"><input name=\"password\" type=\"password\"><button>Log in</button></form>";
            if (WebLogin(token, form["login"], form.GetValueOrDefault("password") ?? "")) return "Logged in, you can go back to the game.";
            code = 403;
            return "Wrong nickname or password.";
        }

        // Text protocol of SocketMng: id_player:<id>, ping/pong, ack, matchmakingstate, teammatchmakingstate,
        // toclient:<targetID>:<type>[:value][:battleID]. The server answers "cmd:value" lines.
        public void OnSocketMessage(SocketSession s, string msg)
        {
            if (msg == "ping") { s.SendText("pong"); return; }
            if (msg.StartsWith("id_player:"))
            {
                int.TryParse(msg.Substring(10), out s.PlayerId);
                s.Valid = false;
                lock (Sockets) if (!Sockets.Contains(s)) Sockets.Add(s);
                s.SendText("19:"); // asks the client to prove itself with general.loginToSocketServer
                return;
            }
            if (!s.Valid) return;
            ServerPlayer p;
            lock (State) p = State.Players.GetValueOrDefault(s.PlayerId);
            if (msg == "matchmakingstate") s.SendText(p?.MatchmakingState != null ? "15:" + p.MatchmakingState : "14:");
            else if (msg == "teammatchmakingstate") s.SendText(p?.TeamMatchmakingState != null ? "40:" + p.TeamMatchmakingState : "39:");
            else if (SocketCommands.Count > 0 && !msg.StartsWith("toclient:")) foreach (var command in SocketCommands) command(s, p, msg);
            else if (msg.StartsWith("toclient:"))
            {
                var parts = msg.Split(':');
                if (parts.Length > 2 && int.TryParse(parts[1], out int target)) PushToPlayer(target, parts[2] + ":" + (parts.Length > 3 ? parts[3] : ""));
            }
        }
    }
}
