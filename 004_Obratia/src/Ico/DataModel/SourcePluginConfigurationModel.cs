/*
 * Keeps a file source step's FileList and its stored "configuration" in step in both directions.
 * ReadConfiguration fills FileList from the "files" entries and then subscribes to the list's
 * CollectionChanged. After that, each add, remove or replace calls UpdateConfiguration, which
 * rewrites "files" from the list and refreshes Summary. The isBeingUpdated flag keeps a load from
 * writing straight back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Obratia.Ico.Editor;
using Obratia.Ico.FileBrowsing;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// Settings model for a file source step; each entry in FileList becomes one entry (its "url")
    /// in the "files" list of the "configuration" property.
    /// </summary>
    public class SourcePluginConfigurationModel : PluginConfigurationModel
    {
        private ObservableCollection<UrlViewModel> fileList = new ObservableCollection<UrlViewModel>();
        private const string defaultSummary = "Drop files here";

        public SourcePluginConfigurationModel()
        {
            this.PluginType = PluginTypes.filesource;
            Graphics = Obratia.Ico.Library.LibraryViewModel.CreateSystemSourcesGraphics();
            Graphics.CurrentFormat = TreeViewItemGraphics.Format.Vector;
        }

        public ObservableCollection<UrlViewModel> FileList
        {
            get { return fileList; }
            set
            {
                if (fileList != value)
                {
                    fileList = value;

                    SendPropertyChanged("FileList");
                }
            }
        }

        private UrlViewModel selectedFile = null;
        public UrlViewModel SelectedFile
        {
            get { return selectedFile; }
            set
            {
                if (selectedFile != value)
                {
                    selectedFile = value;

                    SendPropertyChanged("SelectedFile");
                }
            }
        }

        public string Summary
        {
            get
            {
                // Gives the drop hint for no files, "1 File" for one, and the count otherwise, for
                // example "3 Files".
                if (FileList.Count == 0)
                {
                    return defaultSummary;
                }
                else if (FileList.Count == 1)
                {
                    return "1 File";
                }

                return FileList.Count + " Files";
            }
        }

        public override PluginConfigurationModel CreateCopy()
        {
            var result = base.CreateCopy();
            // After the base copy is made, the list is reloaded on this instance from its stored
            // configuration.
            ReadConfiguration();
            return result;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Loading here attaches the CollectionChanged handler, so edits to FileList are
            // written back only after Initialize has run.
            ReadConfiguration();
        }

        private bool isBeingUpdated = false;

        /// <summary>
        /// Rebuilds the "files" list from FileList, one {"url"} entry per file.
        /// </summary>
        private void UpdateConfiguration()
        {
            // Set while ReadConfiguration replaces the list, so no write-back happens in the
            // middle of a load.
            if (isBeingUpdated)
            {
                return;
            }

            if (this.ValuesProperty.hasProperty("configuration"))
            {
                var config = this.ValuesProperty.getProperties("configuration");

                // Only an existing "files" list is rewritten; without one nothing is stored,
                // though Summary is still refreshed.
                if (config.hasProperty("files"))
                {
                    var files = config.getList("files");
                    // The list is cleared and refilled in FileList's order, one properties set
                    // with a single "url" key per file.
                    files.Clear();
                    foreach (var file in FileList)
                    {
                        var property = new Obratia.Outrun.Properties();
                        property.set("url", file.UrlModel.Url);
                        files.Add(property);
                    }

                    SendPropertyChanged("FileList");
                }
            }

            SendPropertyChanged("Summary");
        }

        void FileList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateConfiguration();
        }

        /// <summary>
        /// Loads FileList from the stored configuration, with the change handler detached so the
        /// load does not write back.
        /// </summary>
        private void ReadConfiguration()
        {
            isBeingUpdated = true;
            // Detaches from the list about to be replaced, so that list's later changes no longer
            // reach UpdateConfiguration.
            this.FileList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FileList_CollectionChanged);

            // Starts from an empty list, which stays in place when there is no "configuration"
            // property.
            FileList = new ObservableCollection<UrlViewModel>();
            if (this.ValuesProperty.hasProperty("configuration"))
            {
                var config = this.ValuesProperty.getProperties("configuration");
                var newFileList = new ObservableCollection<UrlViewModel>();

                foreach (var file in config.getList("files"))
                {
                    var path = ((Obratia.Outrun.Properties)file).getString("url", string.Empty);
                    // Entries with an empty or missing "url" are skipped, so they drop out of the
                    // list and out of the stored "files" at the next write-back.
                    if (path.Equals(string.Empty) == false)
                    {
                        var url = new UrlModel();
                        url.Url = path;
                        newFileList.Add(new UrlViewModel() { UrlModel = url });
                    }
                }

                // Assigned through the field, bypassing the setter's equality check, and announced
                // explicitly.
                this.fileList = newFileList;
                SendPropertyChanged("FileList");
            }

            // Attaches to whichever list is current now, either the loaded one or the empty one.
            this.FileList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FileList_CollectionChanged);
            isBeingUpdated = false;
        }
    }
}
