using System;
using System.Runtime.InteropServices;

namespace Privenex
{
    /// <summary>
    /// Win32 calls of the start: the "show me" broadcast a second instance sends to the running
    /// one, and the global measurement shortcut keys.
    /// </summary>
    internal static class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;

        public const int WM_HOTKEY = 0x0312;

        private const uint MOD_NOREPEAT = 0x4000;

        /// <summary>
        /// Registered once per session, so every running instance receives the same message id.
        /// </summary>
        public static readonly int WmShowMe = RegisterWindowMessage("WM_SHOWME_PRIVENEX");

        [DllImport("user32", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Holding the keys down sends one WM_HOTKEY, not one per keyboard auto-repeat.
        /// </summary>
        public static bool RegisterHotKeyNoRepeat(IntPtr hWnd, int id, uint virtualKeyCode, uint modifiers)
        {
            return RegisterHotKey(hWnd, id, modifiers | MOD_NOREPEAT, virtualKeyCode);
        }
    }
}
