// Stand-in for UI Automation (the pre-release System.Windows.Automation that Hoolie calls): a
// window's element with its screen bounds, and mouse input sent to the X server through XTest.
namespace System.Windows.Automation
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The element of a window (an X window, as Mono's window handles are).
    /// </summary>
    public sealed class LogicalElement
    {
        private readonly IntPtr hwnd;

        private LogicalElement(IntPtr hwnd)
        {
            this.hwnd = hwnd;
        }

        public static LogicalElement FromHandle(IntPtr hwnd)
        {
            return new LogicalElement(hwnd);
        }

        /// <summary>
        /// The window's rectangle in screen coordinates.
        /// </summary>
        public Rect BoundingRectangle
        {
            get
            {
                IntPtr display = X11.Display;
                IntPtr root, child;
                int x, y, screenX, screenY;
                uint width, height, border, depth;
                X11.XGetGeometry(display, this.hwnd, out root, out x, out y, out width, out height, out border, out depth);
                X11.XTranslateCoordinates(display, this.hwnd, root, 0, 0, out screenX, out screenY, out child);
                return new Rect(screenX, screenY, width, height);
            }
        }
    }

    [Flags]
    public enum SendMouseInputFlags
    {
        Move = 0x1,
        LeftDown = 0x2,
        LeftUp = 0x4,
        Absolute = 0x8000
    }

    public static class Input
    {
        /// <summary>
        /// Moves the pointer (to screen coordinates x, y with Absolute, else by x, y) and presses
        /// or releases the left button, in that order.
        /// </summary>
        public static void SendMouseInput(double x, double y, int data, SendMouseInputFlags flags)
        {
            IntPtr display = X11.Display;
            if ((flags & SendMouseInputFlags.Move) != 0)
            {
                if ((flags & SendMouseInputFlags.Absolute) != 0)
                {
                    X11.XTestFakeMotionEvent(display, -1, (int)x, (int)y, UIntPtr.Zero);
                }
                else
                {
                    X11.XTestFakeRelativeMotionEvent(display, (int)x, (int)y, UIntPtr.Zero);
                }
            }
            if ((flags & SendMouseInputFlags.LeftDown) != 0)
            {
                X11.XTestFakeButtonEvent(display, 1, true, UIntPtr.Zero);
            }
            if ((flags & SendMouseInputFlags.LeftUp) != 0)
            {
                X11.XTestFakeButtonEvent(display, 1, false, UIntPtr.Zero);
            }
            X11.XFlush(display);
        }
    }

    internal static class X11
    {
        private static IntPtr display;

        /// <summary>
        /// This stand-in's own connection to the X server named by DISPLAY.
        /// </summary>
        internal static IntPtr Display
        {
            get
            {
                if (display == IntPtr.Zero)
                {
                    display = XOpenDisplay(IntPtr.Zero);
                }
                return display;
            }
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        internal static extern int XFlush(IntPtr display);

        [DllImport("libX11.so.6")]
        internal static extern int XGetGeometry(IntPtr display, IntPtr drawable, out IntPtr root, out int x, out int y, out uint width, out uint height, out uint border, out uint depth);

        [DllImport("libX11.so.6")]
        internal static extern bool XTranslateCoordinates(IntPtr display, IntPtr source, IntPtr destination, int sourceX, int sourceY, out int destinationX, out int destinationY, out IntPtr child);

        [DllImport("libXtst.so.6")]
        internal static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, UIntPtr delay);

        [DllImport("libXtst.so.6")]
        internal static extern int XTestFakeRelativeMotionEvent(IntPtr display, int x, int y, UIntPtr delay);

        [DllImport("libXtst.so.6")]
        internal static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, UIntPtr delay);
    }
}
