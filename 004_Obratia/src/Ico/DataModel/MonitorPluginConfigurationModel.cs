/*
 * Holds the settings of a monitor-source plugin and keeps an editable FileList of URLs in step
 * with the single "url" value under configuration/manager-configuration in ValuesProperty.
 * ReadConfiguration rebuilds the list from that value and only then attaches a change handler.
 * From then on, each change to the list writes the first entry's URL back. CreateCopy re-reads
 * both the original and the copy, and IsConfiguredForISEQ reads the image-sequence flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Obratia.Outrun;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.Library;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    public class MonitorPluginConfigurationModel : PluginConfigurationModel
    {
        #region Data Bound Properties

        /// <summary>
        /// The write-back handler is attached only in ReadConfiguration, not by this setter.
        /// </summary>
        public ObservableCollection<UrlModel> FileList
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
        /// <summary>
        /// Until ReadConfiguration runs, this first list has no write-back handler attached.
        /// </summary>
        private ObservableCollection<UrlModel> fileList = new ObservableCollection<UrlModel>();

        #endregion

        public MonitorPluginConfigurationModel() 
        {
            PluginType = PluginTypes.monitorsource;
            Graphics = LibraryViewModel.CreateSystemSourcesGraphics();
            Graphics.CurrentFormat = TreeViewItemGraphics.Format.Vector;
        }

        #region ISEQ support
        /// <summary>
        /// Returns false when configuration or plugin-configuration is absent, and image-sequence
        /// defaults to false when that key is missing.
        /// </summary>
        public bool IsConfiguredForISEQ
        {
            get
            {
                if (ValuesProperty.hasProperty("configuration"))
                {
                    Properties configuration = ValuesProperty.getProperties("configuration");
                    if (configuration.hasProperty("plugin-configuration"))
                    {
                        Obratia.Outrun.Properties pluginConfiguration =
                            configuration.getProperties("plugin-configuration");

                            return pluginConfiguration.getBoolean("image-sequence", false);
                    }
                }

                return false;
            }
        }
        #endregion

        /// <summary>
        /// ReadConfiguration runs on this instance and on the copy after the copy is made, so each
        /// has its own FileList.
        /// </summary>
        public override PluginConfigurationModel CreateCopy()
        {
            PluginConfigurationModel copy = base.CreateCopy();

            ReadConfiguration();

            // The "as" cast yields null if the base returns another type; in that case only this
            // instance is re-read.
            MonitorPluginConfigurationModel monitorCopy = copy as MonitorPluginConfigurationModel;
            if (monitorCopy != null)
                monitorCopy.ReadConfiguration();

            return copy;
        }

        #region read/write configuration

        private void ReadConfiguration()
        {
            // Unhooks the old list before replacing it, so later edits to that list no longer
            // write into the values. Removing a handler that was never added does nothing.
            FileList.CollectionChanged -= this.FileList_CollectionChanged;
            // This is a new instance, so the setter always raises a FileList change here.
            FileList = new System.Collections.ObjectModel.ObservableCollection<UrlModel>();
            if (ValuesProperty.hasProperty("configuration"))
            {
                Properties configurationProperties = ValuesProperty.getProperties("configuration");
                Properties managerProperties = configurationProperties.getProperties("manager-configuration");
                if (managerProperties.hasProperty("url"))
                {
                    string url = managerProperties.getString("url", string.Empty);
                    // An empty url leaves the list empty, but the change notification below is
                    // still sent whenever the url key exists.
                    if (!url.Equals(string.Empty))
                    {
                        UrlModel uri = new UrlModel();
                        uri.Url = url;
                        // No handler is attached to the new list yet, so filling it does not
                        // trigger a write-back of the same URL.
                        fileList.Add(uri);
                        System.Console.WriteLine("fileName: " + uri.Name);
                    }
                    SendPropertyChanged("FileList");
                }
            }
            // Attached only after the list is filled. From here on, every Add or Remove on this
            // list updates the stored url.
            FileList.CollectionChanged += new NotifyCollectionChangedEventHandler(FileList_CollectionChanged);
        }

        void FileList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // If the values have no configuration section, the list change is neither stored nor
            // announced. Example: for the list [a, b], the stored url is a's; after a is removed,
            // it becomes b's.
            if (ValuesProperty.hasProperty("configuration"))
            {
                Properties configurationProperties = ValuesProperty.getProperties("configuration");
                Properties managerProperties = configurationProperties.getProperties("manager-configuration");

                // Removing every entry stores an empty url; only the
                // first entry is ever stored.
                if (FileList.Count > 0)
                {
                    // Only a single url is supported currently.
                    managerProperties.set("url", this.FileList[0].Url);
                }
                else
                {
                    managerProperties.set("url", string.Empty);
                }
                SendPropertyChanged("FileList");
            }
        }
        #endregion
    }
}
