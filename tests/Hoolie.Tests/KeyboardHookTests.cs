/*
 * Drives the low-level keyboard hook in two ways. Real key presses are typed with xdotool,
 * collected by KeyDown and found by TypeAndCatch. Synthetic key data is pushed through FedHook
 * straight into ProcessHookData, so the combined result of the handlers can be checked. The keys
 * list is filled from the hook callback and read by polling, so both sides take its lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MS.Internal.Hoolie;
using Xunit;

namespace Hoolie.Tests
{
    /// <summary>
    /// Keys typed on the X display with xdotool, caught by the low-level keyboard hook.
    /// </summary>
    public class KeyboardHookTests
    {
        private readonly List<KeyboardLLHook.KeyLLEventArgs> keys = new List<KeyboardLLHook.KeyLLEventArgs>();

        private bool KeyDown(object sender, KeyboardLLHook.KeyLLEventArgs e)
        {
            lock (this.keys)
            {
                this.keys.Add(e);
            }
            // Returning true lets the key go on. A handler that returns false blocks it, as the
            // last test shows.
            return true;
        }

        /// <summary>
        /// A hook whose key data comes from the test, handed to ProcessHookData as the native hook
        /// procedure hands it.
        /// </summary>
        private class FedHook : KeyboardLLHook
        {
            internal FedHook() : base(0)
            {
            }

            internal bool Feed(Win32.Message message, int virtualKey)
            {
                Win32.KBDLLHOOKCLASS data = new Win32.KBDLLHOOKCLASS();
                data.vkCode = virtualKey;
                // The message travels as wParam and the struct as lParam. Only vkCode is set, so
                // the scan code, flags and time are all zero.
                return this.ProcessHookData(this, new HookEventArgs(new IntPtr((int)message), data));
            }
        }

        private KeyboardLLHook.KeyLLEventArgs TypeAndCatch(string keys, int keyValue)
        {
            Bar.Run("xdotool", "key " + keys);
            KeyboardLLHook.KeyLLEventArgs caught = null;
            Bar.WaitFor(() =>
            {
                lock (this.keys)
                {
                    // The list is searched by key value rather than taking its first entry,
                    // because a chord such as ctrl+c can also record the Ctrl key on its own.
                    caught = this.keys.Find(e => e.KeyValue == keyValue);
                }
                return caught != null;
            });
            return caught;
        }

        [Fact]
        public void KeyPressesReachTheHandlerWithTheirModifiers()
        {
            KeyboardLLHook hook = new KeyboardLLHook(0);
            hook.AddOnKeyLLDown(this.KeyDown);
            KeyboardLLHook.KeyLLEventArgs a = this.TypeAndCatch("a", 0x41);
            KeyboardLLHook.KeyLLEventArgs c = this.TypeAndCatch("ctrl+c", 0x43);
            hook.RemoveOnKeyLLDown(this.KeyDown);

            // An unmodified key gives a KeyData equal to its virtual key, no modifiers, and a
            // Message of WM_KEYDOWN.
            Assert.Equal(0x41, a.KeyData);
            Assert.Equal(0x100, a.Message);
            Assert.Equal(0, (int)a.Modifiers);
            Assert.True(c.Control);
            Assert.False(c.Shift || c.Alt);
            Assert.Equal(0x20000043, c.KeyData);
            // Real key events carry a scan code, unlike FedHook's zeroed data.
            Assert.True(c.ScanCode > 0);
        }

        [Fact]
        public void RemovingTheLastHandlerUninstallsAndExtraRemovalsDoNotCountBelowZero()
        {
            KeyboardLLHook hook = new KeyboardLLHook(0);
            hook.AddOnKeyLLDown(this.KeyDown);
            hook.RemoveOnKeyLLDown(this.KeyDown);
            // This extra removal has no handler to remove. If it pushed the count below zero, the
            // next add would only bring it back to zero, no hook would be installed, and the wait
            // for d would time out.
            hook.RemoveOnKeyLLDown(this.KeyDown);
            Bar.Run("xdotool", "key b");
            Thread.Sleep(300);
            // No key arrives during the pause, which shows that removing the only handler took the
            // hook out.
            Assert.Empty(this.keys);

            hook.AddOnKeyLLDown(this.KeyDown);
            this.TypeAndCatch("d", 0x44);
            hook.RemoveOnKeyLLDown(this.KeyDown);
        }

        [Fact]
        public void AHandlerThatBlocksTheKeyBlocksItWhateverTheOthersReturn()
        {
            FedHook hook = new FedHook();
            KeyboardLLHook.KeyLLEventHandler block = delegate(object sender, KeyboardLLHook.KeyLLEventArgs e) { return false; };
            hook.AddOnKeyLLDown(block);
            hook.AddOnKeyLLDown(this.KeyDown);
            // The blocking handler runs first, yet KeyDown still sees the key, and that one false
            // result decides what Feed returns.
            bool passed = hook.Feed(Win32.Message.WM_KEYDOWN, 0x41);
            hook.RemoveOnKeyLLDown(this.KeyDown);
            hook.RemoveOnKeyLLDown(block);

            Assert.False(passed);
            Assert.Equal(0x41, Assert.Single(this.keys).KeyValue);
        }
    }
}
