using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Obratia.Outrun.Utilities.WpfUtilities
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// The first descendant of the given type, or null (HelperMethods.GetVisualChild).
        /// </summary>
        public static T FindVisualChild<T>(this Visual obj) where T : Visual
        {
            return Obratia.Ico.HelperMethods.GetVisualChild<T>(obj);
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
