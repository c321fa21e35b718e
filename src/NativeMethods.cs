using System;
using System.Runtime.InteropServices;

namespace MS.Internal.Hoolie
{
    /// <summary>
    /// Native calls of the bar: foreground window, window style, registered messages, power
    /// status, and the caret-tracking library that IPTracker loads. kernel32 is named without
    /// ".dll": Mono's own configuration sends kernel32.dll's entry points into the runtime.
    /// </summary>
    internal static class NativeMethods
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS
        {
            internal byte ACLineStatus;
            internal byte BatteryFlag;
            internal byte BatteryLifePercent;
            internal byte SystemStatusFlag;
            internal int BatteryLifeTime;
            internal int BatteryFullLifeTime;
        }

        /// <summary>
        /// True when the machine runs on battery alone.
        /// </summary>
        internal static bool IsDCPower
        {
            get
            {
                SYSTEM_POWER_STATUS status;
                return GetSystemPowerStatus(out status) && (status.ACLineStatus == 0);
            }
        }

        /// <summary>
        /// Makes the bar a tool window that is never activated, so it stays out of the task
        /// switcher and clicking it leaves the focus where it was.
        /// </summary>
        internal static void SetMainWindowStyle(IntPtr hwnd)
        {
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE);
        }

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(int hwnd);

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Ansi)]
        internal static extern int RegisterMessage(string name);

        [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Ansi)]
        internal static extern IntPtr LoadDll(string path);

        [DllImport("kernel32", EntryPoint = "FreeLibrary")]
        internal static extern bool FreeDll(IntPtr module);

        [DllImport("CaretTracking.dll", CharSet = CharSet.Ansi)]
        internal static extern int StartTracking(string windowName, int hwnd);

        [DllImport("CaretTracking.dll", CharSet = CharSet.Ansi)]
        internal static extern int EndTracking(string windowName);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("kernel32")]
        private static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);
    }
}
