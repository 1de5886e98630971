using System.Collections.Generic;
using System.Linq;
using MelonLoader;

namespace ModManager;

/// <summary>
/// One row of the Mods app: a loaded mod, a turned-off mod file, or a group of settings that
/// belongs to no mod.
/// </summary>
public sealed class ModInfo
{
    public string Name { get; init; } = "";
    public string Version { get; init; } = "";
    public string Author { get; init; } = "";
    public MelonMod? Melon { get; init; }
    public List<MelonPreferences_Category> Categories { get; init; } = new();
    // The mod's .dll in the Mods folder, whether or not it is there now.
    public string? File { get; init; }
    public bool NotLoaded { get; init; }
    public bool CanTurnOff { get; init; }
    public bool IsLibrary { get; init; }

    public int SettingCount => Categories.Sum(c => c.Entries.Count(e => e != null && !e.IsHidden));
    // Read from the files each time, so it follows a turn off or on at once.
    public bool OffNextLaunch => File != null && !System.IO.File.Exists(File) && System.IO.File.Exists(File + Prefs.OffSuffix);
}
