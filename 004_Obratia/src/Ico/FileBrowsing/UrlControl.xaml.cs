/*
 * Records the text of a TextBox as it changes. When the box loses focus with non-empty text and
 * the DataContext is a BookmarkInspectorViewModel, it queues a reset of the file browser folder
 * model's loaded status.
 */
using System.Windows;
using System.Windows.Controls;
using Obratia.Ico.Library;
using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing.ViewModel;
using System.Web;

namespace Obratia.Ico.FileBrowsing
{
    /// <summary>
    /// Interaction logic for UrlControl.xaml
    /// </summary>
    public partial class UrlControl : UserControl
    {
        /// <summary>
        /// TextChanged overwrites this on each edit, so it holds the latest text; a focus loss
        /// before any edit does nothing.
        /// </summary>
        string oldText = "";
        public UrlControl()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            oldText = box.Text;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && DataContext is BookmarkInspectorViewModel && oldText != "")
                {
                // ApplicationIdle priority runs the reset after pending input and rendering;
                // exceptions are caught and dropped.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Threading.ThreadStart(() => { try { (DataContext as BookmarkInspectorViewModel).FileBrowserFolderModel.ResetLoadedStatus(); } catch { } }));
                }
        }
    }
}
