// A sample mod for the stand-in game, with a setting of every kind the Mods app handles, in two categories.
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(SampleMod.Sample), "Sample Mod", "1.2.0", "stand-in")]

namespace SampleMod;

public enum Difficulty { Easy, Normal, Hard }

public sealed class Sample : MelonMod
{
    public override void OnInitializeMelon()
    {
        var general = MelonPreferences.CreateCategory("SampleMod", "General");
        general.CreateEntry("Enabled", true, "Enabled", "Turns the sample on or off.");
        general.CreateEntry("Count", 3, "Count");
        general.CreateEntry("Speed", 1.5f, "Speed");
        general.CreateEntry("Greeting", "Hello", "Greeting");
        general.CreateEntry("Difficulty", Difficulty.Normal, "Difficulty");
        general.CreateEntry("Hotkey", KeyCode.F5, "Hotkey");
        general.CreateEntry("Tags", new List<string> { "red", "blue" }, "Tags");
        general.CreateEntry("Secret", 42, is_hidden: true);
        MelonPreferences.CreateCategory("SampleMod_Extras", "Extras").CreateEntry("Shadows", false, "Shadows");
    }
}
