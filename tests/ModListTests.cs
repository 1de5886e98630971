using MelonLoader;
using ModManager;
using S1API.PhoneApp;
using UnityEngine.UI;

namespace Tests;

public class ModListTests : GameTest
{
    [Fact]
    public void StartRegistersTheModFromItsAttributeAndPutsItsAppOnThePhone()
    {
        var log = Start();
        var core = MelonMod.RegisteredMelons.OfType<Core>().Single();
        Assert.Equal(("Mod Settings", "EldeLio"), (core.Info.Name, core.Info.Author));
        Assert.Contains("[Mod Settings] Mod Settings loaded. Open the Mods app on your phone.", log);
        var icon = Phone.Home.transform.GetChild(0).GetComponent<Image>().sprite!.texture;
        var px = icon.GetPixels32();
        Assert.Equal((128, 128), (icon.width, icon.height));
        // Index 0 is a corner pixel, and 64 * 128 + 64 = 8256 is row 64, column 64, the middle of
        // the 128 × 128 icon, so the corner is transparent and the middle opaque.
        Assert.Equal((0, 255), (px[0].a, px[64 * 128 + 64].a));
        // Program.Screen walks the home panel down to each icon's Label text, so with a single app
        // the home screen is just that app's label.
        Assert.Equal("Mods", Run("screen").Trim());
        Assert.Contains("MOD SETTINGS", Run("open", "screen"));
    }

    [Fact]
    public void TheListShowsEachModAndSettingsGroup()
    {
        Start();
        var screen = Run("open", "screen");
        // The three are ModManager.dll, S1API.dll and SampleMod.dll, which Program.Start copies
        // into a new Mods folder.
        Assert.Contains("3 mods running. Open one to change its settings.", screen);
        Assert.Contains("Sample Mod  v1.2.0  by stand-in / 8 settings  [Settings]", screen);
        Assert.Contains("S1API  v1.0.0  by stand-in / No settings  [Open]", screen);
        Assert.Contains("Phone  settings group / 2 settings  [Settings]", screen);

        Run("click Settings 2");
        // Emptying the mod and category lists while a page is open shows that going back rebuilds
        // the list from them, here with nothing left.
        MelonMod.RegisteredMelons.Clear();
        MelonPreferences.Categories.Clear();
        Assert.Contains("No mods found.", Run("click < Back", "screen"));
    }

    [Fact]
    public void AModsPageShowsItsSettingsUnderACategoryHeading()
    {
        Start();
        // Settings 2 is Sample Mod's button; the plain "click Settings" further down opens the
        // Phone group, whose button comes first.
        var page = Run("open", "click Settings 2", "screen");
        Assert.StartsWith("Sample Mod\nv1.2.0 by stand-in.  Changes save right away.", page);
        Assert.Contains("General\nEnabled / Turns the sample on or off.  [ON]\nCount  [+]  [3]  [-]", page);
        Assert.Contains("Tags  red, blue\nExtras\nShadows  [OFF]\n[Reset all]  [Turn off]", page);
        Assert.DoesNotContain("Secret", page);

        Assert.Contains("This mod doesn't have any settings to change.", Run("click < Back", "click Open 2", "screen"));
        var group = Run("click < Back", "click Settings", "screen");
        Assert.StartsWith("Phone\nChanges save right away.", group);
        Assert.Contains("Ring volume  [+]  [0.8]  [-]", group);
        // Phone is a category with no file in Mods/, so its page offers no Turn off.
        Assert.DoesNotContain("Turn off", group);
        Assert.Contains("MOD SETTINGS", Run("click < Back", "screen"));
    }

    [Fact]
    public void TurningAModOffRenamesItsFileUntilItIsTurnedBackOn()
    {
        Start();
        // Open 2 reaches S1API, which other mods build on, so its Turn off warns first.
        Assert.Contains("Other mods need this one to work.", Run("open", "click Open 2", "click Turn off", "screen"));
        Run("click Cancel", "click < Back", "click Settings 2", "click Turn off");
        Assert.DoesNotContain("Other mods need this one", Run("screen"));
        var cancelled = Run("click Cancel", "screen");
        Assert.DoesNotContain("[Do it]", cancelled);
        Assert.True(File.Exists(Mod("SampleMod.dll")));

        var off = Run("click Turn off", "click Do it", "screen");
        Assert.Contains("Sample Mod will be off next time you start the game.", off);
        Assert.Contains("[Turn back on]", off);
        // Turning off renames the file with a .disabled suffix, and Turn back on renames it back.
        Assert.True(File.Exists(Mod("SampleMod.dll.disabled")));
        Assert.Contains("[Turn off]", Run("click Turn back on", "screen"));
        Assert.True(File.Exists(Mod("SampleMod.dll")));
    }

    [Fact]
    public void ATurnedOffModIsNotLoadedNextTimeAndCanBeTurnedOn()
    {
        Start();
        Run("open", "click Settings 2", "click Turn off", "click Do it");
        // Program.Start copies mods only into a missing Mods folder and loads only files matching
        // *.dll, so SampleMod.dll.disabled stays on disk and is not loaded.
        Start();
        Assert.DoesNotContain(MelonMod.RegisteredMelons, m => m.Info.Name == "Sample Mod");
        var list = Run("open", "screen");
        Assert.Contains("2 mods running, 1 turned off.", list);
        // Not loaded, the mod has no MelonInfo to read, so its row shows the file name without
        // .dll.disabled.
        Assert.Contains("SampleMod / Turned off. Turn it on and restart the game.  [Turn on]", list);

        Assert.Contains("SampleMod will be on next time you start the game.", Run("click Turn on", "screen"));
        Assert.True(File.Exists(Mod("SampleMod.dll")));
    }

    [Fact]
    public void ScanMatchesCategoriesToModsAndTellsLibraries()
    {
        Start();
        // The manager's assembly is ModManager; this category's identifier differs from it only by
        // an underscore.
        MelonPreferences.CreateCategory("Mod_Manager");
        var mods = Prefs.Scan();
        var sample = mods.Single(m => m.Name == "Sample Mod");
        Assert.Equal(new[] { "SampleMod", "SampleMod_Extras" }, sample.Categories.Select(c => c.Identifier));
        // By the assembly's name, ignoring punctuation.
        Assert.Equal("Mod_Manager", mods.Single(m => m.Name == "Mod Settings").Categories.Single().Identifier);
        var group = mods.Single(m => m.Name == "Phone");
        // A category that no mod owns has no Melon and shows "settings" in place of an author.
        Assert.Equal((null, "settings"), (group.Melon, group.Author));
        Assert.Equal((true, false), (mods.Single(m => m.Name == "S1API").IsLibrary, sample.IsLibrary));
        Assert.Equal((true, false), (sample.CanTurnOff, mods.Single(m => m.Name == "Mod Settings").CanTurnOff));
    }

    [Fact]
    public void ARenameThatFailsComesBackAsTheMessage()
    {
        Start();
        var mods = Prefs.Scan();
        // With the file gone the rename fails, and the error comes back as a coloured rich-text
        // message rather than being thrown.
        File.Delete(Mod("SampleMod.dll"));
        Assert.StartsWith("<color=#ff9a7a>Couldn't turn Sample Mod off:", Prefs.SetOffNextLaunch(mods.Single(m => m.Name == "Sample Mod"), true));
        Assert.Equal("Phone isn't a file in the Mods folder.", Prefs.SetOffNextLaunch(mods.Single(m => m.Name == "Phone"), true));
    }
}
