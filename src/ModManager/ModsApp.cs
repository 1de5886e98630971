/*
 * Runs a phone app that lists installed mods and edits their preferences in place. Build creates
 * the panel, Back button and confirm overlay once, and ShowHome and ShowMod then rebuild the
 * scrolling rows on every page change. Each setting row adds a closure to _refreshers, which
 * repaints its value; Refresh runs these after every change, and Tick runs them once a second.
 * Only one value or key edit is open at a time: StartEdit suppresses game input, UpdateEdit reads
 * keys each frame, and EndEdit restores input and saves or drops the buffer. Tick must be called
 * every frame from outside, and it reaches the app through the static _instance that OnCreated
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelonLoader;
using S1API.PhoneApp;
using S1API.UI;
using S1API.Utils;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZenroLix;
using Object = UnityEngine.Object;

namespace ModManager;

/// <summary>
/// "Mods" app on the in-game phone: lists the installed mods, lets you change their
/// MelonPreferences settings, reset them, and turn a mod off or back on for the next launch.
/// </summary>
public sealed class ModsApp : PhoneApp
{
    protected override string AppName => "EldeLio_ModManager";
    protected override string AppTitle => "Mods";
    protected override string? IconLabel => "Mods";
    protected override string? IconFileName => "EldeLio_ModManager.png";
    /// <summary>
    /// The icon is drawn once and cached in a static field, so every instance shares the same
    /// sprite.
    /// </summary>
    protected override Sprite? IconSprite => _icon ??= MakeIcon();

    // ==== Palette ====

    static readonly Color Bg = new(0.08f, 0.07f, 0.06f);
    static readonly Color RowBg = new(0.14f, 0.12f, 0.10f);
    static readonly Color SubText = new(0.75f, 0.72f, 0.68f);
    /// <summary>
    /// OnCol and OffCol also colour the ON/OFF toggles, and the refreshers reapply them.
    /// </summary>
    static readonly Color OnCol = new(0.20f, 0.55f, 0.25f);
    static readonly Color OffCol = new(0.45f, 0.18f, 0.15f);
    static readonly Color ChoiceCol = new(0.18f, 0.35f, 0.60f);
    static readonly Color Amber = new(0.85f, 0.62f, 0.25f);
    static readonly Color Brown = new(0.42f, 0.27f, 0.13f);
    static readonly Color Box = new(0.05f, 0.045f, 0.04f);
    static readonly Color Grey = new(0.24f, 0.22f, 0.20f);

    // ==== State ====

    static ModsApp? _instance;
    static Sprite? _icon;
    /// <summary>
    /// Unscaled time at which Tick next runs the refreshers; it is static, like _instance.
    /// </summary>
    static float _nextRefresh;

    /// <summary>
    /// _sub shows the page line, and EndEdit overwrites it with the invalid-value warning.
    /// </summary>
    Text _title = null!, _sub = null!;
    RectTransform _list = null!;
    ScrollRect _scroll = null!;
    GameObject _back = null!;
    GameObject _confirm = null!;
    Text _confirmText = null!;
    /// <summary>
    /// Pending action for the confirm overlay's "Do it" button; Ask sets it and either button
    /// clears it.
    /// </summary>
    Action? _confirmYes;

    ModInfo? _page;                 // null = the list of mods, otherwise one mod's page
    /// <summary>
    /// Closures capture components on the current rows, so ClearList empties this list whenever
    /// those rows are destroyed.
    /// </summary>
    readonly List<Action> _refreshers = new();
    /// <summary>
    /// Result of the last Prefs.Scan, refreshed each time the home list is shown.
    /// </summary>
    List<ModInfo> _mods = new();
    string? _message;               // one line of "it worked / it didn't" on the next page

    // One value being typed or key being bound at a time.
    MelonPreferences_Entry? _edit;
    /// <summary>
    /// Text typed into the open edit; UpdateEdit caps it at 200 characters for text and 20 for
    /// numbers.
    /// </summary>
    readonly StringBuilder _buf = new();
    /// <summary>
    /// True when the open edit waits for a key to bind rather than for typed text.
    /// </summary>
    bool _editKey;
    /// <summary>
    /// Frame the edit opened on; UpdateEdit ignores input for the next two frames.
    /// </summary>
    int _editFrame;
    /// <summary>
    /// Frame the last edit ended on; starting at -100 lets the first StartEdit pass its three-frame
    /// guard.
    /// </summary>
    int _endFrame = -100;
    /// <summary>
    /// While true, the value is shown whole and bold as if selected, and the next character clears
    /// it.
    /// </summary>
    bool _fresh;
    Text? _editLabel;
    Image? _editImg;                 // the button an edit is going on, lit while it's open
    /// <summary>
    /// Original colour of the lit button, put back when the edit ends.
    /// </summary>
    Color _editImgCol;

    // Every keyboard key, without mouse buttons and joystick buttons, for key binding.
    static readonly KeyCode[] AllKeys = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>()
        .Where(k => k != KeyCode.None && !k.ToString().StartsWith("Mouse")
                    && !k.ToString().StartsWith("Joystick")).Distinct().ToArray();

    /// <summary>
    /// The static slot holds the most recently created instance, which Tick uses.
    /// </summary>
    protected override void OnCreated() { base.OnCreated(); _instance = this; }

    protected override void OnCreatedUI(GameObject container)
    {
        // A failure is logged, not thrown; if it happens before the list exists, _list stays null
        // and ShowHome and Tick return early.
        try { Build(container); }
        catch (Exception e)
        {
            // The inner try keeps a logging failure from escaping the UI callback.
            try { Core.Log.Warning($"Mods app: couldn't build its screen ({e.Message})."); } catch { }
        }
    }

    // ==== Screens ====

    void Build(GameObject container)
    {
        var panel = UIFactory.Panel("ModsPanel", container.transform, Bg);

        _title = UIFactory.Text("Title", "MOD SETTINGS", panel.transform, 26, TextAnchor.UpperCenter, FontStyle.Bold);
        _title.horizontalOverflow = HorizontalWrapMode.Wrap;
        // A width delta of -200 narrows the stretched title by 100 px on each side, away from the
        // Back button's corner.
        Top(_title.rectTransform, -8f, 40f, margin: 200f);

        _sub = UIFactory.Text("Sub", "", panel.transform, 14, TextAnchor.UpperCenter);
        _sub.horizontalOverflow = HorizontalWrapMode.Wrap; _sub.supportRichText = true; _sub.color = SubText;
        Top(_sub.rectTransform, -46f, 26f, margin: 20f);

        _list = UIFactory.ScrollableVerticalList("ModsList", panel.transform, out _scroll);
        // Zeroes the content's width delta and keeps its height.
        _list.sizeDelta = new Vector2(0, _list.sizeDelta.y);
        // Leave the right edge clear for the scroll bar.
        var listRt = _scroll.GetComponent<RectTransform>();
        // The insets leave 10 px at the left and bottom, 44 px at the right for the 30 px scroll
        // bar, and 76 px at the top under the title and sub line.
        if (listRt != null) { listRt.anchorMin = new(0f, 0f); listRt.anchorMax = new(1f, 1f); listRt.offsetMin = new(10f, 10f); listRt.offsetMax = new(-44f, -76f); }
        // The same 76 px top inset lines the bar up with the list.
        AddScrollBar(panel.transform, _scroll, 76f);

        var (backGo, backBtn, backTxt) = UIFactory.ButtonWithLabel("Back", "< Back", panel.transform, Brown, 92f, 32f);
        var backRt = backGo.GetComponent<RectTransform>();
        backRt.anchorMin = new(0f, 1f); backRt.anchorMax = new(0f, 1f); backRt.pivot = new(0f, 1f);
        backRt.anchoredPosition = new(10f, -10f);
        backTxt.fontSize = 16;
        // Commit first, so a value being typed is saved before the page's rows are destroyed.
        EventHelper.AddListener(() => { Commit(); ShowHome(); }, backBtn.onClick);
        _back = backGo;

        // Confirm overlay
        _confirm = UIFactory.Panel("ModsConfirm", panel.transform, new Color(0.07f, 0.06f, 0.05f));
        _confirmText = UIFactory.Text("Text", "", _confirm.transform, 19, TextAnchor.UpperCenter);
        _confirmText.horizontalOverflow = HorizontalWrapMode.Wrap; _confirmText.supportRichText = true;
        var rt = _confirmText.rectTransform;
        rt.anchorMin = new(0f, 0.3f); rt.anchorMax = new(1f, 1f);
        rt.offsetMin = new(28f, 0f); rt.offsetMax = new(-28f, -28f);

        // Bottom offsets of -100 and +100 place the two 170 px buttons side by side around the
        // centre.
        var (yesGo, yes, _) = UIFactory.ButtonWithLabel("Yes", "Do it", _confirm.transform, OffCol, 170f, 46f);
        Bottom(yesGo.GetComponent<RectTransform>(), -100f);
        var (noGo, no, _) = UIFactory.ButtonWithLabel("No", "Cancel", _confirm.transform, Brown, 170f, 46f);
        Bottom(noGo.GetComponent<RectTransform>(), 100f);
        // The action is copied and cleared before it runs, so anything it sets, such as a new
        // confirm, is not wiped afterwards.
        EventHelper.AddListener(() => { var fn = _confirmYes; _confirmYes = null; _confirm.SetActive(false); fn?.Invoke(); }, yes.onClick);
        EventHelper.AddListener(() => { _confirmYes = null; _confirm.SetActive(false); }, no.onClick);
        // The overlay is created after the list, so it draws over it; it starts hidden.
        _confirm.SetActive(false);

        // Opens on the mod list.
        ShowHome();
    }

    /// <summary>
    /// Stretches rt across the top edge with a top-centre pivot; a negative y moves it down and
    /// margin is taken from its total width.
    /// </summary>
    static void Top(RectTransform rt, float y, float h, float margin)
    {
        rt.anchorMin = new(0f, 1f); rt.anchorMax = new(1f, 1f); rt.pivot = new(0.5f, 1f);
        rt.sizeDelta = new(-margin, h); rt.anchoredPosition = new(0f, y);
    }

    /// <summary>
    /// Pins rt to the bottom centre, x px from the middle and 36 px up.
    /// </summary>
    static void Bottom(RectTransform rt, float x)
    {
        rt.anchorMin = new(0.5f, 0f); rt.anchorMax = new(0.5f, 0f); rt.pivot = new(0.5f, 0f);
        rt.anchoredPosition = new(x, 36f);
    }

    // ==== Tidy ====

    // The rows are about to be destroyed, so their refresh callbacks go first.
    void ClearList()
    {
        _refreshers.Clear();
        // Destroy takes effect at the end of the frame, so children are removed by index from the
        // last one down.
        for (int i = _list.childCount - 1; i >= 0; i--) Object.Destroy(_list.GetChild(i).gameObject);
        // A new page starts at the top.
        try { _scroll.verticalNormalizedPosition = 1f; } catch { }
    }

    // ==== The list of mods ====

    void ShowHome()
    {
        // Nothing to fill if Build failed before the list was made.
        if (_list == null) return;
        _page = null;
        _back.SetActive(false);
        _title.text = "MOD SETTINGS";

        // Rescans on every visit, so turn-on and turn-off states are current.
        _mods = Prefs.Scan();
        // Example: five entries with four loaded and one flagged give "4 mods running, 1 turned
        // off."
        int running = _mods.Count(m => m.Melon != null), off = _mods.Count(m => m.OffNextLaunch);
        // A pending result message replaces the count line once and is then cleared.
        _sub.text = _message ?? $"{running} mods running{(off > 0 ? $", {off} turned off" : "")}. Open one to change its settings.";
        _message = null;

        ClearList();
        // Every listed mod gets a row, loaded or not; one that isn't loaded only offers to be turned on.
        foreach (var m in _mods)
        {
            var settingCount = m.SettingCount;
            // An entry with no loaded Melon whose Author is "settings" is shown as a settings
            // group, not as a byline.
            var by = string.IsNullOrEmpty(m.Author) ? "" : m.Melon == null && m.Author == "settings" ? "  <size=13>settings group</size>" : $"  <size=13>by {m.Author}</size>";
            var ver = string.IsNullOrEmpty(m.Version) ? "" : $"  <size=13>v{m.Version}</size>";
            // Precedence is not loaded, then off next launch, then the setting count; 1 gives "1
            // setting", 3 gives "3 settings".
            var sub = m.NotLoaded
                ? $"<color=#ff9a7a>Turned off. Turn it on and restart the game.</color>"
                : m.OffNextLaunch ? $"<color=#ff9a7a>Off next time you start the game.</color>"
                : settingCount > 0 ? $"{settingCount} setting{(settingCount == 1 ? "" : "s")}" : "No settings";
            var row = Row(64f);
            // The 132 px right inset keeps the text clear of the 112 px button and its 10 px
            // margin.
            Label(row, $"<b>{m.Name}</b>{ver}{by}\n<size=13>{sub}</size>", right: 132f);
            // The home page is redrawn after the change, so the row and the count line show the
            // new state and the message.
            if (m.NotLoaded)
                Button(row, "Turn on", OnCol, 112f, 0f, () => { _message = Prefs.SetOffNextLaunch(m, false); ShowHome(); });
            else
                Button(row, settingCount > 0 ? "Settings" : "Open", settingCount > 0 ? Brown : Grey, 112f, 0f, () => ShowMod(m));
        }

        if (_mods.Count == 0) Label(Row(60f), "No mods found.", right: 10f);
    }

    /// <summary>
    /// Opens one mod's page; it is also called again after Reset all and after turn off or on, to
    /// redraw.
    /// </summary>
    void ShowMod(ModInfo m)
    {
        // The open edit is saved before ClearList destroys the label it writes to.
        Commit();
        _page = m;
        _back.SetActive(true);
        _title.text = m.Name;
        // Example: version "1.2" and author "X" give "v1.2 by X"; with no version, " by X" is
        // trimmed to "by X".
        var who = ((string.IsNullOrEmpty(m.Version) ? "" : $"v{m.Version}") + (string.IsNullOrEmpty(m.Author) || m.Author == "settings" ? "" : $" by {m.Author}")).Trim();
        _sub.text = _message ?? (who.Length > 0 ? $"{who}.  " : "") + "Changes save right away. Some mods only pick them up after a restart.";
        _message = null;

        ClearList();
        foreach (var cat in m.Categories)
        {
            // Only name the sections when a mod actually has more than one, otherwise it's
            // just a heading over the one list.
            if (m.Categories.Count > 1)
                Label(Row(34f, new Color(0.10f, 0.09f, 0.08f)),
                      $"<b>{(string.IsNullOrWhiteSpace(cat.DisplayName) ? cat.Identifier : cat.DisplayName)}</b>", right: 10f).color = Amber;

            // Null and hidden entries get no card.
            foreach (var e in cat.Entries)
                if (e != null && !e.IsHidden)
                    AddSetting(e);
        }

        if (m.SettingCount == 0)
            Label(Row(60f), "This mod doesn't have any settings to change.", right: 10f).color = SubText;

        // The bottom bar uses the panel colour, so its buttons look free-standing; Reset all sits
        // 170 px in from the right, turn off or on at the edge.
        var bar = Row(60f, Bg);
        if (m.SettingCount > 0)
            Button(bar, "Reset all", Brown, 150f, 170f, () => Ask($"<size=26><b>Reset {m.Name}?</b></size>\n\nEvery setting goes back to how the mod came.", () =>
            { var n = Prefs.ResetAll(m); _message = n > 0 ? $"Reset {n} setting{(n == 1 ? "" : "s")} to default." : "Everything was already at its default."; ShowMod(m); }));

        // Only loaded mods that allow it get these buttons; a mod that isn't loaded is turned on
        // from the home list.
        if (m.CanTurnOff && m.Melon != null)
        {
            if (m.OffNextLaunch)
                Button(bar, "Turn back on", OnCol, 150f, 0f, () => { _message = Prefs.SetOffNextLaunch(m, false); ShowMod(m); });
            else
                Button(bar, "Turn off", OffCol, 150f, 0f, () => Ask($"<size=26><b>Turn off {m.Name}?</b></size>\n\nIt keeps running until you quit, then it won't load next time you start the game. You can turn it back on here." + (m.IsLibrary ? "\n\n<color=#ffb27a>Other mods need this one to work. They'll stop working too.</color>" : ""),
                    () => { _message = Prefs.SetOffNextLaunch(m, true); ShowMod(m); }));
        }
        // The new rows show their values now, not at the next once-a-second refresh.
        Refresh();
    }

    void Ask(string text, Action yes)
    {
        // Any open edit is saved before the overlay covers the page.
        Commit();
        _confirmText.text = text;
        _confirmYes = yes;
        _confirm.SetActive(true);
    }

    // ==== One setting per card ====

    void AddSetting(MelonPreferences_Entry e)
    {
        // The kind picks the control and the width kept free at the right: 84 for a toggle, 186
        // for the number group (+ 0–40, box 44–142, - 146–186), and 170 otherwise.
        var kind = Prefs.KindOf(e);
        float right = kind switch
        {
            Prefs.Kind.Bool => 84f,
            Prefs.Kind.Whole or Prefs.Kind.Number => 186f,
            Prefs.Kind.Text => 170f,
            _ => 170f,
        };
        var name = string.IsNullOrWhiteSpace(e.DisplayName) ? e.Identifier : e.DisplayName;
        var desc = string.IsNullOrWhiteSpace(e.Description) ? "" : e.Description.Trim();
        // Row height grows with the description: over 90 characters gives 82, any description
        // gives 66, none gives 50.
        var h = desc.Length > 90 ? 82f : desc.Length > 0 ? 66f : 50f;
        var row = Row(h);
        // The extra 22 px keeps the text off the controls.
        Label(row, desc.Length > 0 ? $"<b>{name}</b>\n<size=13>{desc}</size>" : $"<b>{name}</b>", right: right + 22f);
        switch (kind)
        {
            case Prefs.Kind.Bool:
                // Commits any other open edit, flips the value, then repaints every row.
                var toggle = Button(row, "", Grey, right, 0f, () => { Commit(); Prefs.Toggle(e); Refresh(); });
                // Repaints from the stored value, so changes made elsewhere appear at the next
                // refresh.
                _refreshers.Add(() =>
                {
                    var on = (bool)e.BoxedValue;
                    toggle.label.text = on ? "ON" : "OFF";
                    toggle.img.color = on ? OnCol : OffCol;
                });
                break;

            case Prefs.Kind.Choice:
                // Each click moves to the next choice.
                var choice = Button(row, "", ChoiceCol, right, 0f, () => { Commit(); Prefs.Cycle(e, 1); Refresh(); });
                choice.label.fontSize = 15;
                _refreshers.Add(() => { choice.label.text = Prefs.Show(e); });
                break;

            case Prefs.Kind.Key:
                // Clicking the pill waits for the next key press and binds it.
                var (keyImg, keyLabel) = Button(row, "", Brown, 170f, 0f, null);
                keyLabel.fontSize = 15;
                // key: true opens the edit in key-capture mode.
                SetClick(keyImg.gameObject, () => StartEdit(e, key: true, keyLabel, keyImg));
                // Skipped while this entry is being edited, so the "Press a key..." prompt isn't
                // overwritten.
                _refreshers.Add(() => { if (_edit != e) keyLabel.text = Prefs.Show(e); });
                break;

            case Prefs.Kind.Whole:
            case Prefs.Kind.Number:
                // + and - step the value by one unit through Prefs.Step; the box between them
                // opens a typed edit.
                Button(row, "+", Brown, 40f, 0f, () => { Commit(); Prefs.Step(e, +1); Refresh(); });
                var (numImg, numLabel) = Button(row, "", Box, 98f, 44f, null);
                SetClick(numImg.gameObject, () => StartEdit(e, false, numLabel, numImg));
                Button(row, "-", Brown, 40f, 146f, () => { Commit(); Prefs.Step(e, -1); Refresh(); });
                numLabel.fontSize = 16;
                _refreshers.Add(() => { if (_edit != e) numLabel.text = Prefs.Show(e); });
                break;

            case Prefs.Kind.Text:
                var (strImg, strLabel) = Button(row, "", Box, 170f, 0f, null);
                strLabel.fontSize = 15;
                SetClick(strImg.gameObject, () => StartEdit(e, false, strLabel, strImg));
                // The shown value is clipped to 18 characters; the full text is loaded when
                // editing starts.
                _refreshers.Add(() => { if (_edit != e) strLabel.text = Clip(Prefs.Show(e), 18); });
                break;

            default:
                // Kinds without a control get read-only text, clipped to 40 characters.
                var val = UIFactory.Text("Value", Clip(Prefs.Show(e), 40), row.transform, 13, TextAnchor.MiddleRight);
                val.color = SubText; val.horizontalOverflow = HorizontalWrapMode.Wrap;
                var v = val.rectTransform;
                v.anchorMin = new(1f, 0f); v.anchorMax = new(1f, 1f); v.pivot = new(1f, 0.5f);
                v.sizeDelta = new(170f, 0f); v.anchoredPosition = new(-10f, 0f);
                break;
        }
    }

    // ==== Typing: characters + Backspace + Enter ====

    // Clears the UI selection so the clicked button doesn't keep receiving key presses.
    static void Deselect()
    {
        try
        {
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(null);
        }
        catch { }
    }

    /// <summary>
    /// Example: with n = 18, a 25-character string becomes its first 17 characters plus "...".
    /// </summary>
    static string Clip(string s, int n) => s == null ? "" : s.Length > n ? s[..(n - 1)] + "..." : s;

    void Refresh()
    {
        // Each refresher runs under its own try, so one failing row doesn't stop the rest.
        foreach (var f in _refreshers) try { f(); } catch { }
    }

    void StartEdit(MelonPreferences_Entry e, bool key, Text label, Image? img = null)
    {
        // Ignore a click that lands within a few frames of the previous edit ending.
        if (Time.frameCount - _endFrame < 3) return;
        // Whatever field was open is kept before the new one opens.
        Commit();
        // Deselect keeps the clicked button from taking the keys that are typed next.
        Deselect();

        _editImg = img;                  // lit while the edit is open
        // The current colour is saved so EndEdit can restore it; Box is only a fallback when there
        // is no image.
        _editImgCol = img != null ? img.color : Box;
        if (img != null) img.color = new Color(0.32f, 0.22f, 0.09f);
        _edit = e;
        _editKey = key;
        _editLabel = label;
        _editFrame = Time.frameCount;
        _fresh = true;   // the first thing typed replaces what was there
        _buf.Clear();
        // Numbers start from their shown text and text starts from the raw string, not the clipped
        // label; a key edit starts empty.
        if (!key && Prefs.KindOf(e) != Prefs.Kind.Text) _buf.Append(Prefs.Show(e));
        else if (!key) _buf.Append(e.BoxedValue as string ?? "");
        // Both flags are reset only in EndEdit, so every way out of an edit has to pass through
        // it.
        InputUtil.Suppressed = true;
        try { Il2CppScheduleOne.GameInput.IsTyping = true; }
        catch { }
        ShowEdit();
    }

    void ShowEdit()
    {
        // Nothing to draw when no edit is open.
        if (_editLabel == null) return;
        if (_editKey) { _editLabel.text = "<color=#ffd27a>Press a key...</color>"; return; }
        // The caret shows for the first 0.55 s of each second of unscaled time, so it blinks.
        var caret = Time.unscaledTime % 1f < 0.55f ? "|" : " ";
        var buffer = _buf.ToString();
        // While fresh, the whole value is shown bold; over 16 characters it shows the first 15
        // plus "...".
        if (_fresh) _editLabel.text = $"<color=#ffd27a><b>{(buffer.Length > 16 ? buffer[..15] + "..." : buffer)}</b></color>";
        else
        {
            // While typing, the tail is shown: a 20-character buffer appears as "..." plus its
            // last 15 characters, keeping the caret end visible.
            if (buffer.Length > 16) buffer = "..." + buffer[^15..];
            _editLabel.text = $"<color=#ffd27a>{buffer}{caret}</color>";
        }
    }

    // Keeps what was typed (Enter, switching to another setting, leaving the page).
    void Commit() => EndEdit(true);

    // keep=false drops what was typed (Escape, closing the phone).
    void EndEdit(bool keep)
    {
        // _edit is taken and cleared first, so nested Commit or EndEdit calls return at the null
        // check.
        var e = _edit;
        if (e == null) return;
        _edit = null;
        // StartEdit compares against this frame to ignore a click in the same gesture.
        _endFrame = Time.frameCount;
        if (_editImg != null) try { _editImg.color = _editImgCol; } catch { }
        _editImg = null;
        Deselect();
        InputUtil.Suppressed = false;
        try { Il2CppScheduleOne.GameInput.IsTyping = false; } catch { }
        // Key edits never write text here; if SetFromText rejects the text, the stored value stays
        // and the sub line shows the warning.
        if (keep && !_editKey && !Prefs.SetFromText(e, _buf.ToString()))
            _sub.text = "<color=#ff9a7a>That isn't a valid value, so it wasn't changed.</color>";
        _editLabel = null;
        // Repaints the edited label, since the refreshers no longer skip this entry now that _edit
        // is null.
        Refresh();
    }

    // ==== Reading keys while an edit is open ====

    void UpdateEdit()
    {
        if (_edit == null) return;
        // Skip the frames right after the click that opened the edit.
        if (Time.frameCount - _editFrame < 2) { ShowEdit(); return; }
        // Escape is checked before key capture, so it cancels instead of being bound.
        if (InputUtil.RawDown(KeyCode.Escape)) { EndEdit(keep: false); return; }

        if (_editKey)
        {
            // The first pressed key in AllKeys order is bound; EndEdit runs before SetKey so the
            // edit state is already closed.
            foreach (var k in AllKeys)
                if (InputUtil.RawDown(k)) { var e = _edit; EndEdit(keep: false); Prefs.SetKey(e, k); Refresh(); return; }
            return;
        }

        // Shift is passed on so the typed characters come out upper case or shifted.
        var shift = InputUtil.RawHeld(KeyCode.LeftShift) || InputUtil.RawHeld(KeyCode.RightShift);
        var kind = Prefs.KindOf(_edit);
        foreach (var ch in Typing.ThisFrame(shift))
        {
            // Enter saves the value, and any later characters from the same frame are dropped.
            if (ch == '\n' || ch == '\r') { Commit(); return; }
            // Clicking a value box selects it: the first character replaces what was in it.
            if (_fresh) { _fresh = false; _buf.Clear(); if (ch == '\b') continue; }
            // Text takes up to 200 non-control characters; numbers take digits and '-', plus '.'
            // or ',' for Number, up to 20. Anything else is ignored, and parsing is left to
            // SetFromText.
            if (ch == '\b') { if (_buf.Length > 0) _buf.Length--; }
            else if (kind == Prefs.Kind.Text) { if (_buf.Length < 200 && !char.IsControl(ch)) _buf.Append(ch); }
            else if (char.IsDigit(ch) || ch == '-' || (kind == Prefs.Kind.Number && (ch == '.' || ch == ','))) { if (_buf.Length < 20) _buf.Append(ch); }
        }
        ShowEdit();
    }

    // ==== Per-frame update ====

    public static void Tick()
    {
        // Static so it can be called every frame without a reference; it works on the last created
        // instance.
        var app = _instance;
        if (app == null || app._list == null) return;
        bool open = false;
        // If IsOpen throws, the app is treated as closed.
        try { open = app.IsOpen(); } catch { }
        if (!open)
        {
            // The app was closed: drop any edit in progress.
            if (app._edit != null) app.EndEdit(keep: false);
            return;
        }
        // A typing error is logged and the edit cancelled, so game input is not left suppressed.
        try { app.UpdateEdit(); } catch (Exception ex) { Core.Log.Warning($"Mods app typing: {ex.Message}"); app.EndEdit(keep: false); }
        // Values refresh at most once per second of unscaled time.
        if (Time.unscaledTime >= _nextRefresh) { _nextRefresh = Time.unscaledTime + 1f; app.Refresh(); }
    }

    // ==== Building blocks ====

    GameObject Row(float h, Color? bg = null)
    {
        // Each row is a list child whose LayoutElement fixes its height; the minimum equals the
        // preferred height, so layout can't squash it.
        var go = new GameObject("Row"); go.transform.SetParent(_list, false);
        go.AddComponent<RectTransform>();
        var le = go.AddComponent<LayoutElement>();
        le.preferredHeight = h; le.minHeight = h;
        go.AddComponent<Image>().color = bg ?? RowBg;
        return go;
    }

    /// <summary>
    /// Stretches the text over the row, 12 px from the left and right px from the right edge,
    /// wrapping and cutting off overflow.
    /// </summary>
    static Text Label(GameObject row, string text, float right)
    {
        var t = UIFactory.Text("Text", text, row.transform, 17, TextAnchor.MiddleLeft);
        t.horizontalOverflow = HorizontalWrapMode.Wrap; t.verticalOverflow = VerticalWrapMode.Truncate;
        t.supportRichText = true;
        var rt = t.rectTransform;
        rt.anchorMin = new(0f, 0f); rt.anchorMax = new(1f, 1f);
        rt.offsetMin = new(12f, 3f); rt.offsetMax = new(-right, -3f);
        return t;
    }

    /// <summary>
    /// Button anchored to the right edge of a row, <paramref name="fromRight"/> in from it.
    /// Returns the background image and the label Text.
    /// </summary>
    static (Image img, Text label) Button(GameObject row, string text, Color color, float w, float fromRight, Action? click)
    {
        // Every row button is 38 px tall.
        var (go, btn, label) = UIFactory.ButtonWithLabel("Btn", text, row.transform, color, w, 38f);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = new(1f, 0.5f); rt.anchorMax = new(1f, 0.5f); rt.pivot = new(1f, 0.5f);
        // Centred vertically, with its right edge 10 + fromRight px in from the row's right edge.
        rt.anchoredPosition = new(-10f - fromRight, 0f);
        label.supportRichText = true;
        var img = go.GetComponent<Image>();
        if (img != null) img.color = color;
        // Click errors are logged rather than thrown out of the UI event.
        if (click != null)
            EventHelper.AddListener(() =>
            {
                try { click(); }
                catch (Exception e) { Core.Log.Warning($"Mods app: {e.Message}"); }
            }, btn.onClick);
        return (img, label);
    }

    static void SetClick(GameObject go, Action click)
    {
        // If the object has no Button component, no click is attached.
        var b = go.GetComponent<Button>();
        if (b != null)
            EventHelper.AddListener(() =>
            {
                try { click(); }
                catch (Exception e) { Core.Log.Warning($"Mods app: {e.Message}"); }
            }, b.onClick);
    }

    // ==== The scroll bar ====

    /// <summary>
    /// A scroll bar on the right edge of the list, wide enough to grab.
    /// </summary>
    static void AddScrollBar(Transform parent, ScrollRect scroll, float top)
    {
        if (scroll == null) return;
        try
        {
            // Scrolling moves at least 45 units per wheel step.
            scroll.scrollSensitivity = Mathf.Max(45f, scroll.scrollSensitivity);
            var bar = new GameObject("ModsScrollBar");
            bar.transform.SetParent(parent, false);
            var rt = bar.AddComponent<RectTransform>();
            rt.anchorMin = new(1f, 0f); rt.anchorMax = new(1f, 1f); rt.pivot = new(1f, 0.5f);
            // The bar is 30 px wide (from -38 to -8), 10 px above the bottom and inset by top from
            // the top.
            rt.offsetMin = new(-38f, 10f); rt.offsetMax = new(-8f, -top);
            bar.AddComponent<Image>().color = new Color(0.20f, 0.17f, 0.14f);

            var area = new GameObject("SlidingArea");
            area.transform.SetParent(bar.transform, false);
            var ar = area.AddComponent<RectTransform>();
            ar.anchorMin = Vector2.zero; ar.anchorMax = Vector2.one;
            // The handle's travel area is inset 3 px from the bar on every side.
            ar.offsetMin = new(3f, 3f); ar.offsetMax = new(-3f, -3f);

            var handle = new GameObject("Handle");
            handle.transform.SetParent(area.transform, false);
            var hr = handle.AddComponent<RectTransform>();
            // The handle fills its area; the Scrollbar then resizes it to match the visible part
            // of the list.
            hr.anchorMin = Vector2.zero; hr.anchorMax = Vector2.one; hr.offsetMin = Vector2.zero; hr.offsetMax = Vector2.zero;
            var img = handle.AddComponent<Image>(); img.color = Amber;

            var sb = bar.AddComponent<Scrollbar>();
            sb.handleRect = hr; sb.targetGraphic = img; sb.direction = Scrollbar.Direction.BottomToTop;
            var colors = sb.colors;
            colors.highlightedColor = new(1f, 0.85f, 0.55f);
            colors.pressedColor = new(1f, 0.92f, 0.7f);
            sb.colors = colors;

            scroll.verticalScrollbar = sb;
            // The bar stays visible even when the list fits.
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            scroll.verticalScrollbarSpacing = 0f;
        }
        catch (Exception e) { Core.Log.Warning($"Mods app scroll bar: {e.Message}"); }
    }

    // ==== Icon ====

    // A 128px sprite drawn in code: a rounded square with three sliders, each with a knob.
    static Sprite MakeIcon()
    {
        const int S = 128;
        var px = new Color32[S * S];
        var base_ = new Color(0.36f, 0.22f, 0.11f);
        var groove = new Color(0.16f, 0.1f, 0.05f);
        var knob = new Color(1f, 0.74f, 0.3f);
        var line = new Color(0.95f, 0.88f, 0.75f);
        var rows = new[] { 92f, 64f, 36f };        // one per slider, top to bottom
        var at = new[] { 44f, 84f, 60f };          // where each knob sits
        for (int y = 0; y < S; y++)
        for (int x = 0; x < S; x++)
        {
            // Outside the square's radius-14 corners.
            var cx = Mathf.Max(0f, Mathf.Max(14f - x, x - 113f));
            var cy = Mathf.Max(0f, Mathf.Max(14f - y, y - 113f));
            if (cx * cx + cy * cy > 196f) { px[y * S + x] = new Color32(0, 0, 0, 0); continue; }
            var c = base_;
            for (int i = 0; i < 3; i++)
            {
                // Each track spans x 22–106 and is 9 px tall; left of the knob it is light (the
                // filled part), right of it dark.
                if (x >= 22 && x <= 106 && Mathf.Abs(y - rows[i]) <= 4f) c = x < at[i] ? line : groove;
                var dx = x - at[i]; var dy = y - rows[i];
                // Knobs are discs of radius 11 (11² = 121), drawn over the track.
                if (dx * dx + dy * dy <= 121f) c = knob;
            }
            px[y * S + x] = c;
        }
        var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
        // The managed array is wrapped as an Il2Cpp array for the interop call.
        tex.SetPixels32(new Il2CppStructArray<Color32>(px));
        tex.Apply();
        // Both texture and sprite are flagged so unused-asset unloading does not remove the cached
        // icon.
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        var sprite = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f));
        sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return sprite;
    }
}
