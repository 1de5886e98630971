// Stand-in for S1API: PhoneApp, UIFactory, EventHelper, and the phone that creates the loaded mods' apps.
using MelonLoader;
using S1API.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[assembly: MelonInfo(typeof(S1API.S1APIMod), "S1API", "1.0.0", "stand-in")]

namespace S1API
{
    // S1API loads as a mod of its own, which the mods that build on it need.
    public sealed class S1APIMod : MelonMod { }
}

namespace S1API.PhoneApp
{
    public abstract class PhoneApp
    {
        protected internal abstract string AppName { get; }
        protected internal abstract string AppTitle { get; }
        protected internal abstract string? IconLabel { get; }
        protected internal abstract string? IconFileName { get; }
        protected internal virtual Sprite? IconSprite => null;
        internal GameObject Container { get; set; } = null!;

        protected internal virtual void OnCreated() { }
        protected internal abstract void OnCreatedUI(GameObject container);
        protected bool IsOpen() => Container.activeSelf;
    }

    // The phone's home screen holds an icon per app; opening an app shows its container instead.
    public static class Phone
    {
        public static GameObject Home { get; private set; } = null!;
        public static List<PhoneApp> Apps { get; } = new();
        public static PhoneApp? Current => Apps.Find(a => a.Container.activeSelf);
        public static GameObject Screen => Current?.Container ?? Home;

        public static void Build()
        {
            Apps.Clear();
            var phone = new GameObject("Phone").transform;
            Home = UIFactory.Panel("Home", phone, new Color(0f, 0f, 0f));
            var types = MelonMod.RegisteredMelons.Select(m => m.MelonAssembly.Assembly).Distinct().SelectMany(a => a.GetTypes());
            foreach (var type in types.Where(t => t.IsSubclassOf(typeof(PhoneApp)) && !t.IsAbstract))
            {
                var app = (PhoneApp)Activator.CreateInstance(type)!;
                app.OnCreated();
                app.Container = UIFactory.Panel(app.AppName, phone, new Color(0f, 0f, 0f));
                app.Container.SetActive(false);
                app.OnCreatedUI(app.Container);
                var icon = UIFactory.Panel("Icon", Home.transform, new Color(0f, 0f, 0f, 0f));
                icon.GetComponent<Image>().sprite = app.IconSprite;
                UIFactory.Text("Label", app.IconLabel ?? app.AppTitle, icon.transform);
                Apps.Add(app);
            }
        }

        public static void Open(PhoneApp app) { Close(); Home.SetActive(false); app.Container.SetActive(true); }
        public static void Close() { Apps.ForEach(a => a.Container.SetActive(false)); Home.SetActive(true); }
    }
}

namespace S1API.UI
{
    public static class UIFactory
    {
        public static GameObject Panel(string name, Transform parent, Color bgColor)
        {
            var go = Child(name, parent);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            go.AddComponent<Image>().color = bgColor;
            return go;
        }

        public static Text Text(string name, string text, Transform parent, int fontSize = 14, TextAnchor alignment = TextAnchor.UpperLeft, FontStyle fontStyle = FontStyle.Normal)
        {
            var t = Child(name, parent).AddComponent<Text>();
            t.text = text; t.fontSize = fontSize; t.alignment = alignment; t.fontStyle = fontStyle;
            return t;
        }

        // Returns the list's content, which the rows go into.
        public static RectTransform ScrollableVerticalList(string name, Transform parent, out ScrollRect scrollRect)
        {
            var go = Child(name, parent);
            scrollRect = go.AddComponent<ScrollRect>();
            return scrollRect.content = (RectTransform)Child("Content", go.transform).transform;
        }

        public static (GameObject, Button, Text) ButtonWithLabel(string name, string label, Transform parent, Color bgColor, float width, float height)
        {
            var go = Child(name, parent);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            go.AddComponent<Image>().color = bgColor;
            return (go, go.AddComponent<Button>(), Text("Label", label, go.transform, 16, TextAnchor.MiddleCenter));
        }

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}

namespace S1API.Utils
{
    public static class EventHelper
    {
        public static void AddListener(Action listener, UnityEvent unityEvent) => unityEvent.AddListener(new UnityAction(listener));
    }
}
