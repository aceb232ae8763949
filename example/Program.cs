using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>The host: loads the boot scene, runs the frame loop and reads commands on standard input:
/// `call Type.Method args` (a click on a button wired to that method; `Type[N].Method` or `Type#N.Method` for the N-th active one), `wait SECONDS`, `show`, `quit`,
/// and the player's input: `type NAME TEXT`, `key KEYCODE`, `click NAME [VALUE]`, `link TEXT`, `pick PATH`, `focus` (see README).</summary>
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
                case "type": Console.WriteLine(Type(parts.Length > 1 ? parts[1] : "")); break;
                case "key": Console.WriteLine(Enum.TryParse<KeyCode>(parts.Length > 1 ? parts[1] : "", out var key) ? Input.Press(key) : "no key"); break;
                case "click": Console.WriteLine(Click(parts.Length > 1 ? parts[1] : "")); break;
                case "link": Console.WriteLine(Link(parts.Length > 1 ? parts[1] : "")); break;
                case "pick": Environment.SetEnvironmentVariable("SFB_OPEN_FILE", parts.Length > 1 && parts[1] != "none" ? parts[1] : null); break; // the file the file dialogs answer (none: no file)
                case "focus": Application.SetFocus(false); Application.SetFocus(true); break; // back from the browser
                case "": break;
                default: Console.WriteLine("commands: call Type.Method args | wait SECONDS | show | quit | type NAME TEXT | key KEYCODE | click NAME [VALUE] | link TEXT | pick PATH | focus"); break;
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

    // The component that fits on the N-th active object named NAME ("NAME" or "NAME#N", 0 the first), else on one that shows the text NAME.
    static Component Named(string spec, Func<Component, bool> fits)
    {
        var name = spec.Split('#');
        var all = UnityEngine.Object.FindObjectsOfType<GameObject>().Select(g => (g, c: g.GetComponents<Component>().FirstOrDefault(fits))).Where(x => x.c != null).ToList();
        var found = all.Where(x => x.g.name == name[0]).ToList();
        if (found.Count == 0) found = all.Where(x => x.g.GetComponentsInChildren<TMP_Text>().Any(t => t.text == name[0])).ToList();
        return found.Select(x => x.c).Skip(name.Length > 1 ? int.Parse(name[1]) : 0).FirstOrDefault();
    }

    /// <summary>The player types TEXT into the input field NAME and presses Enter: it is selected, its text changes, it is submitted and left.</summary>
    public static string Type(string spec)
    {
        var words = spec.Split(' ', 2);
        var field = (TMP_InputField)Named(words[0], c => c is TMP_InputField);
        if (field == null) return "no input field " + words[0];
        field.Select();
        field.text = words.Length > 1 ? words[1] : "";
        field.Submit();
        return "ok";
    }

    /// <summary>The player clicks what is named (or shows) NAME: a Button, Toggle, ModalUI..., a prefab's button wired to its OnClick, or sets the Slider NAME to VALUE.</summary>
    public static string Click(string spec)
    {
        var last = spec.LastIndexOf(' ');
        float value = 0;
        var slider = last > 0 && float.TryParse(spec.Substring(last + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (UnityEngine.UI.Slider)Named(spec.Substring(0, last), c => c is UnityEngine.UI.Slider) : null;
        if (slider != null) { slider.value = value; return "ok"; }
        var target = Named(spec, c => c is IPointerClickHandler || c.GetType().GetMethod("OnClick", System.Type.EmptyTypes) != null);
        if (target == null) return "nothing to click: " + spec;
        if (!(target is IPointerClickHandler)) return Call(target.GetType().Name + "#" + Array.IndexOf(UnityEngine.Object.FindObjectsOfType(target.GetType()), target) + ".OnClick"); // a prefab's button wired to its OnClick
        ExecuteEvents.Execute<IPointerClickHandler>(target.gameObject,
            new PointerEventData(EventSystem.current), (h, d) => h.OnPointerClick((PointerEventData)d));
        return "ok";
    }

    /// <summary>The player clicks, in a text on screen, the link whose id or text holds TEXT.</summary>
    public static string Link(string target)
    {
        foreach (var click in UnityEngine.Object.FindObjectsOfType<TextLinkClick>())
        {
            var text = click.GetComponent<TMP_Text>();
            var link = text.textInfo.linkInfo.FirstOrDefault(l => l.GetLinkID().Contains(target) || l.GetLinkText().Contains(target));
            if (link.textComponent == null) continue;
            var corners = new Vector3[4];
            text.rectTransform.GetWorldCorners(corners);
            Vector2 min = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, corners[0]), max = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, corners[2]);
            float x = min.x + (link.linkTextfirstCharacterIndex + 0.5f) / text.textInfo.characterCount * (max.x - min.x); // its first character, the text taken as one line
            click.OnPointerClick(new PointerEventData(EventSystem.current) { position = new Vector2(x, (min.y + max.y) / 2) });
            return "ok";
        }
        return "no link " + target;
    }
}
