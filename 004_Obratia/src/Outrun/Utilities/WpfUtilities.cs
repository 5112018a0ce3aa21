using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Obratia.Outrun.Utilities.WpfUtilities
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// Depth-first search that returns the first descendant of the given type, or null.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                    return (T)child;
                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }
    }

    public static class ApplicationExtensions
    {
        /// <summary>
        /// The application's active window, else its main window.
        /// </summary>
        public static Window ActiveWindow(this Application application)
        {
            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
        }
    }
}
