// Stand-in for Unity's UI and Input System packages: components hold their values; keys and buttons read Input's state.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color { get; set; } = new(1f, 1f, 1f);
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        public Sprite? sprite { get; set; }
    }

    public sealed class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool supportRichText { get; set; }
    }

    public struct ColorBlock
    {
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
    }

    public class Selectable : Component
    {
        public Graphic? targetGraphic { get; set; }
        public ColorBlock colors { get; set; }
    }

    public sealed class Button : Selectable
    {
        public UnityEvent onClick { get; } = new();
    }

    public sealed class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public RectTransform? handleRect { get; set; }
        public Direction direction { get; set; }
    }

    public sealed class ScrollRect : Component
    {
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public RectTransform? content { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar? verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float verticalScrollbarSpacing { get; set; }
    }

    public sealed class LayoutElement : Component
    {
        public float preferredHeight { get; set; }
        public float minHeight { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    // Each Key has the number of the KeyCode for the same physical key, so both read one state.
    public enum Key
    {
        /// <summary>
        /// Here a Key cast to KeyCode names the same key; in the Input System package the Key
        /// numbers follow an order of their own and do not match KeyCode.
        /// </summary>
        Backspace = 8, Tab = 9, Enter = 13, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46,
        Digit0 = 48, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Numpad0 = 256, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        NumpadPeriod = 266, NumpadMinus = 269, NumpadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightCtrl, LeftCtrl,
    }

    public sealed class Keyboard
    {
        /// <summary>
        /// Never null here; in the Input System it is null while no keyboard is connected.
        /// </summary>
        public static Keyboard? current { get; } = new();
        public KeyControl this[Key key] => new((KeyCode)(int)key);
    }

    public sealed class Mouse
    {
        public static Mouse? current { get; } = new();
        public ButtonControl leftButton { get; } = new(KeyCode.Mouse0);
        public ButtonControl rightButton { get; } = new(KeyCode.Mouse1);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        readonly KeyCode _key;
        public ButtonControl(KeyCode key) => _key = key;
        public bool wasPressedThisFrame => Input.IsDown(_key);
        public bool isPressed => Input.IsHeld(_key);
    }

    public sealed class KeyControl : ButtonControl
    {
        public KeyControl(KeyCode key) : base(key) { }
    }
}
