/*
 * Declares the user32 calls and constants used to install a low-level keyboard hook, check
 * modifier keys and place windows, with the values the Win32 headers give them.
 */
using System;
using System.Runtime.InteropServices;

namespace MS.Internal.Hoolie
{
    /// <summary>
    /// The user32 hook, key and window declarations used by the window hooks and the caret tracker.
    /// </summary>
    internal class Win32
    {
        internal enum HookType
        {
            WH_KEYBOARD_LL = 13
        }

        internal enum Message
        {
            WM_KEYDOWN = 0x100,
            WM_KEYUP = 0x101,
            WM_SYSKEYDOWN = 0x104,
            WM_SYSKEYUP = 0x105
        }

        internal enum VirtualKey
        {
            VK_SHIFT = 0x10,
            VK_CONTROL = 0x11,
            VK_MENU = 0x12
        }

        /// <summary>
        /// The KBDLLHOOKSTRUCT that a low-level keyboard hook receives in lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class KBDLLHOOKCLASS
        {
            /// <summary>
            /// Field order and sizes follow KBDLLHOOKSTRUCT: four 32-bit values, then a
            /// pointer-sized one. The sequential layout lets it be marshalled from the hook's
            /// lParam.
            /// </summary>
            internal int vkCode;
            internal int scanCode;
            internal int flags;
            internal int time;
            internal IntPtr dwExtraInfo;
        }

        /// <summary>
        /// A delegate passed to SetWindowsHookEx must stay referenced while the hook is installed.
        /// The native side holds only a function pointer, and the collector may free an
        /// unreferenced delegate.
        /// </summary>
        internal delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern IntPtr SetWindowsHookEx(HookType hookType, HookProc callback, IntPtr instance, int threadId);

        [DllImport("user32.dll")]
        internal static extern int CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern int UnhookWindowsHookEx(IntPtr hook);

        /// <summary>
        /// The sign bit of the result is set while the key is down, so a negative value means the
        /// key is pressed.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern short GetKeyState(int virtualKey);

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hwnd, int hwndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
