using System.Text;
using UnityEngine;

namespace ZenroLix
{
    /// <summary>
    /// The characters typed this frame, for text boxes the game has no field for. Read with
    /// InputUtil.RawDown, so they come through while game input is suppressed.
    /// </summary>
    internal static class Typing
    {
        static readonly (KeyCode key, char ch)[] Others =
        {
            (KeyCode.Space, ' '), (KeyCode.Minus, '-'), (KeyCode.KeypadMinus, '-'), (KeyCode.Period, '.'),
            (KeyCode.KeypadPeriod, '.'), (KeyCode.Comma, ','), (KeyCode.Backspace, '\b'),
            // Enter comes last: it ends the edit, and what follows it in the frame is dropped.
            (KeyCode.Return, '\n'), (KeyCode.KeypadEnter, '\n'),
        };

        public static string ThisFrame(bool shift)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < 26; i++)
                if (InputUtil.RawDown(KeyCode.A + i)) sb.Append((char)((shift ? 'A' : 'a') + i));
            for (int i = 0; i < 10; i++)
                if (InputUtil.RawDown(KeyCode.Alpha0 + i) || InputUtil.RawDown(KeyCode.Keypad0 + i)) sb.Append((char)('0' + i));
            foreach (var (key, ch) in Others)
                if (InputUtil.RawDown(key)) sb.Append(ch);
            return sb.ToString();
        }
    }
}
