/*
 * Tests the Prefs helpers that sort, step, cycle, display and parse preference entries. It also
 * covers Typing, which turns one frame of key presses into text, and InputUtil, which reads keys
 * and mouse buttons. Each test builds throwaway entries with New. Input.Press, Release and
 * EndFrame drive each simulated frame.
 */
using MelonLoader;
using ModManager;
using UnityEngine;
using ZenroLix;

namespace Tests;

public enum Shade { Light, Dark }

public class RuleTests : GameTest
{
    /// <summary>
    /// Each entry is keyed by a fresh GUID in "N" format, so every call creates a separate entry
    /// and the tests never share state.
    /// </summary>
    static MelonPreferences_Entry New<T>(T value) => MelonPreferences.CreateCategory("Rules").CreateEntry(Guid.NewGuid().ToString("N"), value);

    [Fact]
    public void KindOfFollowsTheValueType()
    {
        // int and long both count as Whole, float and double both count as Number, and an int
        // array falls through to Other. Select keeps the order, so each kind lines up with its
        // entry.
        Assert.Equal(
            new[] { Prefs.Kind.Bool, Prefs.Kind.Whole, Prefs.Kind.Whole, Prefs.Kind.Number, Prefs.Kind.Number, Prefs.Kind.Text, Prefs.Kind.Key, Prefs.Kind.Choice, Prefs.Kind.Other },
            new[] { New(true), New(1), New(2L), New(1f), New(1.0), New("a"), New(KeyCode.A), New(Shade.Dark), New(new[] { 1 }) }.Select(Prefs.KindOf));
    }

    [Fact]
    public void CycleWrapsAndStepMovesBothNumberKinds()
    {
        var shade = New(Shade.Dark);
        // Stepping forward from Dark, the last member, wraps to Light, and stepping back from
        // Light wraps to Dark.
        Prefs.Cycle(shade, 1);
        Assert.Equal(Shade.Light, shade.BoxedValue);
        Prefs.Cycle(shade, -1);
        Assert.Equal(Shade.Dark, shade.BoxedValue);

        var whole = New((byte)1);
        // byte also steps as a whole number, so 1 stepped by -1 becomes 0.
        Prefs.Step(whole, -1);
        Assert.Equal((byte)0, whole.BoxedValue);
        var number = New(0.1f);
        Prefs.Step(number, 1);
        Prefs.Step(number, 1);
        // Two steps up from 0.1f are checked through Show's text rather than the boxed float.
        Assert.Equal("0.3", Prefs.Show(number));
        var big = New(0.5);
        Prefs.Step(big, -1);
        // A double steps by the same tenth, so 0.5 goes down to 0.4.
        Assert.Equal(0.4, big.BoxedValue);
    }

    [Fact]
    public void SetFromTextRefusesWhatDoesNotParseOrFit()
    {
        var whole = New(5);
        // For an int entry, an empty string, a lone sign, a fraction and a value beyond int range
        // are all refused.
        foreach (var bad in new[] { "", "-", "1.5", "99999999999" }) Assert.False(Prefs.SetFromText(whole, bad));
        Assert.False(Prefs.SetFromText(New(2u), "-1"));
        Assert.False(Prefs.SetFromText(New(1f), "1.2.3"));
        // None of the refusals changed the entry.
        Assert.Equal(5, whole.BoxedValue);
        Assert.True(Prefs.SetFromText(whole, "-12"));
        Assert.Equal(-12, whole.BoxedValue);
    }

    [Fact]
    public void TypingReadsShiftKeypadAndSpecialKeys()
    {
        // Presses the keys, reads that frame's text, then releases the keys and ends the frame, so
        // the next call starts with nothing held.
        string Frame(bool shift, params KeyCode[] keys)
        {
            foreach (var k in keys) Input.Press(k);
            var typed = Typing.ThisFrame(shift);
            foreach (var k in keys) Input.Release(k);
            Input.EndFrame();
            return typed;
        }
        Assert.Equal("Q7", Frame(true, KeyCode.Q, KeyCode.Keypad7));
        Assert.Equal("q0", Frame(false, KeyCode.Q, KeyCode.Alpha0));
        // Backspace comes out as \b and KeypadEnter as \n.
        Assert.Equal("-.,\b\n", Frame(false, KeyCode.KeypadMinus, KeyCode.Period, KeyCode.Comma, KeyCode.Backspace, KeyCode.KeypadEnter));
        // The space comes before the newline even though Return was pressed first, so the output
        // order does not follow the press order.
        Assert.Equal(" \n", Frame(false, KeyCode.Return, KeyCode.Space));
    }

    [Fact]
    public void InputUtilFallsBackToTheInputSystemWhenLegacyInputThrows()
    {
        // The finally block clears this flag and releases the keys, so later tests run with legacy
        // input again.
        Input.NewInputOnly = true;
        try
        {
            Input.Press(KeyCode.Keypad5);
            Input.Press(KeyCode.Alpha1);
            Input.Press(KeyCode.Mouse1);
            Assert.True(InputUtil.RawDown(KeyCode.Keypad5) && InputUtil.RawHeld(KeyCode.Alpha1));
            Assert.True(InputUtil.MouseDown(1) && InputUtil.MouseHeld(1) && !InputUtil.MouseDown(0));
            // While Suppressed is set, Down and Held report nothing. Clearing it makes them see
            // the same press again.
            InputUtil.Suppressed = true;
            Assert.False(InputUtil.Down(KeyCode.Keypad5) || InputUtil.Held(KeyCode.Alpha1));
            InputUtil.Suppressed = false;
            Assert.True(InputUtil.Down(KeyCode.Keypad5));
            // Once the frame ends, the key no longer counts as newly down, but Alpha1 still counts
            // as held.
            Input.EndFrame();
            Assert.False(InputUtil.RawDown(KeyCode.Keypad5));
            Assert.True(InputUtil.Held(KeyCode.Alpha1));
        }
        finally
        {
            foreach (var k in new[] { KeyCode.Keypad5, KeyCode.Alpha1, KeyCode.Mouse1 }) Input.Release(k);
            Input.NewInputOnly = false;
        }
        // Parse ignores surrounding spaces and letter case, and returns the fallback for unknown
        // text or null.
        Assert.Equal((KeyCode.F5, KeyCode.Tab, KeyCode.Tab), (InputUtil.Parse(" f5 ", KeyCode.Tab), InputUtil.Parse("nope", KeyCode.Tab), InputUtil.Parse(null!, KeyCode.Tab)));
    }
}
