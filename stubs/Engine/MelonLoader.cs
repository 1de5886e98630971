// Stand-in for MelonLoader: mods registered from their MelonInfo, the console logger, and preferences saved to UserData/MelonPreferences.cfg.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using MelonLoader.Utils;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author) { SystemType = type; Name = name; Version = version; Author = author; }
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public sealed class MelonAssembly
    {
        public Assembly Assembly { get; private init; } = null!;
        public string Location { get; private init; } = "";

        // Loads a mod's file and registers the mod its MelonInfo names, as MelonLoader does.
        public static MelonAssembly LoadMelonAssembly(string path)
        {
            var melonAssembly = new MelonAssembly { Assembly = Assembly.LoadFrom(path), Location = Path.GetFullPath(path) };
            var info = melonAssembly.Assembly.GetCustomAttribute<MelonInfoAttribute>();
            if (info == null) return melonAssembly;
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
            mod.Info = info;
            mod.MelonAssembly = melonAssembly;
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            MelonMod.RegisteredMelons.Add(mod);
            return melonAssembly;
        }
    }

    public abstract class MelonMod
    {
        public static List<MelonMod> RegisteredMelons { get; } = new();
        public MelonInfoAttribute Info { get; internal set; } = null!;
        public MelonAssembly MelonAssembly { get; internal set; } = null!;
        public MelonLogger.Instance LoggerInstance { get; internal set; } = null!;
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
    }

    public static class MelonLogger
    {
        public sealed class Instance
        {
            readonly string _name;
            public Instance(string name) => _name = name;
            /// <summary>
            /// Prints to the console only, with no timestamp; MelonLoader's logger also stamps each
            /// line with the time and writes it to its log file.
            /// </summary>
            public void Msg(string txt) => Console.WriteLine($"[{_name}] {txt}");
            public void Warning(string txt) => Console.WriteLine($"[{_name}] [WARNING] {txt}");
        }
    }

    public static class MelonPreferences
    {
        static readonly JsonSerializerOptions Json = new() { Converters = { new JsonStringEnumConverter() } };
        // Every category of the file, those no loaded mod created included, as "entry = JSON value" lines.
        static Dictionary<string, Dictionary<string, string>> _file = new();
        static string FilePath => Path.Combine(MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");
        public static List<MelonPreferences_Category> Categories { get; } = new();

        /// <summary>
        /// Reads [category] headings and "entry = JSON value" lines, a format of this stub's own;
        /// MelonLoader keeps MelonPreferences.cfg in TOML.
        /// </summary>
        public static void Load()
        {
            Categories.Clear();
            _file = new();
            Dictionary<string, string>? section = null;
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath).Select(l => l.Trim()))
                    if (line.StartsWith('[')) _file[line[1..^1]] = section = new();
                    else if (section != null && line.IndexOf(" = ") is var i and > 0) section[line[..i]] = line[(i + 3)..];
        }

        internal static object? Stored(string category, string entry, Type type)
        {
            try { return _file.TryGetValue(category, out var s) && s.TryGetValue(entry, out var v) ? JsonSerializer.Deserialize(v, type, Json) : null; }
            catch (JsonException) { return null; }
        }

        public static MelonPreferences_Category CreateCategory(string identifier, string? display_name = null)
        {
            var category = Categories.Find(c => c.Identifier == identifier);
            if (category == null) Categories.Add(category = new MelonPreferences_Category(identifier, display_name));
            return category;
        }

        public static void Save()
        {
            foreach (var c in Categories)
            {
                if (!_file.TryGetValue(c.Identifier, out var section)) _file[c.Identifier] = section = new();
                foreach (var e in c.Entries) section[e.Identifier] = JsonSerializer.Serialize(e.BoxedValue, e.GetReflectedType(), Json);
            }
            Directory.CreateDirectory(MelonEnvironment.UserDataDirectory);
            File.WriteAllLines(FilePath, _file.SelectMany(s => s.Value.Select(v => $"{v.Key} = {v.Value}").Prepend($"[{s.Key}]").Append("")));
        }
    }

    public sealed class MelonPreferences_Category
    {
        internal MelonPreferences_Category(string identifier, string? displayName) { Identifier = identifier; DisplayName = displayName; }
        public string Identifier { get; }
        public string? DisplayName { get; }
        public List<MelonPreferences_Entry> Entries { get; } = new();

        // A value saved earlier wins over the default.
        public MelonPreferences_Entry CreateEntry<T>(string identifier, T default_value, string? display_name = null, string? description = null, bool is_hidden = false)
        {
            var entry = new MelonPreferences_Entry(identifier, typeof(T), default_value!)
            {
                DisplayName = display_name, Description = description, IsHidden = is_hidden,
                BoxedValue = MelonPreferences.Stored(Identifier, identifier, typeof(T)) ?? default_value!,
            };
            Entries.Add(entry);
            return entry;
        }
    }

    public sealed class MelonPreferences_Entry
    {
        readonly Type _type;
        readonly object _default;
        internal MelonPreferences_Entry(string identifier, Type type, object defaultValue) { Identifier = identifier; _type = type; _default = defaultValue; }
        public string Identifier { get; }
        public string? DisplayName { get; init; }
        public string? Description { get; init; }
        public bool IsHidden { get; init; }
        public object BoxedValue { get; set; } = null!;
        public Type GetReflectedType() => _type;
        public void ResetToDefault() => BoxedValue = _default;
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>
        /// Settable here and starting at the current directory; MelonLoader fills it in from the
        /// game's own folder.
        /// </summary>
        public static string GameRootDirectory { get; set; } = Directory.GetCurrentDirectory();
        public static string ModsDirectory => Path.Combine(GameRootDirectory, "Mods");
        public static string UserDataDirectory => Path.Combine(GameRootDirectory, "UserData");
    }
}
