// The player: the program's start. It plays the Unity host's part: registers the game's scenes and the prefabs of
// its asset bundles (built in code, see Scenes/), loads _Preload, runs the loop and reads typed commands on stdin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DormeNoPlayer
{
    /// <summary>
    /// The console host: it loads the game, then runs one command for each line read from stdin
    /// until input ends or the engine quits.
    /// </summary>
    public static class Player
    {
        /// <summary>
        /// Maps each command word to its action, which gets the words after it. Start clears this
        /// map before the scene types' Register methods add their own commands to it.
        /// </summary>
        public static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>();

        public static void Main(string[] args)
        {
            // The first argument is the data path. Without one, the path is found by searching
            // upward from the executable.
            Start(args.Length > 0 ? args[0] : FindDataPath());
            // Prints the command list. This works only because Start has just filled Commands.
            Commands["help"](null);
            string line;
            // The loop ends on quit or at end of input, where ReadLine returns null.
            while (!Engine.Quitted && (line = Console.ReadLine()) != null)
            {
                // Blank lines and lines starting with "#" are skipped, so a command script can
                // hold comments.
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                // Each command is echoed, so its output can be told apart in a transcript.
                Console.WriteLine("> " + line);
                Run(line);
            }
            // Reaching the end of input without "quit" still shuts the engine down.
            if (!Engine.Quitted) Engine.Quit();
        }

        static string FindDataPath()
        {
            // Uses the first ancestor of the executable's folder that holds src/Game.csproj. If
            // none does, the relative "src" is used.
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(System.IO.Path.Combine(d.FullName, "src", "Game.csproj"))) return System.IO.Path.Combine(d.FullName, "src");
            return "src";
        }

        // Registers every scene and bundle (each static Register() in this assembly) and loads the first scene.
        public static void Start(string dataPath, string firstScene = "_Preload")
        {
            // Clears engine state from any earlier Start before anything is registered again.
            Engine.ResetAll();
            Engine.DataPath = dataPath;
            Commands.Clear();
            // Built-in commands must be added after the Clear and before the Register calls,
            // because those calls add more commands. The reverse order would drop them.
            AddCommands();
            // Every type except Player with a public static parameterless Register is invoked, in
            // the order GetTypes returns. A later registration of the same key wins.
            foreach (var t in typeof(Player).Assembly.GetTypes().Where(t => t != typeof(Player)))
                t.GetMethod("Register", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null)?.Invoke(null, null);
            UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
            // One frame runs after the load, before any command is read.
            Engine.Frame();
        }

        public static void Run(string line)
        {
            // Splits on spaces and drops empty words. The caller must pass a non-blank line, since
            // a[0] is read outside the try.
            var a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Names are matched case-sensitively. An unknown name prints a message and runs
            // nothing.
            if (!Commands.TryGetValue(a[0], out var cmd)) { Console.WriteLine("unknown command: " + a[0]); return; }
            // Bad or missing arguments and unfound objects throw here. They are reported, and the
            // loop goes on.
            try { cmd(a.Skip(1).ToArray()); }
            catch (Exception e) { Console.WriteLine("command failed: " + e.Message); }
        }

        // A named object: a path ("Parent/Child") or a name, active objects first.
        public static GameObject Find(string name)
        {
            // Active objects come first. "Scroll/Content" matches ".../Pages/Scroll/Content" but
            // not "XScroll/Content". The fallback compares bare names only, so an inactive object
            // can be found by name but never by path.
            var all = Engine.AllObjects;
            return all.FirstOrDefault(g => g.activeInHierarchy && Path(g).EndsWith(name) && (Path(g) == name || Path(g).EndsWith("/" + name)))
                ?? all.FirstOrDefault(g => g.name == name)
                ?? throw new Exception("no object named " + name);
        }

        /// <summary>
        /// Root-first path, e.g. "AlbumWindowNew_/Pages/Scroll".
        /// </summary>
        static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;

        /// <summary>
        /// Invariant culture, so "0.5" parses the same under any system locale.
        /// </summary>
        static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        static void AddCommands()
        {
            Commands["help"] = a => Console.WriteLine("commands: " + string.Join(" ", Commands.Keys.OrderBy(k => k).ToArray()));
            // Runs one frame when no count is given.
            Commands["frames"] = a => Engine.Frames(a.Length > 0 ? int.Parse(a[0]) : 1);
            Commands["wait"] = a => Engine.Advance(F(a[0]));
            Commands["pause"] = a => Engine.Pause(true);
            Commands["resume"] = a => Engine.Pause(false);
            Commands["quit"] = a => Engine.Quit();
            // With no argument, prints every root object and its subtree.
            Commands["tree"] = a => Tree(a.Length > 0 ? Find(a[0]).transform : null);
            Commands["show"] = a => Show(Find(a[0]));
            Commands["prefs"] = a => { foreach (var kv in PlayerPrefs.All) Console.WriteLine(kv.Key + " = " + kv.Value); };
            Commands["click"] = a => PointerInput.Click(Find(a[0]));
            Commands["press"] = a => PointerInput.Press(Find(a[0]));
            Commands["release"] = a => PointerInput.Release(Find(a[0]));
            // Arguments are: object, dx, dy, and an optional drop target.
            Commands["drag"] = a => PointerInput.Drag(Find(a[0]), new Vector2(F(a[1]), F(a[2])), a.Length > 3 ? Find(a[3]) : null);
            // Takes a KeyCode member name, matched case-sensitively.
            Commands["key"] = a => Input.TapKey((KeyCode)Enum.Parse(typeof(KeyCode), a[0]));
            Commands["load-scene"] = a => UnityEngine.SceneManagement.SceneManager.LoadScene(a[0]);
            Commands["alert-ok"] = a => AndroidDevice.PressAlertOk();
            // "allow" grants. "deny-always" denies and marks it permanent. Any other word denies
            // once.
            Commands["permission"] = a => UniAndroidPermission.Answer(a[0] == "allow", a[0] == "deny-always");
            // The value is the rest of the line rejoined with single spaces. Runs of spaces
            // collapse, because the split dropped empty words.
            Commands["prefs-set"] = a => PlayerPrefs.SetString(a[0], string.Join(" ", a.Skip(1).ToArray()));
            // Sends the message to the first object's scripts with the second object's Collider. A
            // missing receiver is not an error.
            Commands["trigger-enter"] = a => Find(a[0]).SendMessage("OnTriggerEnter", Find(a[1]).GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
            Commands["trigger-exit"] = a => Find(a[0]).SendMessage("OnTriggerExit", Find(a[1]).GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
        }

        static void Tree(Transform t, string indent = "")
        {
            if (t == null)
            {
                foreach (var g in Engine.AllObjects.Where(g => g.transform.parent == null)) Tree(g.transform);
                return;
            }
            // Uses activeSelf, so children of an inactive parent print without the mark.
            Console.WriteLine(indent + t.name + (t.gameObject.activeSelf ? "" : " (inactive)"));
            foreach (Transform c in t) Tree(c, indent + "  ");
        }

        static void Show(GameObject g)
        {
            // Uses activeInHierarchy here, unlike Tree.
            Console.WriteLine(Path(g) + (g.activeInHierarchy ? "" : " (inactive)") + " at " + g.transform.position);
            foreach (var c in g.GetComponents<Component>())
            {
                Console.WriteLine("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
                // Game scripts print every declared instance field, private included, walking base
                // types up to the engine's assembly. Delegate fields are skipped.
                for (var t = c.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) Console.WriteLine("    " + f.Name + " = " + Value(f.GetValue(c)));
                // Engine components print only public primitive or string fields and properties
                // declared on the type itself. Indexers are skipped.
                if (c.GetType().Assembly == typeof(Component).Assembly)
                    foreach (var m in c.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        var type = (m as PropertyInfo)?.PropertyType ?? (m as FieldInfo)?.FieldType;
                        if (type == null || !(type.IsPrimitive || type == typeof(string)) || (m is PropertyInfo ip && ip.GetIndexParameters().Length > 0)) continue;
                        Console.WriteLine("    " + m.Name + " = " + Value(m is PropertyInfo p ? p.GetValue(c, null) : ((FieldInfo)m).GetValue(c)));
                    }
            }
        }

        /// <summary>
        /// Unity objects print by name, and destroyed ones as "null" through their bool conversion.
        /// Collections other than strings print as their count, e.g. "[3]".
        /// </summary>
        static string Value(object v) => v is UnityEngine.Object o ? (o ? o.name : "null") : v is System.Collections.ICollection c && !(v is string) ? "[" + c.Count + "]" : v?.ToString() ?? "null";
    }
}
