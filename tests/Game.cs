using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ServerStub;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Starts the server stand-in in-process and the game from its start with example/'s scenes.</summary>
public static class Game
{
    public static GameServer Server { get; private set; }

    [ModuleInitializer]
    internal static void Init()
    {
        // Each test process gets its own temp folder, set before anything reads the path, so runs
        // never share saves.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N")));
        Debug.Quiet = true;
        Scenes.Register();
    }

    /// <summary>A new start of the program: a new server unless kept, no saved session unless kept.</summary>
    public static void Start(bool keepSession = false, SystemLanguage language = SystemLanguage.English)
    {
        // A session is kept only on the server that made it, so keepSession reuses the running
        // server.
        if (Server == null || !keepSession)
        {
            Server?.Stop();
            Server = new GameServer();
            Server.Start();
            // Set before Boot loads so the client finds this server.
            Environment.SetEnvironmentVariable("SERVER_URL", Server.Url);
        }
        Runtime.Reset();
        Debug.Lines.Clear();
        Runtime.Speed = 4f;
        Application.systemLanguage = language;
        if (!keepSession) File.WriteAllText(Path.Combine(Application.persistentDataPath, "save.ur"), "{\"YEARLY_RECAP_SHOWN\": true}"); // no session, on a device that has shown the yearly recap (told at Home in its months)
        // Done before Boot loads so the new scenes see the game's statics reset.
        ResetStatics();
        SceneManager.LoadNow("Boot");
    }

    /// <summary>The game's static state as a new process has it (the save is read again from disk...).</summary>
    public static void ResetStatics()
    {
        // Open generic types are skipped: their statics can't be set without type arguments.
        foreach (var type in typeof(GameStart).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            // Types with no static initializer keep the zeroed fields.
            if (type.TypeInitializer == null) continue;
            // Owned by the type, with visibility checks skipped, so it can call a private type
            // initializer.
            var rerun = new System.Reflection.Emit.DynamicMethod("cctor", null, null, type, true); // runs the static initializers again
            var il = rerun.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Call, type.TypeInitializer);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            // An initializer that throws leaves its fields at their defaults and does not stop the
            // reset.
            try { rerun.Invoke(null, null); } catch (TargetInvocationException) { }
        }
    }

    public static bool Until(Func<bool> condition, float seconds = 30)
    {
        if (Runtime.RunUntil(condition, seconds)) return true;
        // On a timeout, prints the last 30 debug lines, each cut to 400 characters, to help
        // explain the failure.
        foreach (var l in Debug.Lines.Skip(Math.Max(0, Debug.Lines.Count - 30))) Console.WriteLine("DBG " + (l.Length > 400 ? l.Substring(0, 400) : l));
        return false;
    }
    /// <summary>
    /// A null condition runs for the whole time.
    /// </summary>
    public static void Run(float seconds) => Runtime.RunUntil(null, seconds);
    public static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// A substring match, so "Ghosts" also matches "Ghosts*".
    /// </summary>
    public static bool Shows(string text) => UnityEngine.UI.ScreenText.ActiveTexts().Any(t => t.Contains(text));
    public static string Screen => string.Join(" | ", UnityEngine.UI.ScreenText.ActiveTexts());
    public static string Call(string spec) => Program.Call(spec);

    /// <summary>The player's socket on another device: its first text once the server has opened the session (WebSocketSharp's server drops a session whose first text comes sooner).</summary>
    public static WebSocketSharp.WebSocket SocketOf(int playerId)
    {
        var socket = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + Server.SocketPort + "/");
        socket.Connect();
        Run(0.5f);
        socket.Send("id_player:" + playerId);
        return socket;
    }

    /// <summary>Runs a call of the server stand-in as another player would, from their own device.</summary>
    public static System.Text.Json.Nodes.JsonObject CallAs(ServerPlayer p, string call, System.Text.Json.Nodes.JsonObject parameters = null)
    {
        // Calls that lock the same state object can't run alongside this one.
        lock (Server.State)
            return Server.Calls[call](new CallContext { Server = Server, State = Server.State, Name = call, Player = p, Params = parameters ?? new System.Text.Json.Nodes.JsonObject() });
    }

    /// <summary>From the start to Home as a new player (the server's state set first by the caller, if it asks).</summary>
    public static void StartAsNewPlayer(Action serverState = null)
    {
        Start();
        serverState?.Invoke();
        // The result isn't asserted here, so a test that starts this way fails at its own later
        // checks.
        Until(() => LoginScene.Instance != null && LoginScene.Instance.isActiveAndEnabled && Scene == "Login");
        Call("LoginScene.OnNewPlayer");
        FirstFight();
        Until(() => Scene == "Home" && PlayerMng.Instance.Player != null && Shows(PlayerMng.Instance.Player.Name));
    }

    /// <summary>The new player's first fight against Kate as a player plays it: Kate's lines read, a card a round, then back from the result to the Dojo and Home.</summary>
    static void FirstFight()
    {
        Until(() => Scene == "Fight" && BattleScene.Instance != null && BattleScene.Instance.CurrentStep == "play_card");
        Runtime.Speed = 40f; // the fight's animations, sped up
        // One card from the player's hand per round, taken in order.
        for (int card = 0; BattleScene.Instance.CurrentStep == "play_card"; card++)
        {
            int round = BattleMng.Instance.CurrentBattle.LocalRound;
            while (TutorialView.Instance.isActiveAndEnabled) TutorialView.Instance.OnTutorialLineAction();
            BattleScene.Instance.PlayerCards[card].OnClick();
            Run(0.1f); // the zoom opens the pillz box after half a second
            UnityEngine.Object.FindObjectOfType<PillzBoxUI>().OnPlayCard();
            // Either the fight has ended or the next round is ready for a card.
            Until(() => BattleScene.Instance.CurrentStep == "result" || BattleMng.Instance.CurrentBattle.LocalRound > round && BattleScene.Instance.CurrentStep == "play_card");
        }
        Until(() => BattleScene.Instance.ResultUI.isActiveAndEnabled);
        BattleScene.Instance.ResultUI.OnMenu(false);
        Until(() => Scene == "Home" && HomeScene.Instance.RoomView.isActiveAndEnabled); // back in the Dojo's room, then Home
        HomeScene.Instance.RoomView.OnBack();
        HomeScene.Instance.PlayView.OnBack();
        // Back to the speed every start uses.
        Runtime.Speed = 4f;
    }
}
