using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;

namespace Obratia.Ico.UIState
{
    /// <summary>
    /// Base for saving and restoring the state of one file browser through its view model.
    /// </summary>
    public abstract class FileBrowserState : UIState<FileBrowser>
    {
        public FileBrowserState(FileBrowser fileBrowser) : base(fileBrowser){}

        protected FileBrowserViewModel FileBrowserViewModel
        {
            get { return Element.DataContext as FileBrowserViewModel; }
        }

        /// <summary>
        /// Nothing is restored while the browser has no view model yet; the task library calls
        /// Load again once the browser is loaded.
        /// </summary>
        public override void Load()
        {
            if (FileBrowserViewModel != null)
            {
                LoadSettings();
            }
        }

        public override void Save()
        {
            SaveSettings();
        }

        protected abstract void SaveSettings();

        protected abstract void LoadSettings();
    }
}
