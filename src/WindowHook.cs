using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MS.Internal.Hoolie
{
    /// <summary>
    /// Base class for a native window hook.
    /// </summary>
    public abstract class WindowHook
    {
        /// <summary>
        /// Data passed to the hook event handlers.
        /// </summary>
        protected internal class HookEventArgs : EventArgs
        {
            private Object lParam;
            private IntPtr wParam;
            private KeyModifiers modifiers;

            internal HookEventArgs(IntPtr wParam, Object lParam)
            {
                this.wParam = wParam;
                this.lParam = lParam;
                // The modifiers are read when the event is built, through GetKeyState, so they
                // reflect this thread's key state at hook time.
                modifiers = GetKeyboardModifiers();
            }

            /// <summary>
            /// Returns all modifiers pressed in the currect events
            /// </summary>
            /// <returns>Key Modifiers</returns>
            private KeyModifiers GetKeyboardModifiers()
            {
                KeyModifiers m = 0;

                // Alt
                if (0x8000 == (0x8000 & Win32.GetKeyState((int)Win32.VirtualKey.VK_MENU)))
                {
                    m = m | KeyModifiers.Alt;
                }

                // Control
                if (0x8000 == (0x8000 & Win32.GetKeyState((int)Win32.VirtualKey.VK_CONTROL)))
                {
                    m = m | KeyModifiers.Control;
                }

                // Shift
                if (0x8000 == (0x8000 & Win32.GetKeyState((int)Win32.VirtualKey.VK_SHIFT)))
                {
                    m = m | KeyModifiers.Shift;
                }

                return m;
            }


            internal IntPtr WParam
            {
                get
                {
                    return wParam;                    
                }
            }

            internal Object LParam
            {
                get
                {
                    return lParam;
                }
            }

            internal KeyModifiers Modifiers
            {
                get
                {
                    return modifiers;
                }
            }
        }

        #region Delegates
        /// <summary>
        /// Represents the method that will handle the low-level hook events.
        /// </summary>
        protected delegate Boolean HookEventHandler(object sender, HookEventArgs e);
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the hook receives data.
        /// </summary>
        private event HookEventHandler HookEvent;
        #endregion

        #region Fields

        /// <summary>
        /// Handle to the hook.
        /// </summary>
        private IntPtr hookHandle;

        /// <summary>
        /// The hook type type.
        /// </summary>
        private Win32.HookType hookType;

        /// <summary>
        /// The native hook callback procedure.
        /// </summary>
        private Win32.HookProc callback;

        /// <summary>
        /// Thread in which this hook will be installed
        /// </summary>
        private int threadId;

        /// <summary>
        /// Sets the LParam type
        /// </summary>
        private Type lParamType;

        #endregion

        /// <summary>
        /// These are high bits so they can be ORed into a virtual key code without clashing, for
        /// example VK 0x41 with Control gives 0x20000041.
        /// </summary>
        public enum KeyModifiers
        {
            Shift = 0x10000000,
            Control = 0x20000000,
            Alt = 0x40000000
        }

 
        internal WindowHook(Win32.HookType hookType, int threadId, Type type)
        {
            this.hookType = hookType;
            // The delegate is kept in a field so the garbage collector does not collect it while
            // native code still calls it.
            this.callback = new Win32.HookProc(this.HookProc);
            this.threadId = threadId;
            this.lParamType = type;

            // The hook is installed the first time a handler is added.
            this.hookHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Add the method to the HookEvent
        /// </summary>
        /// <param name="handler">Method that will handle the event.</param>
        protected void AddOnHookEvent(HookEventHandler handler)
        {
            this.HookEvent += handler;
            InstallHook();
        }

        /// <summary>
        /// The actual hook procedure.
        /// </summary>
        /// <param name="code">A hook code.</param>
        /// <param name="wParam">A wParam vale.</param>
        /// <param name="lParam">A lParam</param>
        /// <returns>The result of the method call.</returns>
        private int HookProc(int code, IntPtr wParam, IntPtr lParam)
        {
	        #region Avoid hooking if bit = 0

            // by default, let's say we need to propagate the hook event
            bool CallNextHook = true;

            // Negative codes must be passed on untouched, as the hook protocol requires.
            if (code < 0)
                return Win32.CallNextHookEx(this.hookHandle, code, wParam, lParam);
	
	        #endregion

	        // Include the description for the structure
	        Object obj = Marshal.PtrToStructure(lParam, this.lParamType);
	        // This throws if no handler is attached; it relies on the hook being installed only
	        // after a handler is added.
	        CallNextHook = HookEvent(this, new HookEventArgs(wParam, obj));

	
	        if(CallNextHook)
                return Win32.CallNextHookEx(this.hookHandle, code, wParam, lParam);

            // A nonzero return without calling the next hook stops other hooks and the target
            // window from seeing the message.
            return 1;
        }

        /// <summary>
        /// Install a new hook.
        /// </summary>
        private void InstallHook()
        {
            // If hook not already installed, install it now
            if (IntPtr.Zero == this.hookHandle)
            {
                // Get the module.
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                // The first module of the executing assembly supplies the instance handle that
                // SetWindowsHookEx requires for a low-level hook.
                Module mod = executingAssembly.GetModules()[0];

                // Get instace handle for that module so you can call SetWindowsHookEx
                IntPtr instance = Marshal.GetHINSTANCE(mod);
                if (instance == IntPtr.Zero)
                {
                    throw new Exception("Failed to get module handle. Hook was not installed.");
                }

                // Installs the hook only when no handle exists yet, so repeated calls keep a
                // single hook.
                this.hookHandle = Win32.SetWindowsHookEx(this.hookType, this.callback, instance, threadId);

                // Help make debugging more intuitive:
                if (IntPtr.Zero == this.hookHandle)
                    throw new Exception("Hook was not set");
            }
        }

        /// <summary>
        /// Remove the method from the HookEvent
        /// </summary>
        /// <param name="handler">Method to remove</param>
        protected void RemoveOnHookEvent(HookEventHandler handler)
        {
            this.HookEvent -= handler;
            // The hook is removed on any handler removal even if other handlers remain attached to
            // HookEvent.
            UninstallHook();
        }

        /// <summary>
        /// UnInstall the current hook.
        /// </summary>
        private void UninstallHook()
        {
            // Uninstall the hook
            if (IntPtr.Zero != this.hookHandle)
            {
	            // A failed unhook throws before the handle is cleared, so the handle stays set for
	            // a later attempt.
	            int result = Win32.UnhookWindowsHookEx(this.hookHandle);

	            // Help make debugging more intuitive:
	            if (0 == result)
		            throw new Exception("Unhook operation failed");

	            this.hookHandle = IntPtr.Zero;
	        }
        }

        #region Abstract Methods

        /// <summary>
        /// Method that should handle the event data from the native window
        /// </summary>
        /// <param name="sender">Instance of the WindowHook</param>
        /// <param name="e">Event Data relative to the hook</param>
        /// <returns>False if no further processing is needed and hook and the rest of hooks will be skip. True otherwise.</returns>
	    protected abstract Boolean ProcessHookData(object sender, HookEventArgs e);

        #endregion
    }
}
