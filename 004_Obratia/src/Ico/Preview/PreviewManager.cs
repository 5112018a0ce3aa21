/*
 * Provides one lazily created PreviewManager, reads preview folder paths from application settings
 * with folder tokens expanded, and opens preview windows. ShowPreviewWindow takes the output
 * folder and file name from the output properties and falls back to the expanded
 * DefaultPreviewOutputFolder for the folder. ToPreviewUrlViewModelList is static and maps URL view
 * models to preview view models.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using Obratia.Ico.DataModel;

namespace Obratia.Ico.Preview
{
    /// <summary>
    /// PreviewManager responsible for create, maintain and destroy of PreviewWindows
    /// This class is a singleton
    /// </summary>
    public class PreviewManager : FrameworkElement
    {
        /// <summary>
        /// Set on the first read of Instance and returned on every later read.
        /// </summary>
        private static PreviewManager instance;
        private List<PreviewWindow> previewWindows = new List<PreviewWindow>();

        /// <summary>
        /// Private, so instances come only from Instance.
        /// </summary>
        private PreviewManager()
        {
        }

        public static string DefaultPreviewSource
        {
            get
            {
                string folder = (string)Obratia.Ico.Properties.Settings.Default["DefaultPreviewSource"];
                // Each read replaces the %COMMONAPPDATA% token with the common application data
                // folder. The setter stores the value as given, so a path saved here is expanded
                // again on the next read.
                return folder.Replace("%COMMONAPPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
            set
            {
                Obratia.Ico.Properties.Settings.Default["DefaultPreviewSource"] = value;
            }
        }

        public static string DefaultPreviewOutputFolder
        {
            get
            {
                string folder = (string)Obratia.Ico.Properties.Settings.Default["DefaultPreviewOutputFolder"];
                // Each read replaces the %USERPROFILE% token with the current user's profile
                // folder, so "%USERPROFILE%\Previews" becomes a path under that profile.
                return folder.Replace("%USERPROFILE%", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            }
            set
            {
                Obratia.Ico.Properties.Settings.Default["DefaultPreviewOutputFolder"] = value;
            }
        }

        public static PreviewManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PreviewManager();
                }
                return instance;
            }
        }

        #region public methods

        public void ShowPreviewWindow(SubmissionDataModel sdm, Obratia.Outrun.Properties outputProps)
        {
            PreviewWindow previewWindow = new PreviewWindow(sdm);
            // The expanded default output folder is passed as the fallback value for the "folder"
            // key.
            previewWindow.Filepath = outputProps.getString("folder", DefaultPreviewOutputFolder);
            previewWindow.Filename = outputProps.getString("filename", "Previewfile");
            // The window title mirrors the chosen filename.
            previewWindow.Title = previewWindow.Filename;
            // Show opens the window without blocking, so this method returns while the preview
            // stays open.
            previewWindow.Show();
        }

        public static List<Editor.PreviewUrlViewModel> ToPreviewUrlViewModelList(List<Editor.UrlViewModel> list)
        {
            List<Editor.PreviewUrlViewModel> viewModelList = new List<Editor.PreviewUrlViewModel>();

            foreach (Editor.UrlViewModel viewmodel in list)
            {
                // Each new entry wraps the same UrlModel as its source item, so the output keeps
                // the input's order and count.
                viewModelList.Add(new Editor.PreviewUrlViewModel(viewmodel.UrlModel));
            }
            return viewModelList;
        }
        #endregion

        private void previewWindow_Closed(object sender, System.EventArgs e)
        {
        }
    }
}
