namespace Obratia.Ico.CustomControls
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;

    public class MouseUtilities
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);
                
        /// <summary>
        /// Returns the position of the mouse pointer relative to the given visual.
        /// </summary>
        /// <param name="relativeTo">The Visual to use as the origin of the coordinate space.</param>
        /// <returns>The mouse's coordinates in a window.</returns>
        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse = new Win32Point();
            // The position is in screen pixels, and GetCursorPos's result is not checked.
            GetCursorPos(ref mouse);

            // The visual must be shown inside an HwndSource, or the cast or the Handle access
            // fails.
            HwndSource presentationSource = (HwndSource)PresentationSource.FromVisual(relativeTo);
            ScreenToClient(presentationSource.Handle, ref mouse);
            Point clientPoint = presentationSource.CompositionTarget.TransformFromDevice.Transform(new Point(mouse.X, mouse.Y));
            GeneralTransform transform = relativeTo.TransformToAncestor(presentationSource.RootVisual);
            // This is the visual's origin within the root, which is subtracted from the cursor. A
            // cursor at (150, 80) with the visual at (100, 50) gives (50, 30).
            Point mousePositionRelativeToRoot = transform.Transform(new Point(0, 0));

            return new Point(clientPoint.X - mousePositionRelativeToRoot.X, clientPoint.Y - mousePositionRelativeToRoot.Y);
        }

        public MouseUtilities()
        {
        }

        #region Nested Types

        /// <summary>
        /// Holds the X/Y coordinates of a Win32 point
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            /// <summary>
            /// Sequential layout of two 32-bit integers matches the POINT structure that both
            /// user32 calls fill in.
            /// </summary>
            public Int32 X;
            public Int32 Y;
        };
        #endregion // Nested Types
    }
}
