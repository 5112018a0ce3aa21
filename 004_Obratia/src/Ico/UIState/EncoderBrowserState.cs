/*
 * Saves and restores the encoder browser's selected encoder, by name, and its search text in the
 * application settings.
 */
using System.Linq;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    /// <summary>
    /// Persists the encoder browser's selected encoder and search text across sessions.
    /// </summary>
    public class EncoderBrowserState : FileBrowserState
    {
        public EncoderBrowserState(FileBrowser encoderBrowser) : base(encoderBrowser){}

        protected override void SaveSettings()
        {
            // Stays empty when there is no view model or nothing is selected.
            string currentEncoderName = string.Empty;
            if (FileBrowserViewModel != null && FileBrowserViewModel.SelectedFileViewModel != null)
            {
                currentEncoderName = FileBrowserViewModel.SelectedFileViewModel.Name;
            }
            Settings.Default.EncoderBrowserSelectedEncoder = currentEncoderName;

            if (null != FileBrowserViewModel)
            {
                Settings.Default.EncoderBrowserSearchString = FileBrowserViewModel.SearchString;
            }
        }

        protected override void LoadSettings()
        {
            string selectedEncoder = Settings.Default.EncoderBrowserSelectedEncoder;
            // Only file items are searched, and the first whose name equals the saved one is used;
            // if none matches, no selection is made.
            FileBrowserFileViewModel viewModel = FileBrowserViewModel.FileBrowserListedItems.OfType<FileBrowserFileViewModel>().
                                                 Where(viewModel1 => viewModel1.Name == selectedEncoder).FirstOrDefault();

            if (null != viewModel)
            {
                // The data grid and the list box are both set so that the two views agree on the
                // selection.
                Element.fileDataGrid.Focus();
                Element.fileDataGrid.SelectedItem = viewModel;
                Element.fileListBoxControl.SelectedItem = viewModel;
            }

            // Restored whether or not a saved encoder was found.
            FileBrowserViewModel.SearchString = Settings.Default.EncoderBrowserSearchString;
        }
    }
}
