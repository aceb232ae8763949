using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The host: loads the boot scene, runs the frame loop and reads commands on standard input:
/// `call Type.Method args` (a click on a button wired to that method; `Type[N].Method` or `Type#N.Method` for the N-th active one), `wait SECONDS`, `show`, `quit`.</summary>
public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadNow("Boot");
        var commands = new BlockingCollection<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.CompleteAdding(); }) { IsBackground = true }.Start();
        double waitUntil = 0;
        while (!Application.IsQuitting)
        {
            Runtime.Tick();
            Thread.Sleep(15);
            if (Time.realtimeSinceStartupAsDouble < waitUntil) continue;
            if (commands.IsCompleted) break;
            if (!commands.TryTake(out var command)) continue;
            Console.WriteLine("> " + command);
            var parts = command.Trim().Split(' ', 2);
            switch (parts[0])
            {
                case "wait": waitUntil = Time.realtimeSinceStartupAsDouble + double.Parse(parts[1], CultureInfo.InvariantCulture); break;
                case "show": foreach (var text in UnityEngine.UI.ScreenText.ActiveTexts()) if (!string.IsNullOrWhiteSpace(text)) Console.WriteLine("  " + text.Replace("\n", "\n  ")); break;
                case "call": Console.WriteLine(Call(parts.Length > 1 ? parts[1] : "")); break;
                case "quit": Application.Quit(); break;
                case "": break;
                default: Console.WriteLine("commands: call Type.Method args | wait SECONDS | show | quit"); break;
            }
        }
    }

    /// <summary>Invokes a public method on the active component of that type (else on a hidden one), as a click on a button wired to it.</summary>
    public static string Call(string spec)
    {
        var words = spec.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var dot = words.Length > 0 ? words[0].LastIndexOf('.') : -1;
        if (dot < 0) return "call Type.Method args";
        var typeName = words[0].Substring(0, dot).Split('#', '[', ']'); // Type[N] or Type#N: the N-th active component of that type (0 = the first)
        var type = typeof(GameStart).Assembly.GetType(typeName[0]);
        if (type == null) return "no type " + typeName[0];
        var target = typeName.Length > 1 ? UnityEngine.Object.FindObjectsOfType(type).Skip(int.Parse(typeName[1])).FirstOrDefault()
            : UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault() ?? UnityEngine.Object.FindObjectsOfType(type, true).FirstOrDefault(); // else a hidden one, as a button elsewhere wired to it
        if (target == null) return "no " + type.Name;
        var args = words.Length > 1 ? words[1].Split(' ') : new string[0];
        var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == words[0].Substring(dot + 1) && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length);
        if (method == null) return "no method " + words[0];
        var values = method.GetParameters().Select((p, i) => i < args.Length ? Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture) : p.DefaultValue).ToArray();
        try { method.Invoke(target, values); return "ok"; }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return "error: " + e.InnerException.Message; }
    }
}
