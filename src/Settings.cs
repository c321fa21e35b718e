/*
 * Keeps the bar's preferences as named values under one subkey of the current user's registry, and
 * every property access reads or writes its value afresh. Reads go through Read, which opens the
 * subkey read-only and returns the given default when the subkey or value is missing or holds
 * another type. Writes go through Write, which creates the subkey on first use.
 */
using System;
using System.Drawing;
using Microsoft.Win32;

namespace MS.Internal.Hoolie
{
    /// <summary>
    /// The user's preferences for the bar, kept in the current user's registry.
    /// </summary>
    internal static class Settings
    {
        private const string strRegKey = @"Software\Hoolie";

        internal static Hub.USS4offMode ModeForOff
        {
            // Enums are kept as their int value. A boxed int given to SetValue is stored as a
            // DWORD, which reads back as an int, so the type test in Read matches.
            get { return (Hub.USS4offMode)Read("ModeForOff", (int)Hub.USS4offMode.Off); }
            set { Write("ModeForOff", (int)value); }
        }

        internal static Hub.USS4onMode ModeForOn
        {
            get { return (Hub.USS4onMode)Read("ModeForOn", (int)Hub.USS4onMode.Both); }
            set { Write("ModeForOn", (int)value); }
        }

        internal static bool MicPinned
        {
            get { return Read("MicPinned", 0) != 0; }
            set { Write("MicPinned", value ? 1 : 0); }
        }

        /// <summary>
        /// Where the bar was left; Point.Empty when it was never saved.
        /// </summary>
        internal static Point MicUILocation
        {
            get { return new Point(Read("MicUILocationX", 0), Read("MicUILocationY", 0)); }
            set
            {
                Write("MicUILocationX", value.X);
                Write("MicUILocationY", value.Y);
            }
        }

        internal static DateTime LastExited
        {
            // Stored as the tick count in a string value. With nothing saved, the default "0"
            // gives new DateTime(0), which is DateTime.MinValue.
            get { return new DateTime(long.Parse(Read("LastExited", "0"))); }
            set { Write("LastExited", value.Ticks.ToString()); }
        }

        private static T Read<T>(string name, T defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(strRegKey))
            {
                object value = (key != null) ? key.GetValue(name) : null;
                // A value of another kind is not converted. For example, a DWORD left under
                // LastExited fails the string test, so "0" is returned.
                return (value is T) ? (T)value : defaultValue;
            }
        }

        private static void Write(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strRegKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
