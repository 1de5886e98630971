// Stand-in for Il2CppInterop's struct arrays and the game's GameInput.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public sealed class Il2CppStructArray<T> where T : unmanaged
    {
        public Il2CppStructArray(T[] items) => Items = items;
        public T[] Items { get; }
    }
}

namespace Il2CppScheduleOne
{
    public static class GameInput
    {
        // True while a text field has the keyboard, so the game ignores its own keys.
        public static bool IsTyping { get; set; }
    }
}
