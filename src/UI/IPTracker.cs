namespace MS.Internal.Hoolie.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// Receives caret-position messages from a native tracking library and raises CaretMoved and
    /// CaretVisible events for them.
    /// </summary>
    internal class IPTracker : Form
    {
        internal delegate void CaretChangedHandler(object sender, CaretChangedEventArgs e);
    
        private const string MSGUPDATEIPHIDDEN = "CaretTrackingUpdateIPHidden";
        private const string MSGUPDATEIPRECT = "CaretTrackingUpdateIPRect";
        private const string MSGUPDATEIPWINDOWHANDLE = "CaretTrackingUpdateIPWindowHandle";
        private const string MSGUPDATEIPWINDOWRECT = "CaretTrackingUpdateIPWindowRect";
        private const string strCaretHook = "CaretTrackingHook";
        private const string strRegKey = @"Software\Microsoft\CaretTracking";
        private const string strWindowName = "SpeechMicrophoneBar";
        private const int WM_MOUSEACTIVATE = 0x0021;
        private static CaretChangedHandler caretMoved;
        private static CaretChangedHandler caretVisible;
        private int foregroundWindow = 0;
        private IntPtr hModule = IntPtr.Zero;
        private int hwndHoolie;
        private int msgUpdateIPHidden;
        private int msgUpdateIPRect;
        private int msgUpdateIPWindowHandle;
        private int msgUpdateIPWindowRect;
        private Point ptLastCaret;
        private bool trackingIP = false;

        internal static event CaretChangedHandler CaretMoved
        {
            // Synchronized accessors lock on the type, so subscribing and unsubscribing from
            // several threads cannot lose a handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                caretMoved += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                caretMoved -= value;
            }
        }

        internal static event CaretChangedHandler CaretVisible
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                caretVisible += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                caretVisible -= value;
            }
        }

        internal IPTracker(int hwnd)
        {
            this.hwndHoolie = hwnd;
        }

        internal void EndTracking()
        {
            // Keeps this object reachable until the native tracking has been stopped and the
            // library freed.
            System.GC.KeepAlive(this);
            if (this.trackingIP)
            {
                // Tracking is stopped before the library is unloaded, so no code inside the
                // unloaded module is still running.
                NativeMethods.EndTracking(strWindowName);
                RegistryKey key = Registry.CurrentUser;
                key = key.OpenSubKey(strRegKey, true);
                if (key != null)
                {
                    // delete key value if it is here
                    if (key.GetValue(strWindowName) != null)
                    {
                        // Removes the window handle that StartTracking published, so the library
                        // cannot find a stale window.
                        key.DeleteValue(strWindowName);
                    }

                    key.Close();
                }
            }
            if (this.hModule != IntPtr.Zero)
            {
                NativeMethods.FreeDll(this.hModule);
                this.hModule = IntPtr.Zero;
            }
            // Cleared last, so a second call, such as from the finalizer after an explicit call,
            // skips the native teardown.
            this.trackingIP = false;
        }

        ~IPTracker()
        {
            this.EndTracking();
        }

        private void HookTrackingDLL(string strHookLibrary)
        {
            System.GC.KeepAlive(this);
                
            this.hModule = NativeMethods.LoadDll(strHookLibrary);
            if (this.hModule != IntPtr.Zero)
            {
                // Tracking counts as active only when StartTracking returns 0; a load with a
                // failed start leaves trackingIP false but keeps the module loaded.
                int result = NativeMethods.StartTracking(strWindowName, this.hwndHoolie);
                if (result == 0)
                {
                    this.trackingIP = true;
                }
            }
            else
            {
                MessageBox.Show("Could not load caret tracking DLL (" + strHookLibrary + ")", strWindowName);
            }
        }

        /// <summary>
        /// Returns 1 when a tracking message was handled and 0 for anything else; every message is
        /// ignored while tracking is off.
        /// </summary>
        internal int IPTrackerWindowProc(Message m)
        {
            int result = 0;
            if (!this.trackingIP)
            {
                return result;
            }
                        
            if (m.Msg == this.msgUpdateIPRect)
            {
                // WParam packs the caret point as two signed 16-bit halves. For example,
                // 0x00C80064 gives x = 100 and y = 200, and 0xFFFF gives -1 so multi-monitor
                // coordinates can be negative.
                int val = unchecked((int)m.WParam.ToInt64());
                short xVal = (short) (val & 0xffff);
                short yVal = (short) ((val >> 16) & 0xffff);
                Point caretPoint = new Point(xVal, yVal);
                                  
                // A changed point raises CaretMoved, while the same point only reports that the
                // caret is still visible.
                if (caretPoint != this.ptLastCaret)
                {
                    CaretChangedHandler moved = caretMoved;
                    if (moved != null)
                    {
                        moved(this, new CaretChangedEventArgs(caretPoint, true));
                    }

                    ptLastCaret = caretPoint;
                }
                else
                {
                    CaretChangedHandler visible = caretVisible;
                    if (visible != null)
                    {
                        visible(this, new CaretChangedEventArgs(caretPoint, true));
                    }                    
                }
                return 1;
            }
            if (m.Msg == this.msgUpdateIPHidden)
            {
                CaretChangedHandler hidden = caretVisible;
                if (hidden != null)
                {
                    // The hidden notice reuses the last known point, because the message carries
                    // no coordinates.
                    hidden(this, new CaretChangedEventArgs(ptLastCaret, false));
                }
                return 1;
            }
            if (m.Msg == this.msgUpdateIPWindowHandle)
            {
                if (foregroundWindow != m.WParam.ToInt32())
                {
                    foregroundWindow = m.WParam.ToInt32();
                }
                return 1;
            }
            if (m.Msg == WM_MOUSEACTIVATE)
            {
                // A return of 3 answers WM_MOUSEACTIVATE with MA_NOACTIVATE, so clicking the bar
                // does not take focus from the tracked application.
                result = 3;
            }
            return result;
        }

        internal void PauseTracking()
        {
            if (this.trackingIP)
            {
                NativeMethods.EndTracking(strWindowName);
            }
        }

        internal void ResumeTracking()
        {
            if (this.trackingIP)
            {
                NativeMethods.StartTracking(strWindowName, this.hwndHoolie);
            }
        }

        // Start tracking-related
        internal void StartTracking()
        {
            ptLastCaret = new Point();
            this.msgUpdateIPRect = NativeMethods.RegisterMessage(MSGUPDATEIPRECT);
            this.msgUpdateIPWindowRect = NativeMethods.RegisterMessage(MSGUPDATEIPWINDOWRECT);
            this.msgUpdateIPWindowHandle = NativeMethods.RegisterMessage(MSGUPDATEIPWINDOWHANDLE);
            this.msgUpdateIPHidden = NativeMethods.RegisterMessage(MSGUPDATEIPHIDDEN);

            RegistryKey key = Registry.CurrentUser;
            key = key.CreateSubKey(strRegKey);
            // The window handle is published in the current user's registry before the hook loads
            // so the library can find where to post messages.
            key.SetValue(strWindowName, this.hwndHoolie);
            key.Close();

            key = Registry.LocalMachine;
            key = key.OpenSubKey(strRegKey);
            if (key != null)
            {
                // The hook library path comes from the machine-wide key, and with no path
                // configured tracking is never started.
                string str = (string)key.GetValue(strCaretHook);
                if (!string.IsNullOrEmpty(str))
                {
                    this.HookTrackingDLL(str);
                }
                key.Close();
            }
        }

        internal int ForegroundWindow
        {
            get
            {
                return this.foregroundWindow;
            }

        }
       
        internal class CaretChangedEventArgs : EventArgs
        {
            internal bool IsVisible;
            internal Point Location;

            internal CaretChangedEventArgs(Point ptLocation, bool isVisible)
            {
                this.Location = ptLocation;
                this.IsVisible = isVisible;
            }
        }
    }
}
