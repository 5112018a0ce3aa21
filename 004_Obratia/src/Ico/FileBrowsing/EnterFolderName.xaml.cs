/*
 * A dialog that asks for the name of a new folder under a parent folder. Editing the text enables
 * the create button only when the name is non-empty and no directory of that name already exists
 * under the parent's LocalPath. Create stores the name and closes. After the window closes,
 * callers read OkSelected and FolderName.
 */
using System.IO;
using Obratia.Ico.DataModel;
using System.Windows;
using System.Windows.Controls;

namespace Obratia.Ico.FileBrowsing
{
    /// <summary>
    /// Interaction logic for EnterFolderName.xaml
    /// </summary>
    public partial class EnterFolderName : Window
    {
        private string folderName;
        UrlModel parentFolder;

        public EnterFolderName(UrlModel parentFolder)
        {
            this.parentFolder = parentFolder;
            InitializeComponent();
        }

        private void folderNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // For example, with LocalPath "C:\data" and the text "new", the code checks
            // "C:\data\new". No folder is created here.
            if ((folderNameTextBox.Text == "") || (Directory.Exists(parentFolder.LocalPath + Path.DirectorySeparatorChar + folderNameTextBox.Text))) {
                createFolderButton.IsEnabled = false;
            }
            else
                createFolderButton.IsEnabled = true;
        }

        private void createFolderButton_Click(object sender, RoutedEventArgs e)
        {
            folderName = folderNameTextBox.Text;
            Close();
        }

        private void cancelFolderButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public string FolderName
        {
            get
            {
                return folderName;
            }
        }
    
        /// <summary>
        /// This is true only after a create click. Cancelling or closing the window another way
        /// leaves folderName null.
        /// </summary>
        public bool OkSelected {
            get { return folderName != null; } }
    }
}
