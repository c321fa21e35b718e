using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hoolie.Tests
{
    /// <summary>
    /// The bar as the program starts it (BootStrapper.Main), on a UI thread of its own, once per
    /// test run; tests reach it on that thread through Invoke.
    /// </summary>
    internal static class Bar
    {
        private static readonly object startLock = new object();
        private static Thread uiThread;

        internal static HoolieUI Start()
        {
            lock (startLock)
            {
                if (uiThread == null)
                {
                    // As the README's start command does, register the caret-tracking stand-in.
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\CaretTracking"))
                    {
                        key.SetValue("CaretTrackingHook", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libCaretTracking.so"));
                    }
                    Settings.MicPinned = false;
                    Settings.MicUILocation = Point.Empty;
                    // The bar is created on the UI thread before any other thread touches HoolieUI.
                    ManualResetEvent created = new ManualResetEvent(false);
                    uiThread = new Thread(delegate()
                    {
                        HoolieUI bar = HoolieUI.Instance;
                        created.Set();
                        Application.Run(bar);
                    });
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.IsBackground = true;
                    uiThread.Start();
                    created.WaitOne();
                    WaitFor(() => HoolieUI.Instance.IsHandleCreated);
                    WaitFor(() => Invoke(() => HoolieUI.Instance.Visible && HoolieUI.Instance.Opacity == 1.0 && HoolieUI.Instance.CaretTracker != null));
                }
            }
            return HoolieUI.Instance;
        }

        internal static T Invoke<T>(Func<T> function)
        {
            return (T)HoolieUI.Instance.Invoke(function);
        }

        internal static void Invoke(Action action)
        {
            HoolieUI.Instance.Invoke(action);
        }

        internal static void WaitFor(Func<bool> condition, int timeoutMilliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A click on the middle of an element of the bar, through HandleMouseClick as OnMouseUp
        /// calls it.
        /// </summary>
        internal static void Click(Rectangle element)
        {
            Type mousePosition = typeof(HoolieUI).GetNestedType("HoolieMousePosition", BindingFlags.NonPublic);
            MethodInfo handleMouseClick = mousePosition.GetMethod("HandleMouseClick", BindingFlags.NonPublic | BindingFlags.Static);
            Point middle = new Point(element.Left + (element.Width / 2), element.Top + (element.Height / 2));
            Invoke(() => handleMouseClick.Invoke(null, new object[] { middle }));
        }

        /// <summary>
        /// Switches mode as a user command would, and waits for the UI to follow.
        /// </summary>
        internal static void SetMode(ModeSwitch.Modes mode)
        {
            Invoke(() => ModeSwitch.SwitchModes(mode, true));
        }

        /// <summary>
        /// Runs a program (xdotool, say) to its end and gives what it printed.
        /// </summary>
        internal static string Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        internal static object Field(object target, string name)
        {
            Type type = (target as Type) ?? target.GetType();
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | ((target is Type) ? BindingFlags.Static : BindingFlags.Instance);
            return type.GetField(name, flags).GetValue((target is Type) ? null : target);
        }
    }
}
