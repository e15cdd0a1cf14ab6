/*
 * Reads the current modifier state; each check is also true when other modifiers are held as well.
 */
using System.Windows.Input;

namespace RalveNia.Helpers
{
    public static class KeyboardHelpers
    {
        public static bool IsCtrlDown() => (Keyboard.Modifiers & ModifierKeys.Control) != 0;

        public static bool IsShiftDown() => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
    }
}
