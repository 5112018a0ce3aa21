/*
 * A ListBox that passes mouse-wheel scrolling on only while the vertical scrollbar inside its
 * template is shown and enabled, located once the template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;


namespace Obratia.Ico.CustomControls
{
    public class EnhancedListBox : ListBox
    {
        private ScrollBar verticalScrollbar;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Dig around in the templates to find the ScrollBar:
            Border border = VisualTreeHelper.GetChild(this, 0) as Border;
            // Walks a fixed template shape: the first child Border, its first child ScrollViewer,
            // whose template is applied so its panel exists, then that panel's third child taken
            // as the scrollbar; any other shape leaves it null or makes these calls throw.
            ScrollViewer scrollViewer = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
            scrollViewer.ApplyTemplate();
            DependencyObject scrollPanel = VisualTreeHelper.GetChild(scrollViewer, 0);
            verticalScrollbar = VisualTreeHelper.GetChild(scrollPanel, 2) as ScrollBar;    
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // With no scrollbar found, or one hidden or disabled, the wheel input is not handed to
            // the base wheel handling.
            if (verticalScrollbar != null)
            {
                if (verticalScrollbar.Visibility == System.Windows.Visibility.Visible && verticalScrollbar.IsEnabled == true)
                {
                    base.OnMouseWheel(e);
                }
            }
        }
    }
}
