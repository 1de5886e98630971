// Stand-in for the game and MelonLoader's host: installs and loads the mods, builds the phone, runs frames and takes commands from standard input.
using System.Text;
using System.Text.RegularExpressions;
using MelonLoader;
using MelonLoader.Utils;
using S1API.PhoneApp;
using UnityEngine;
using UnityEngine.UI;

namespace Game;

public static class Program
{
    static readonly string[] Installed = { "ModManager.dll", "S1API.dll", "SampleMod.dll" };

    // dotnet run --project stubs/Game -- DIR [--new-input]
    public static void Main(string[] args)
    {
        Start(args.FirstOrDefault(a => !a.StartsWith("--")) ?? "game", args.Contains("--new-input"));
        for (string? line; (line = Console.ReadLine()) != null && line.Trim() != "quit";) Console.Write(Run(line));
        MelonPreferences.Save();
    }

    // A new folder gets the mods as files in Mods/; every start loads the .dll files there.
    public static void Start(string dir, bool newInputOnly)
    {
        MelonEnvironment.GameRootDirectory = Path.GetFullPath(dir);
        Input.NewInputOnly = newInputOnly;
        if (!Directory.Exists(MelonEnvironment.ModsDirectory))
        {
            Directory.CreateDirectory(MelonEnvironment.ModsDirectory);
            // Copies the mods in on the first start of a folder; MelonLoader only loads what the
            // user has put in Mods/.
            foreach (var f in Installed) File.Copy(Path.Combine(AppContext.BaseDirectory, f), Path.Combine(MelonEnvironment.ModsDirectory, f));
        }
        MelonPreferences.Load();
        // The game's own settings: a category that belongs to no mod.
        var phone = MelonPreferences.CreateCategory("Phone", "Phone");
        phone.CreateEntry("Volume", 0.8f, "Ring volume");
        phone.CreateEntry("Vibrate", true, "Vibrate");
        MelonPreferences.Save();
        MelonMod.RegisteredMelons.Clear();
        foreach (var f in Directory.GetFiles(MelonEnvironment.ModsDirectory, "*.dll").OrderBy(f => f)) MelonAssembly.LoadMelonAssembly(f);
        MelonMod.RegisteredMelons.ForEach(m => m.OnInitializeMelon());
        Phone.Build();
        Frames(3);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Time.frameCount++;
            // Each frame adds a fixed sixtieth of a second; in Unity unscaledTime follows the real
            // clock.
            Time.unscaledTime += 1f / 60f;
            MelonMod.RegisteredMelons.ForEach(m => m.OnUpdate());
            Input.EndFrame();
        }
    }

    // Runs one command, then a few frames; returns what it prints.
    public static string Run(string line)
    {
        var words = line.Trim().Split(' ', 2);
        var arg = words.Length > 1 ? words[1] : "";
        var output = "";
        switch (words[0])
        {
            case "open": Phone.Open(Phone.Apps[0]); break;
            case "close": Phone.Close(); break;
            case "screen": output = Screen(); break;
            case "click": output = Click(arg); break;
            case "key": Press(Enum.Parse<KeyCode>(arg, true)); break;
            case "type": foreach (var c in arg) Type(c); break;
            case "wait": Frames((int)(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) * 60)); break;
            case "": break;
            default: output = $"unknown command: {words[0]}\n"; break;
        }
        Frames(3);
        return output;
    }

    static void Press(KeyCode key, bool shift = false)
    {
        if (shift) Input.Press(KeyCode.LeftShift);
        Input.Press(key);
        Frames(1);
        Input.Release(key);
        Input.Release(KeyCode.LeftShift);
    }

    static void Type(char c)
    {
        var key = char.IsLetter(c) ? KeyCode.A + (char.ToLowerInvariant(c) - 'a')
            : char.IsDigit(c) ? KeyCode.Alpha0 + (c - '0')
            : c switch { ' ' => KeyCode.Space, '-' => KeyCode.Minus, '.' => KeyCode.Period, ',' => KeyCode.Comma, _ => KeyCode.None };
        if (key != KeyCode.None) Press(key, char.IsUpper(c));
    }

    // ==== What the phone shows ====

    static string Plain(string text) => Regex.Replace(text, "<.*?>", "").Replace("\n", " / ");

    static string Label(GameObject button) => Plain(button.transform.GetChild(0).GetComponent<Text>()?.text ?? "");

    static IEnumerable<Transform> Shown(Transform t)
    {
        if (!t.gameObject.activeSelf) yield break;
        yield return t;
        for (int i = 0; i < t.childCount; i++)
            foreach (var c in Shown(t.GetChild(i))) yield return c;
    }

    // A button shows as [label]; a list row shows as one line of its text and buttons.
    static string Describe(Transform t)
    {
        if (t.GetComponent<Button>() != null) return $"[{Label(t.gameObject)}]";
        var parts = new List<string> { Plain(t.GetComponent<Text>()?.text ?? "") };
        for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) parts.Add(Describe(t.GetChild(i)));
        return string.Join("  ", parts.Where(p => p.Length > 0));
    }

    static string Screen()
    {
        var sb = new StringBuilder();
        void Walk(Transform t)
        {
            if (!t.gameObject.activeSelf) return;
            if (t.GetComponent<Button>() != null || t.GetComponent<LayoutElement>() != null || t.GetComponent<Text>() != null) { sb.AppendLine(Describe(t)); return; }
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i));
        }
        Walk(Phone.Screen.transform);
        return sb.ToString();
    }

    // click LABEL [N]: the Nth shown button with that label.
    static string Click(string arg)
    {
        var m = Regex.Match(arg, @"^(.+?)(?: (\d+))?$");
        var label = m.Groups[1].Value;
        var n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1;
        var button = Shown(Phone.Screen.transform).Select(t => t.GetComponent<Button>()).Where(b => b != null && Label(b.gameObject) == label).Skip(n - 1).FirstOrDefault();
        if (button == null) return $"no button \"{label}\"\n";
        button.onClick.Invoke();
        return "";
    }
}
