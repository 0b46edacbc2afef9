// The Unity player's part for a headless run: boots the game, runs frames and passes the player's
// commands on (wait, click, call, mouse, show, pause, resume, quit), one a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Player
{
    static string timeUrl;
    static long timeOffset;
    static bool pressed;

    /// <summary>
    /// Boots once, then feeds each stdin line to Execute. A quit command ends the run with 0, after
    /// Execute has already called Host.Quit.
    /// </summary>
    public static int Main()
    {
        Boot();
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!Execute(line, Console.Out))
                return 0;
        // The input ended without a quit command, so the host is quit here and the run ends the
        // same way either way.
        Host.Quit();
        return 0;
    }

    /// <summary>Starts the game afresh: the time server (offset from TIME_OFFSET_SECONDS), both scenes, then "Splash".</summary>
    public static void Boot()
    {
        // The host is reset before anything else. Everything after this rebuilds the session from
        // scratch on each Boot.
        Host.Reset();
        // TryParse leaves offset at 0 when the variable is unset or not a whole number, so a
        // missing variable means no offset.
        long.TryParse(System.Environment.GetEnvironmentVariable("TIME_OFFSET_SECONDS"), out var offset);
        // The time server restarts only on the first boot or when the offset changes. For example,
        // 0 then 86400 stops the old server and starts one at 86400, while a repeated 86400 keeps
        // the running server and its URL.
        if (timeUrl == null || offset != timeOffset)
        {
            if (timeUrl != null)
                TimeServer.Stop();
            timeUrl = TimeServer.Start(offset);
            timeOffset = offset;
        }
        // Clears any held button left over from a previous run, so the first "mouse move" after a
        // boot counts as released.
        pressed = false;
        // Scenes are registered as builders that run only when the scene loads. Build clears the
        // roots and placements before each one runs.
        Host.RegisterScene("Splash", () => Build(BuildSplash));
        Host.RegisterScene("Game", () => Build(BuildGame));
        Host.LoadScene("Splash");
    }

    /// <summary>Runs one command line; false after quit. A line starting with # (or the rest after " #") is a comment.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        // Only " #" with a space before it cuts a trailing comment. That keeps a spec like
        // "MineShaft#2" intact.
        int comment = line.IndexOf(" #");
        line = (comment >= 0 ? line.Substring(0, comment) : line).Trim();
        if (line.Length == 0 || line[0] == '#')
            return true;
        // Echoing each command lets a transcript pair every result with the line that caused it.
        output.WriteLine("> " + line);
        // Empty entries are dropped so repeated spaces add no words. The line is non-empty here,
        // so words[0] exists.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // A missing argument, such as a bare "wait", throws IndexOutOfRangeException. The
            // catch below prints it as an error, and the run goes on.
            switch (words[0])
            {
                case "wait": Host.Run(Number(words[1])); break;
                case "click": Click(words[1], output); break;
                case "call": Call(words, output); break;
                case "show": Show(output); break;
                case "pause": Host.Pause(true); break;
                case "resume": Host.Pause(false); break;
                case "quit": Host.Quit(); return false;
                // "mouse" is accepted only with exactly four words and one of down, move or up.
                // Any other form falls through to the unknown-command branch.
                case "mouse" when words.Length == 4 && (words[1] == "down" || words[1] == "move" || words[1] == "up"):
                    // down sets pressed, up clears it, and move keeps the previous state. For
                    // example, down then move gives true, true; up gives false; a move with no
                    // down first gives false.
                    pressed = words[1] == "down" || words[1] == "move" && pressed;
                    Input.HostMouse(pressed, new Vector3(Number(words[2]), Number(words[3]), 0));
                    break;
                default: output.WriteLine("unknown command: " + line); break;
            }
        }
        catch (Exception e)
        {
            // Methods invoked by reflection in Call have their exceptions wrapped in
            // TargetInvocationException. Unwrapping prints the game's own message.
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            output.WriteLine("error: " + e.Message);
        }
        // Errors never stop the run; only quit returns false.
        return true;
    }

    /// <summary>Runs the lines in turn (up to a quit) and returns what they printed.</summary>
    public static string Play(params string[] lines)
    {
        // Unlike Main, Play does not boot, so the caller must have booted already. Output collects
        // in memory instead of going to the console.
        var output = new StringWriter();
        foreach (var line in lines)
            if (!Execute(line, output))
                break;
        return output.ToString();
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same on every machine locale. Bad input throws
    /// FormatException, which Execute reports.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Game scripts of the active objects in the scene, in scene order.</summary>
    static List<MonoBehaviour> Scripts()
        => Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.GetType().Assembly == game).ToList();

    /// <summary>"Type" or "Type#n": the n-th (from 1) active object of that game script type.</summary>
    public static MonoBehaviour Find(string spec)
    {
        // "Miner#3" splits into Miner and 3, giving n = 3; plain "Miner" gives n = 1. A
        // non-numeric index throws FormatException.
        var parts = spec.Split('#');
        int n = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        // Matches the short type name only, in the order Scripts returns.
        var found = Scripts().Where(b => b.GetType().Name == parts[0]).ToList();
        // n counts from 1, so 0, or a value past the number found, throws with the spec in the
        // message.
        if (n < 1 || n > found.Count)
            throw new ArgumentException("no active " + spec);
        return found[n - 1];
    }

    /// <summary>Follows field names (private ones and struct members too), each with an optional [index],
    /// or from an object the name of a child.</summary>
    static object Follow(object o, string path)
    {
        foreach (var step in path.Split('.'))
        {
            // A step is a word with an optional [digits] index; "daysItem[2]" means field
            // daysItem, item 2. Any other step skips the field lookup and can only match a child's
            // name.
            var m = Regex.Match(step, @"^(\w+)(?:\[(\d+)\])?$");
            var f = m.Success ? Field(o.GetType(), m.Groups[1].Value) : null;
            var go = o as GameObject ?? (o as Component)?.gameObject;
            // A field wins over a child of the same name. Enumerating a Transform yields only its
            // direct children, so each step descends one level.
            o = f != null ? f.GetValue(o) : go?.transform.Cast<Transform>().FirstOrDefault(t => t.name == step)?.gameObject;
            // The message tells apart "nothing by that name" from a field that holds null.
            if (o == null)
                throw new ArgumentException(f == null ? "no field or child " + step : step + " is empty");
            // The index applies to the field's value as an IList. An out-of-range index throws and
            // is reported by Execute.
            if (m.Groups[2].Success)
                o = ((IList)o)[int.Parse(m.Groups[2].Value)];
        }
        return o;
    }

    static void Click(string spec, TextWriter output)
    {
        int dot = spec.IndexOf('.');
        // "Type" clicks the script's own object; "Type.path" follows the path from that script
        // first.
        var found = dot < 0 ? Find(spec) : Follow(Find(spec.Substring(0, dot)), spec.Substring(dot + 1));
        var go = found as GameObject ?? (found as Component)?.gameObject ?? throw new ArgumentException(spec + " is not an object");
        // The button may sit on the object or its direct parent, so clicking a label inside a
        // button works. A world GUIButton takes precedence over a UI Button.
        var world = go.GetComponent<GUIButton>() ?? go.transform.parent?.GetComponent<GUIButton>();
        var button = go.GetComponent<Button>() ?? go.transform.parent?.GetComponent<Button>();
        var target = world?.gameObject ?? button?.gameObject ?? throw new ArgumentException(spec + " is not a button");
        if (!target.activeInHierarchy)
            output.WriteLine(spec + " is hidden");
        else if (world != null)
        {
            // After this frame, the collider's enabled flag reflects the onDisable and onEnabled
            // listeners that Finish wires to each GUIButton.
            Host.Frame(); // a tap takes a frame: the button has started
            if (!world.GetComponent<BoxCollider2D>().enabled)
                output.WriteLine(spec + " is off");
            else
                target.SendMessage("OnMouseUpAsButton");
        }
        else if (!button.interactable)
            output.WriteLine(spec + " is off");
        else
            button.onClick.Invoke();
    }

    static void Call(string[] words, TextWriter output)
    {
        var target = Find(words[1]);
        // Arguments start at the fourth word: "call", then the spec, then the method name.
        var args = words.Skip(3).ToArray();
        // Public methods with that name and argument count are tried in reflection order. The
        // first one whose arguments all convert is invoked, and the rest are ignored.
        foreach (var method in target.GetType().GetMethods().Where(m => m.Name == words[2] && m.GetParameters().Length == args.Length))
        {
            object[] values;
            // A failed conversion only moves on to the next overload. An exception thrown by the
            // invoked method itself is not caught here.
            try { values = method.GetParameters().Select((p, i) => Argument(args[i], p.ParameterType, output)).ToArray(); }
            catch (Exception) { continue; }
            var result = method.Invoke(target, values);
            // void methods print nothing; any other return value is printed through Text.
            if (method.ReturnType != typeof(void))
                output.WriteLine("= " + Text(result));
            return;
        }
        throw new ArgumentException($"no public {words[2]} with {args.Length} argument(s) on {words[1]}");
    }

    /// <summary>An Action argument is a callback that prints "called back: " and the word.</summary>
    static object Argument(string s, Type type, TextWriter output)
    {
        // The callback captures the word and prints it whenever the game invokes it, possibly long
        // after this command.
        if (type == typeof(Action))
            return (Action)(() => output.WriteLine("called back: " + s));
        // Enum names parse ignoring case.
        if (type.IsEnum)
            return Enum.Parse(type, s, true);
        // A component parameter is resolved as a Find spec. A wrong type throws, which makes Call
        // try the next overload.
        if (typeof(Component).IsAssignableFrom(type))
        {
            var found = Find(s);
            return type.IsInstanceOfType(found) ? found : throw new ArgumentException(s);
        }
        // Everything else goes through Convert.ChangeType in the invariant culture; a failure
        // again moves Call to the next overload.
        return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Numbers, but not enums, print with at most three decimals: 2.5f gives "2.5", 1.23456 gives
    /// "1.235", and 3 gives "3". Null prints "null".
    /// </summary>
    static string Text(object o) => o is IFormattable f && !(o is Enum) ? f.ToString("0.###", CultureInfo.InvariantCulture) : o?.ToString() ?? "null";

    /// <summary>Open popups, shown parts, every non-empty label, fill bars, the shop's scroll, the sprites and materials
    /// (a sprite renderer's with its size) and buttons that are off, of the active objects.</summary>
    static void Show(TextWriter output)
    {
        var scripts = Scripts();
        // Per-type counts decide whether owner names need a "#n" suffix.
        var count = scripts.GroupBy(b => b.GetType()).ToDictionary(g => g.Key, g => g.Count());
        var index = new Dictionary<Type, int>();
        var open = new List<string>();
        var shown = new List<string>();
        var lines = new List<string>();
        var seen = new HashSet<object>();
        foreach (var script in scripts)
        {
            var type = script.GetType();
            index[type] = index.GetValueOrDefault(type) + 1;
            // A type with one instance prints as its bare name; otherwise "#k" follows scene
            // order, matching Find's numbering. MineShaft is always numbered, even when only one
            // exists, because it comes from a prefab.
            var owner = type.Name + (count[type] > 1 || prefabTypes.Contains(type) ? "#" + index[type] : "");
            Walk(script, "", (path, fieldType, value, set) =>
            {
                var name = owner + "." + path;
                // Keeps the last dotted segment, so "popup.shopPopup" gives "shopPopup" and
                // "daysItem[3]" stays "daysItem[3]".
                var field = path.Substring(path.LastIndexOf('.') + 1);
                var go = value as GameObject ?? (value as Component)?.gameObject;
                // Skips non-objects, inactive objects and prefab assets. The seen set lists a
                // value reached through several fields only under the first owner visited.
                if (go == null || !go.activeInHierarchy || prefabs.Contains(go) || !seen.Add(value))
                    return;
                // Graphic's popup struct members print their bare name; any other field ending in
                // "Popup" prints its owner and path.
                if (value is GameObject && (path.StartsWith("popup.") || field.EndsWith("Popup")))
                    open.Add(path.StartsWith("popup.") ? path.Substring(6) : name);
                else if (value is GameObject && field.EndsWith("]"))
                {
                    var texts = string.Join(" ", go.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)));
                    if (texts.Length > 0) lines.Add(name + " = " + texts);
                }
                else if (value is GameObject)
                    shown.Add(name);
                else if (value is Text text && !string.IsNullOrEmpty(text.text))
                    lines.Add(name + " = " + text.text.Replace("\n", " "));
                else if (value is TextMeshPro label && !string.IsNullOrEmpty(label.text))
                    lines.Add(name + " = " + label.text.Replace("\n", " "));
                else if (field.IndexOf("fill", StringComparison.OrdinalIgnoreCase) >= 0)
                    lines.Add(name + " = " + Text(value is Image image ? image.fillAmount
                        : value is RectTransform rect ? rect.sizeDelta.x : value is SpriteRenderer sprite ? sprite.size.x : 0f));
                else if (value is RectTransform content && field == "content")
                    lines.Add($"{name} = {Text(content.anchoredPosition.x)} {Text(content.anchoredPosition.y)}");
                else if (((value as Image)?.sprite ?? (Object)(value as SpriteRenderer)?.sprite ?? (value as Renderer)?.material) is Object art && art)
                    lines.Add(name + " = " + art.name + (value is SpriteRenderer s ? $" {Text(s.size.x)}x{Text(s.size.y)}" : ""));
                else if (value is GUIButton && !go.GetComponent<BoxCollider2D>().enabled || value is Button button && !button.interactable)
                    lines.Add(name + " = off");
            });
        }
        // Popups and shown parts each print on one line, followed by the labelled lines in visit
        // order.
        output.WriteLine("popups: " + string.Join(" ", open));
        output.WriteLine("shown: " + string.Join(" ", shown));
        foreach (var line in lines)
            output.WriteLine(line);
        if (Camera.main != null)
            output.WriteLine($"camera = {Text(Camera.main.transform.position.x)} {Text(Camera.main.transform.position.y)}");
        // Lists every active DisableSelf. BuildGame puts that script only on the tap-effect
        // prefab, so each hit is a live tap effect.
        foreach (var tap in Object.FindObjectsOfType<DisableSelf>())
            output.WriteLine($"tap effect at {Text(tap.transform.position.x)} {Text(tap.transform.position.y)}");
    }
}
