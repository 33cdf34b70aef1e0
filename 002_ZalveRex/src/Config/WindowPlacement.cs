using System;
using System.Globalization;
using System.Windows;

namespace ZalveRex.Config
{
    /// <summary>
    /// Writes a window's normal bounds and state as "left,top,width,height;state", and reads them
    /// back. The empty string leaves the window as it is.
    /// </summary>
    public static class WindowPlacement
    {
        public static string GetPlacement(Window window)
        {
            return window.RestoreBounds.ToString(CultureInfo.InvariantCulture) + ";" + window.WindowState;
        }

        public static void SetPlacement(Window window, string placement)
        {
            if (string.IsNullOrEmpty(placement)) return;

            var parts = placement.Split(';');
            var bounds = Rect.Parse(parts[0]);
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
            var state = (WindowState)Enum.Parse(typeof(WindowState), parts[1]);
            window.WindowState = state == WindowState.Minimized ? WindowState.Normal : state;
        }
    }
}
