/*
 * Declares the user32 calls that read and set a window's size and position, along with the
 * WINDOWPLACEMENT struct they use, which relies on POINT and RECT from
 * OMInterfaces.WindowPlacement.
 */
using System;
using System.Runtime.InteropServices;
using OMInterfaces.WindowPlacement;

namespace OMSettings
{
    internal static class NativeMethods
    {
        // Use PInvoke to save and set window placement (size and position) 
        [DllImport("user32.dll")]
        internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
    }

    [Serializable]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 expects length to hold the struct's byte size.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
