/*
 * Warning dialog whose message is set by the caller, along with the name of a settings property.
 * When the user confirms with the "don't show again" box checked, that setting is set to false and
 * saved at once. OK closes the dialog with a true result and Cancel with false. The window is its
 * own DataContext so its XAML can bind to SystemWarningImage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;

using Obratia.Ico.Properties;

namespace Obratia.Ico
{
    /// <summary>
    /// Interaction logic for WarningWindow.xaml
    /// </summary>
    public partial class WarningWindow : Window
    {
        public WarningWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        public string WarningMessage
        {
            set {warningMessageTextBlock.Text = value;}
        }

        public string WarningProperty
        {
            set {warningProperty = value;}
        }
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats an indeterminate (null)
            // box as unchecked.
            if(true == dontShowAgainButton.IsChecked && true == dontShowAgainButton.IsChecked)
            {
                // WarningProperty must name an existing settings property; the indexer looks the
                // setting up by that name. Saving here persists the choice immediately rather than
                // waiting for any later save.
                Settings.Default[warningProperty] = false;
                Settings.Default.Save();
            }
            DialogResult = true;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public ImageSource SystemWarningImage
        {
            get
            {
                Icon icon = SystemIcons.Warning;
                // A new BitmapSource is built from the system warning icon on every get.
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        private string warningProperty = string.Empty;
    }
}
