/*
 * Holds the editor-side settings of an image sequence source plugin and keeps them in step with
 * the plugin's stored "configuration"/"sequences" property list. ReadConfiguration, run by
 * Initialize and CreateCopy, loads that list into FileList and the shared numeric and flag fields
 * while isBeingUpdated is set, then attaches a CollectionChanged handler to FileList. After that,
 * each change to FileList and each successfully parsed setting runs UpdateConfiguration, which
 * rebuilds the stored sequences list from FileList. It writes the same shared settings into every
 * entry and drops files that reduce to an already listed sequence. The string properties parse
 * user input and always raise change notifications so bound views refresh.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Obratia.Ico.Editor;
using System.Windows;
using System.Text.RegularExpressions;
using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing;
using Obratia.Outrun;
using ICO = Obratia.Ico.DataModel;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// PluginType is fixed to iseqsource in the constructor; the stored configuration is read from
    /// and written to the inherited ValuesProperty.
    /// </summary>
    public class ImageSequenceSourcePluginConfigurationModel : PluginConfigurationModel
    {
        /// <summary>
        /// Replaced wholesale by ReadConfiguration; the CollectionChanged handler is attached to
        /// whichever list the field holds when ReadConfiguration finishes.
        /// </summary>
        private ObservableCollection<UrlViewModel> fileList = new ObservableCollection<UrlViewModel>();
        private const string defaultSummary = "Drop images here";

        public ImageSequenceSourcePluginConfigurationModel()
        {
            this.PluginType = PluginTypes.iseqsource;
            Graphics = Obratia.Ico.Library.LibraryViewModel.CreateSystemSourcesGraphics();
            Graphics.CurrentFormat = TreeViewItemGraphics.Format.Vector;
        }

        /// <summary>
        /// The setter only swaps the reference and notifies; the CollectionChanged subscription
        /// that drives rebuilds is attached by ReadConfiguration.
        /// </summary>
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

        /// <summary>
        /// -1 means no explicit frame rate; it is written into every sequence as a double, so -1.0
        /// is stored when no frame rate was set.
        /// </summary>
        private float framerate = -1.0f;
        /// <summary>
        /// Returns the files whose IsSelected is true, or null instead of an empty list when none
        /// are, so callers must check for null.
        /// </summary>
        public List<UrlViewModel> SelectedFiles
        {
            get
            {
                var result = from UrlViewModel file in FileList where file.IsSelected == true select file;

                if (result.Count() > 0)
                {
                    return result.ToList();
                }

                return null;
            }

        }

        /// <summary>
        /// Counts FileList entries: 0 gives the drop hint, 1 gives "1 Sequence", 3 gives "3
        /// Sequences". UpdateConfiguration raises Summary after each rebuild.
        /// </summary>
        public string Summary
        {
            get
            {
                if (FileList.Count == 0)
                {
                    return defaultSummary;
                }
                else if (FileList.Count == 1)
                {
                    return "1 Sequence";
                }

                return FileList.Count + " Sequences";
            }
        }

        private bool encodeWhileIngest = false;
        public bool EncodeWhileIngest
        {
            get { return encodeWhileIngest; }
            set
            {
                // Unlike the numeric settings, this setter rebuilds and notifies on every set,
                // even when the value is unchanged.
                encodeWhileIngest = value;
                UpdateConfiguration();
                SendPropertyChanged("EncodeWhileIngest");
            }
        }

        private int ewiWaits;
        public string EwiWaits
        {
            get { return ewiWaits.ToString(); }
            set
            {
                int convertedValue;
                // Input that does not parse as an integer keeps the old value and skips the
                // rebuild, but the notification still fires so a bound box reads the old number
                // back; e.g. "abc" typed over 5 shows 5 again.
                bool success = Int32.TryParse(value, out convertedValue);
                if (success)
                {
                    ewiWaits = convertedValue;
                    UpdateConfiguration();
                }
                SendPropertyChanged("EwiWaits");
            }
        }

        private int ewiNumWaits;
        public string EwiNumWaits
        {
            get { return ewiNumWaits.ToString(); }
            set
            {
                int convertedValue;
                bool success = Int32.TryParse(value, out convertedValue);
                if (success)
                {
                    ewiNumWaits = convertedValue;
                    UpdateConfiguration();
                }
                SendPropertyChanged("EwiNumWaits");
            }
        }

        /// <summary>
        /// Starts at 0 here and also falls back to 0 on load when the key is absent.
        /// </summary>
        private int safetyFiles = 0;
        public string SafetyFiles
        {
            get { return safetyFiles.ToString(); }
            set
            {
                int convertedValue;
                bool success = Int32.TryParse(value, out convertedValue);
                if (success)
                {
                    safetyFiles = convertedValue;
                    UpdateConfiguration();
                }
                SendPropertyChanged("SafetyFiles");
            }
        }

        private bool defaultFramerate = true;
        public string Framerate
        {
            get
            {
                // Shows "default" until a frame rate other than -1 has been parsed or loaded;
                // after that the raw float is shown.
                if (defaultFramerate)
                {
                    return "default";
                }
                else
                {
                    return framerate.ToString();
                }
            }
            set
            {
                float convertedValue;
                bool success = float.TryParse(value, out convertedValue);
                if (success)
                {
                    // Only a value other than -1 clears the default flag; a parsed -1 is stored
                    // but leaves the flag as it was.
                    if (convertedValue != -1.0f)
                    {
                        defaultFramerate = false;
                    }

                    framerate = convertedValue;
                    UpdateConfiguration();
                }

                SendPropertyChanged("Framerate");
            }
        }

        /// <summary>
        /// Written into a sequence only when above 0; on load a missing key gives 1.
        /// </summary>
        private int maxSequenceIncrease;
        public string MaxSequenceIncrease
        {
            get { return maxSequenceIncrease.ToString(); }
            set
            {
                int convertedValue;
                bool success = Int32.TryParse(value, out convertedValue);
                if (success)
                {
                    maxSequenceIncrease = convertedValue;
                    UpdateConfiguration();
                }
                SendPropertyChanged("MaxSequenceIncrease");
            }
        }

        public override PluginConfigurationModel CreateCopy()
        {
            var result = base.CreateCopy();
            // After the base copy is taken, this instance reloads its own fields and FileList from
            // ValuesProperty.
            ReadConfiguration();
            return result;
        }

        public override void Initialize()
        {
            base.Initialize();
            // ReadConfiguration also attaches the FileList handler that drives every later
            // rebuild.
            ReadConfiguration();
        }

        /// <summary>
        /// True only while ReadConfiguration runs, so the EncodeWhileIngest setter and list swaps
        /// made during loading do not rebuild the stored sequences from half-loaded fields.
        /// </summary>
        private bool isBeingUpdated = false;

        /// <summary>
        /// Apart from raising Summary, does nothing unless ValuesProperty has "configuration" with
        /// a "sequences" entry. The stored list is cleared and refilled in FileList order, so its
        /// entries mirror the current files and the current shared settings.
        /// </summary>
        private void UpdateConfiguration()
        {
            if (isBeingUpdated)
            {
                return;
            }

            if (this.ValuesProperty.hasProperty("configuration"))
            {
                var config = this.ValuesProperty.getProperties("configuration");

                if (config.hasProperty("sequences"))
                {
                    var sequences = config.getList("sequences");
                    sequences.Clear();
                    var sequenceTable = new Dictionary<string, bool>();

                    // Duplicates are collected and removed after the loop because removing from
                    // FileList while enumerating it would throw.
                    var duplicates = new List<UrlViewModel>();

                    foreach(var file in FileList)
                    {
                        // Two URLs in the same folder whose file names differ only in digits and
                        // dashes count as the same sequence, e.g. "shot_0001.png" and
                        // "shot_0100.png" both reduce to "shot_.png"; only the first is kept.
                        if (sequenceTable.ContainsKey(Regex.Replace(file.UrlModel.Url, @"[\d-](?=[^/\\]*$)", string.Empty)))
                        {
                            duplicates.Add(file);
                        }
                        else
                        {
                            // The stripped URL is the key, so the first file of each sequence is
                            // kept and later matches go to duplicates.
                            sequenceTable.Add(Regex.Replace(file.UrlModel.Url, @"[\d-](?=[^/\\]*$)", string.Empty), true);

                            // Every kept sequence gets the same shared settings; this model has no
                            // per-file values.
                            var property = new Obratia.Outrun.Properties();
                            property.set("start-file-url", file.UrlModel.Url);
                            
                            if (maxSequenceIncrease > 0)
                            {
                                property.set("max-sequence-number-increase", maxSequenceIncrease);
                            }
                            property.set("framerate", (double)framerate);
                            property.set("num-safety-files", safetyFiles);
                            property.set("encode-while-ingest", encodeWhileIngest);
                            property.set("encode-while-ingest-num-waits", ewiNumWaits);
                            property.set("encode-while-ingest-waits", ewiWaits);
                            sequences.Add(property);
                        }
                    }

                    foreach (var duplicate in duplicates)
                    {
                        FileList.Remove(duplicate);
                    }

                    // Raised even when nothing was removed so bound lists refresh.
                    SendPropertyChanged("FileList");
                }
            }

            SendPropertyChanged("Summary");
        }

        /// <summary>
        /// Attached in ReadConfiguration; any add, remove, move or replace in FileList triggers a
        /// full rebuild.
        /// </summary>
        void FileList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateConfiguration();
        }

        /// <summary>
        /// Settings are read from every sequence in turn, so the last sequence's values win; e.g.
        /// framerates 25 then 30 leave 30.
        /// </summary>
        private void ReadConfiguration()
        {
            isBeingUpdated = true;
            // Detached before the list is replaced; it is attached again at the end to whatever
            // list FileList then holds.
            this.FileList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FileList_CollectionChanged);
 
            // Starts from an empty list, so FileList stays empty when no configuration exists.
            FileList = new ObservableCollection<UrlViewModel>();
            if (this.ValuesProperty.hasProperty("configuration"))
            {
                var config = this.ValuesProperty.getProperties("configuration");
                var sequences = config.getList("sequences");

                var newFileList = new ObservableCollection<UrlViewModel>();

                foreach (var seq in sequences)
                {
                    var path = ((Obratia.Outrun.Properties)seq).getString("start-file-url", string.Empty);
                    // Entries with an empty start-file-url add no file, but their settings are
                    // still read below.
                    if (path.Equals(string.Empty) == false)
                    {
                        var url = new UrlModel();
                        url.Url = path;
                        // A missing ftp-ssl-mode gives 1.
                        url.SslMode = (int)((Obratia.Outrun.Properties)seq).getInt("ftp-ssl-mode", 1);
                        var urlModel = new UrlViewModel() { UrlModel = url };
                        newFileList.Add(urlModel);
                    }

                    this.ewiNumWaits = (int)((Obratia.Outrun.Properties)seq).getInt("encode-while-ingest-num-waits", 5);
                    this.ewiWaits = (int)((Obratia.Outrun.Properties)seq).getInt("encode-while-ingest-waits", 5);
                    this.maxSequenceIncrease = (int)((Obratia.Outrun.Properties)seq).getInt("max-sequence-number-increase", 1);
                    this.safetyFiles = (int)((Obratia.Outrun.Properties)seq).getInt("num-safety-files", 0);
                    framerate = (float)((Obratia.Outrun.Properties)seq).getDouble("framerate", -1.0d);
                    if (framerate != -1.0f)
                    {
                        defaultFramerate = false;
                    }
                    SendPropertyChanged("Framerate");
                    // Goes through the setter; because isBeingUpdated is set, its
                    // UpdateConfiguration call returns at once.
                    EncodeWhileIngest = ((Obratia.Outrun.Properties)seq).getBoolean("encode-while-ingest", (false));
 
                }

                // Assigned to the field rather than the property, so no FileList notification
                // fires until the batch below.
                this.fileList = newFileList;

               SendPropertyChanged("EwiNumWaits");
               SendPropertyChanged("EwiWaits");
               SendPropertyChanged("MaxSequenceIncrease");
               SendPropertyChanged("SafetyFiles");
               SendPropertyChanged("Framerate");
               SendPropertyChanged("FileList");
            }

            this.FileList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FileList_CollectionChanged);
            isBeingUpdated = false;
        }
    }
}
