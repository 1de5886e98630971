// Stand-in for the Unity engine: objects, transforms, colours, textures, time and legacy input, kept in memory.
namespace UnityEngine
{
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, MiddleRight }
    public enum FontStyle { Normal, Bold }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadMinus = 269, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, Mouse0 = 323, Mouse1, Mouse2, JoystickButton0 = 330,
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte Byte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        public static implicit operator Color32(Color c) => new(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
    }

    // The stand-in game advances these once a frame.
    public static class Time
    {
        /// <summary>
        /// Settable here; in Unity both are read-only and advanced by the engine.
        /// </summary>
        public static float unscaledTime { get; set; }
        public static int frameCount { get; set; }
    }

    // Keys pressed by the stand-in game. A game built for the new Input System only throws here, as Unity does.
    public static class Input
    {
        static readonly HashSet<KeyCode> _down = new(), _held = new();
        public static bool NewInputOnly { get; set; }
        public static void Press(KeyCode k) { _down.Add(k); _held.Add(k); }
        public static void Release(KeyCode k) => _held.Remove(k);
        public static void EndFrame() => _down.Clear();
        internal static bool IsDown(KeyCode k) => _down.Contains(k);
        internal static bool IsHeld(KeyCode k) => _held.Contains(k);

        public static bool GetKeyDown(KeyCode key) => Legacy() && IsDown(key);
        public static bool GetKey(KeyCode key) => Legacy() && IsHeld(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        static bool Legacy() => NewInputOnly
            ? throw new InvalidOperationException("UnityEngine.Input is off: this game uses the Input System package.") : true;
    }

    public class Object
    {
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        // Destroying a GameObject takes it out of the scene at once.
        public static void Destroy(Object obj) { if (obj is GameObject go) go.transform.SetParent(null, false); }
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> _components = new();
        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
        }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public void SetActive(bool value) => activeSelf = value;
        // Every object here is a UI object, so its transform already is the RectTransform.
        public T AddComponent<T>() where T : Component, new()
        {
            if (transform is T t) return t;
            var c = new T { gameObject = this };
            _components.Add(c);
            return c;
        }
        public T GetComponent<T>() where T : class => (transform as T ?? _components.OfType<T>().FirstOrDefault())!;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        readonly List<Transform> _children = new();
        public Transform? parent { get; private set; }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        /// <summary>
        /// worldPositionStays is ignored here; in Unity, true keeps the world position by changing
        /// the local one.
        /// </summary>
        public void SetParent(Transform? p, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public sealed class Texture2D : Object
    {
        Color32[] _pixels;
        /// <summary>
        /// format and mipChain are ignored, so the texture only holds width × height pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            _pixels = new Color32[width * height];
        }
        public int width { get; }
        public int height { get; }
        /// <summary>
        /// Keeps an array of any length as given; Unity requires the array to cover the whole
        /// texture.
        /// </summary>
        public void SetPixels32(Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Color32> colors) => _pixels = colors.Items.ToArray();
        public Color32[] GetPixels32() => _pixels.ToArray();
        /// <summary>
        /// Does nothing here; in Unity it uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; } = null!;
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped here; Unity stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _calls = new();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (var c in _calls.ToList()) c(); }
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class EventSystem
    {
        /// <summary>
        /// Present from the start here; in Unity it is null until the scene has an EventSystem.
        /// </summary>
        public static EventSystem? current { get; set; } = new();
        public GameObject? currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject? selected) => currentSelectedGameObject = selected;
    }
}
