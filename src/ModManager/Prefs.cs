using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;

namespace ModManager;

/// <summary>
/// Reads the installed mods and their MelonPreferences, and changes them for the Mods app.
/// Every change is saved at once.
/// </summary>
public static class Prefs
{
    public enum Kind { Bool, Whole, Number, Text, Choice, Key, Other }

    // MelonLoader skips a file with this added to its name.
    public const string OffSuffix = ".disabled";

    // ==== The mods ====

    public static List<ModInfo> Scan()
    {
        var mods = new List<ModInfo>();
        var unclaimed = MelonPreferences.Categories.ToList();
        foreach (var melon in MelonMod.RegisteredMelons)
        {
            var asm = melon.MelonAssembly.Assembly;
            // A category belongs to the mod when its identifier starts with the mod's or its
            // assembly's name, ignoring case, spaces and punctuation.
            var names = new[] { Plain(melon.Info.Name), Plain(asm.GetName().Name) }.Where(n => n.Length > 0).ToList();
            var mine = unclaimed.Where(c => names.Any(Plain(c.Identifier).StartsWith)).ToList();
            unclaimed.RemoveAll(mine.Contains);
            var file = melon.MelonAssembly.Location;
            var inMods = string.Equals(Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetFullPath(MelonEnvironment.ModsDirectory), StringComparison.OrdinalIgnoreCase);
            mods.Add(new ModInfo
            {
                Name = melon.Info.Name, Version = melon.Info.Version, Author = melon.Info.Author,
                Melon = melon, Categories = mine, File = inMods ? file : null,
                // This mod stays on: it is what turns the others back on.
                CanTurnOff = inMods && asm != typeof(Prefs).Assembly,
                IsLibrary = MelonMod.RegisteredMelons.Any(o => o.MelonAssembly.Assembly != asm
                    && o.MelonAssembly.Assembly.GetReferencedAssemblies().Any(r => r.Name == asm.GetName().Name)),
            });
        }

        if (Directory.Exists(MelonEnvironment.ModsDirectory))
            foreach (var off in Directory.GetFiles(MelonEnvironment.ModsDirectory, "*.dll" + OffSuffix))
            {
                var file = off[..^OffSuffix.Length];
                if (!mods.Any(m => string.Equals(m.File, file, StringComparison.OrdinalIgnoreCase)))
                    mods.Add(new ModInfo { Name = Path.GetFileNameWithoutExtension(file), File = file, NotLoaded = true });
            }

        foreach (var c in unclaimed)
            mods.Add(new ModInfo { Name = string.IsNullOrWhiteSpace(c.DisplayName) ? c.Identifier : c.DisplayName, Author = "settings", Categories = { c } });

        return mods.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    static string Plain(string? s) => new string((s ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

    /// <summary>
    /// Renames the mod's file so MelonLoader skips it, or back. The mod keeps running until the
    /// game quits. Returns the line the app shows.
    /// </summary>
    public static string SetOffNextLaunch(ModInfo m, bool off)
    {
        if (m.File == null) return $"{m.Name} isn't a file in the Mods folder.";
        try
        {
            if (off) File.Move(m.File, m.File + OffSuffix);
            else File.Move(m.File + OffSuffix, m.File);
            return $"{m.Name} will be {(off ? "off" : "on")} next time you start the game.";
        }
        catch (Exception e) { return $"<color=#ff9a7a>Couldn't turn {m.Name} {(off ? "off" : "on")}: {e.Message}</color>"; }
    }

    // ==== One setting ====

    public static Kind KindOf(MelonPreferences_Entry e)
    {
        var t = e.GetReflectedType();
        if (t == typeof(KeyCode)) return Kind.Key;
        if (t.IsEnum) return Kind.Choice;
        return Type.GetTypeCode(t) switch
        {
            TypeCode.Boolean => Kind.Bool,
            >= TypeCode.SByte and <= TypeCode.UInt64 => Kind.Whole,
            TypeCode.Single or TypeCode.Double => Kind.Number,
            TypeCode.String => Kind.Text,
            _ => Kind.Other,
        };
    }

    // Floats print as their shortest round-trip form, so 0.1 steps show as 0.3.
    public static string Show(MelonPreferences_Entry e) => e.BoxedValue switch
    {
        null => "",
        string s => s,
        IEnumerable list => string.Join(", ", list.Cast<object>()),
        var v => Convert.ToString(v, CultureInfo.InvariantCulture) ?? "",
    };

    public static void Toggle(MelonPreferences_Entry e) => Set(e, !(bool)e.BoxedValue);

    public static void Cycle(MelonPreferences_Entry e, int dir)
    {
        var values = Enum.GetValues(e.GetReflectedType());
        var i = Array.IndexOf(values, e.BoxedValue) + dir;
        Set(e, values.GetValue((i % values.Length + values.Length) % values.Length)!);
    }

    // One for a whole number, a tenth for a decimal; decimal arithmetic keeps float noise out.
    public static void Step(MelonPreferences_Entry e, int dir) => Set(e, e.BoxedValue switch
    {
        float f => (float)((decimal)f + dir * 0.1m),
        double d => (double)((decimal)d + dir * 0.1m),
        var v => Convert.ChangeType(Convert.ToDecimal(v) + dir, e.GetReflectedType()),
    });

    /// <summary>
    /// Parses what was typed for the entry's type; a comma counts as the decimal point. False,
    /// with the value left as it was, when it doesn't parse or fit.
    /// </summary>
    public static bool SetFromText(MelonPreferences_Entry e, string text)
    {
        try
        {
            Set(e, KindOf(e) == Kind.Text ? text : Convert.ChangeType(text.Replace(',', '.'), e.GetReflectedType(), CultureInfo.InvariantCulture));
            return true;
        }
        catch (Exception ex) when (ex is FormatException or OverflowException or InvalidCastException) { return false; }
    }

    public static void SetKey(MelonPreferences_Entry e, KeyCode key) => Set(e, key);

    /// <summary>Puts each shown setting of the mod back to its default; returns how many changed.</summary>
    public static int ResetAll(ModInfo m)
    {
        int changed = 0;
        foreach (var e in m.Categories.SelectMany(c => c.Entries).Where(e => e != null && !e.IsHidden))
        {
            var before = e.BoxedValue;
            e.ResetToDefault();
            if (!Equals(before, e.BoxedValue)) changed++;
        }
        MelonPreferences.Save();
        return changed;
    }

    static void Set(MelonPreferences_Entry e, object value)
    {
        e.BoxedValue = value;
        MelonPreferences.Save();
    }
}
