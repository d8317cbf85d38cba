/*
 * Saves and restores a window's position, size and state as one text value. RestoreBounds keeps
 * the normal-state rectangle even while the window is maximized. Restoring therefore sets that
 * rectangle first and maximizes afterwards, so un-maximizing returns to it. Invariant culture
 * keeps the numbers parseable under any locale.
 */
using System;
using System.Globalization;
using System.Windows;

namespace UtilityLib
{
    /// <summary>
    /// Keeps a window's place, size and state as a string: "left,top,width,height;state".
    /// </summary>
    public static class WindowPlacement
    {
        public static string GetPlacement(Window window)
        {
            return string.Format("{0};{1}", window.RestoreBounds.ToString(CultureInfo.InvariantCulture), window.WindowState);
        }

        public static void SetPlacement(Window window, string placement)
        {
            // Null or empty text, as on a first run, leaves the window's own startup placement in
            // place.
            if (string.IsNullOrEmpty(placement)) return;

            var parts = placement.Split(';');
            var bounds = Rect.Parse(parts[0]);
            // Without Manual, WPF would replace Left and Top with its startup location.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
            // Only Maximized is restored; a saved Minimized comes back as a normal window.
            if (parts[1] == WindowState.Maximized.ToString())
            {
                window.WindowState = WindowState.Maximized;
            }
        }
    }
}
