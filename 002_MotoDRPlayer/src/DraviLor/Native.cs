using System;
using System.Runtime.InteropServices;

namespace Moto_DR_Player.DraviLor
{
    /// <summary>
    /// Win32 calls used to move windows in device pixels.
    /// </summary>
    static class Native
    {
        /// <summary>
        /// Moves and sizes a window in device pixels; x, y, cx and cy are screen coordinates and
        /// uFlags are the SWP_* flags (0 moves, sizes and re-orders after hWndInsertAfter).
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}
