/*
 * Declares user32 window functions; the bool results are marshalled as the 4-byte Win32 BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace Obratia.Outrun.Utilities.LocalSystem
{
    /// <summary>
    /// The user32 window calls the single instance check uses.
    /// </summary>
    public static class Win32
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// The return tells whether the window was visible before, not whether the call succeeded.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UpdateWindow(IntPtr hWnd);

        /// <summary>
        /// CharSet.Auto binds SendMessageW on Unicode Windows; what the result means depends on the
        /// message sent.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
