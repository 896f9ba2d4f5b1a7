/*
 * Adds a GetDpi extension to Windows Forms screens that reads monitor DPI through Win32. It finds
 * the monitor containing a point one pixel inside the screen's top-left corner, then asks Shcore
 * for that monitor's DPI of the requested type.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Moto_DR_Player
{
    public static class ScreenExtensions
    {
        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([System.Runtime.InteropServices.In]System.Drawing.Point pt, [System.Runtime.InteropServices.In]uint dwFlags);

        [System.Runtime.InteropServices.DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor([System.Runtime.InteropServices.In]IntPtr hmonitor, [System.Runtime.InteropServices.In]DpiType dpiType, out uint dpiX, out uint dpiY);

        public static void GetDpi(this System.Windows.Forms.Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            var pnt = new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1);
            // Flag 2 makes the call return the nearest monitor when the point lies on no monitor,
            // so a monitor handle is always returned.
            var mon = MonitorFromPoint(pnt, 2/*MONITOR_DEFAULTTONEAREST*/);
            GetDpiForMonitor(mon, dpiType, out dpiX, out dpiY);
        }
    }
}
