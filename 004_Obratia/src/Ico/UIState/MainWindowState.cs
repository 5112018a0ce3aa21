/*
 * Restores and stores the main window's state, size and position through the application settings.
 * Load applies the window state first, then the width and height, then the top-left corner. Save
 * only writes a state other than Minimized, and only writes size and position while the window is
 * Normal. Because of this, a window closed while minimized or maximized comes back with its last
 * normal bounds.
 */
using System.Windows.Controls;
using System.Windows;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    public class MainWindowState : UIState<MainApplicationWindow>
    {
        public MainWindowState(MainApplicationWindow window) : base(window) {}

        public override void Load()
        {
            LoadState();
            LoadSize();
            LoadPosition();
        }

        public override void Save()
        {
            // A minimized state is never stored, so the window does not reopen minimized; the
            // previously stored state stays in effect.
            if (Element.WindowState != WindowState.Minimized)
            {
                Settings.Default.MainWindowState = Element.WindowState;
            }
            // A maximized or minimized window's size is not kept, so the last normal size survives.
            if (Element.WindowState == WindowState.Normal)
            {
                Settings.Default.MainWindowWidth = Element.ActualWidth;
                Settings.Default.MainWindowHeight = Element.ActualHeight;
            }
            if (Element.WindowState == WindowState.Normal)
            {
                Settings.Default.MainWindowLeft = Element.Left;
                Settings.Default.MainWindowTop = Element.Top;
            }
        }

        private void LoadState()
        {
            Element.WindowState = Settings.Default.MainWindowState;
        }

        private void LoadSize()
        {
            double width = Settings.Default.MainWindowWidth;
            // A stored size of zero or less is treated as unset, and the window keeps its current
            // rendered size instead.
            if (width <= 0)
            {
                width = Element.ActualWidth;
            }
            Element.Width = width;
            double height = Settings.Default.MainWindowHeight;
            if (height <= 0)
            {
                height = Element.ActualHeight;
            }
            Element.Height = height;
        }

        private void LoadPosition()
        {
            double left = Settings.Default.MainWindowLeft;
            double top = Settings.Default.MainWindowTop;
            // Only the top-left corner is checked against the virtual screen that spans all
            // monitors. For example, with a virtual screen starting at 0 and 1920 wide, a stored
            // left of 2500 is beyond it.
            bool isBeyondLeft = left < SystemParameters.VirtualScreenLeft || left > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth;
            bool isBeyondTop = top < SystemParameters.VirtualScreenTop || top > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
            if (isBeyondLeft || isBeyondTop)
            {
                // If either coordinate is off the virtual screen, both are reset, placing the
                // window at the top-left of the virtual screen origin.
                left = 0;
                top = 0;
            }
            Element.Left = left;
            Element.Top = top;
        }
    }
}
