/*
 * Drives the sample mod's settings page with scripted commands such as open, click, type, key,
 * close and screen. Each test checks the rendered rows and the Saved text. Every test first goes
 * through OpenSample.
 */
using Il2CppScheduleOne;
using ModManager;
using UnityEngine;
using ZenroLix;

namespace Tests;

public class SettingsTests : GameTest
{
    /// <summary>
    /// Starts the game, optionally with only the new input system, and opens the settings page.
    /// </summary>
    string OpenSample(bool newInputOnly = false)
    {
        Start(newInputOnly);
        return Run("open", "click Settings 2");
    }

    [Fact]
    public void ABoolButtonFlipsAndSaves()
    {
        OpenSample();
        Assert.Contains("Enabled / Turns the sample on or off.  [OFF]", Run("click ON", "screen"));
        Assert.Contains("Enabled = false", Saved);
    }

    [Fact]
    public void AnEnumButtonCyclesThroughItsNames()
    {
        OpenSample();
        // Each click moves Difficulty to the next name: Normal goes to Hard, then Hard wraps to
        // Easy.
        Assert.Contains("Difficulty  [Hard]", Run("click Normal", "screen"));
        Assert.Contains("Difficulty  [Easy]", Run("click Hard", "screen"));
    }

    [Fact]
    public void PlusAndMinusStepWholeAndDecimalNumbers()
    {
        OpenSample();
        // Count goes from 3 up to 4. The second "-" button belongs to Speed, and two clicks take
        // it from 1.5 to 1.3.
        var page = Run("click +", "click - 2", "click - 2", "screen");
        Assert.Contains("Count  [+]  [4]  [-]", page);
        Assert.Contains("Speed  [+]  [1.3]  [-]", page);
        Assert.Contains("Count = 4", Saved);
    }

    [Fact]
    public void TypedValuesSaveOnEnterAndBadOnesAreRefused()
    {
        OpenSample();
        // The edit field starts empty, so typing 257 and pressing Backspace leaves 25. Escape then
        // throws away the typed 9.
        Assert.Contains("Count  [+]  [25]  [-]", Run("click 3", "type 257", "key Backspace", "key Return", "screen"));
        Assert.Contains("Count  [+]  [25]  [-]", Run("click 25", "type 9", "key Escape", "screen"));
        // With the field empty, Backspace leaves nothing, so Enter is refused and Speed keeps 1.5.
        var refused = Run("click 1.5", "key Backspace", "key Return", "screen");
        Assert.Contains("That isn't a valid value, so it wasn't changed.", refused);
        Assert.Contains("Speed  [+]  [1.5]  [-]", refused);
        // A comma is accepted as the decimal separator.
        Assert.Contains("Speed  [+]  [2.5]  [-]", Run("click 1.5", "type 2,5", "key Return", "screen"));
        Assert.Contains("Greeting  [Hi there]", Run("click Hello", "type Hi there", "key Return", "screen"));
        Assert.Contains("Greeting = \"Hi there\"", Saved);
    }

    [Fact]
    public void AKeyBindsToTheNextKeyPressed()
    {
        OpenSample();
        Assert.Contains("Hotkey  [Press a key...]", Run("click F5", "screen"));
        Assert.Contains("Hotkey  [F9]", Run("key F9", "screen"));
        // Escape while the page waits for a key keeps the old binding.
        Assert.Contains("Hotkey  [F9]", Run("click F9", "key Escape", "screen"));
        Assert.Contains("Hotkey = \"F9\"", Saved);
    }

    [Fact]
    public void ResetAllAsksThenRestoresTheDefaults()
    {
        OpenSample();
        // Reset all asks first, and Cancel leaves Count at 4. Confirming resets the two changed
        // settings, Count and Enabled, and a second reset finds nothing to change.
        Assert.Contains("Reset Sample Mod?", Run("click +", "click ON", "click Reset all", "screen"));
        Assert.Contains("Count  [+]  [4]  [-]", Run("click Cancel", "screen"));
        var reset = Run("click Reset all", "click Do it", "screen");
        Assert.Contains("Reset 2 settings to default.", reset);
        Assert.Contains("Count  [+]  [3]  [-]", reset);
        Assert.Contains("Everything was already at its default.", Run("click Reset all", "click Do it", "screen"));
    }

    [Fact]
    public void ClosingTheAppDropsAnEditAndRowsFollowOutsideChanges()
    {
        OpenSample();
        Run("click 3");
        // While a value is being edited, input is suppressed and the game sees typing. Closing the
        // app clears both and drops the typed 9.
        Assert.True(InputUtil.Suppressed && GameInput.IsTyping);
        Run("type 9", "close");
        Assert.False(InputUtil.Suppressed || GameInput.IsTyping);
        Assert.Equal(3, Entry("Count").BoxedValue);

        // A change made outside the page shows up after reopening and waiting one frame.
        Entry("Count").BoxedValue = 7;
        Assert.Contains("Count  [+]  [7]  [-]", Run("open", "wait 1", "screen"));
    }

    [Fact]
    public void KeysStillReadInAGameBuiltForTheNewInputSystemOnly()
    {
        OpenSample(newInputOnly: true);
        Assert.Contains("Greeting  [Hey 2]", Run("click Hello", "type Hey 2", "key Return", "screen"));
        Assert.Contains("Hotkey  [F9]", Run("click F5", "key F9", "screen"));
        Assert.Contains("Hotkey  [LeftControl]", Run("click F9", "key LeftControl", "screen"));
    }
}
