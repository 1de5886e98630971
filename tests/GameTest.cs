using MelonLoader;
using MelonLoader.Utils;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// Each test plays the stand-in game in a folder of its own, as a player would, command by command.
public abstract class GameTest
{
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "modsapp-" + Guid.NewGuid().ToString("N"));

    protected GameTest() => MelonEnvironment.GameRootDirectory = Dir;

    // Returns what the start logged.
    protected string Start(bool newInputOnly = false)
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { Game.Program.Start(Dir, newInputOnly); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    protected static string Run(params string[] commands) => string.Concat(commands.Select(Game.Program.Run));

    protected static MelonPreferences_Entry Entry(string id) => MelonPreferences.Categories.SelectMany(c => c.Entries).First(e => e.Identifier == id);

    protected string Mod(string file) => Path.Combine(Dir, "Mods", file);

    protected string Saved => File.ReadAllText(Path.Combine(Dir, "UserData", "MelonPreferences.cfg"));
}
