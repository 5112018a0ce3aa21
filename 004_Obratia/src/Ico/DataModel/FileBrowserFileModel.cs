/*
 * Bindable model of one file entry in a file browser: name, URL, size, time, and flags for editing
 * and system delete. Each setter raises a change notification only when the value actually
 * differs. Size and Time are set only through the constructors. A nested holder keeps content that
 * may be loaded later and marks itself loaded once any value is assigned.
 */
using System;
using System.Windows.Threading;
using Obratia.Outrun;
using Obratia.Ico.FileBrowsing;

namespace Obratia.Ico.DataModel
{
    [Serializable]
    public class FileBrowserFileModel : DataModelBase
    {
        #region Data Bound Properties
        private bool isEditable = false;
        /// <summary>
        /// False until set. A notification is sent only when the value changes.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return isEditable;
            }
            set
            {
                if (isEditable != value)
                {
                    isEditable = value;
                    SendPropertyChanged("IsEditable");
                }
            }
        }

        private bool isSystemDeleteEnabled = false;
        public bool IsSystemDeleteEnabled
        {
            get
            {
                return isSystemDeleteEnabled;
            }
            set
            {
                if (isSystemDeleteEnabled != value)
                {
                    isSystemDeleteEnabled = value;
                    SendPropertyChanged("IsSystemDeleteEnabled");
                }
            }
        }
        
        #endregion

        #region Construction
        /// <summary>
        /// Size and Time stay at 0 here, and Data starts as an empty, unloaded holder.
        /// </summary>
        public FileBrowserFileModel(string fileName, UrlModel url)
        {
            this.FileName = fileName;
            this.Url = url;
            data = new FileBrowserFileData();
        }

        /// <summary>
        /// Setting the properties here can raise change notifications during construction, because
        /// each value is compared with the field's default.
        /// </summary>
        public FileBrowserFileModel(string fileName, UrlModel url, long size, int time)
        {
            this.FileName = fileName;
            this.Size = size;
            this.Time = time;
            this.Url = url;
            data = new FileBrowserFileData();
        }

	    #endregion

        #region Properties
        private string fileName;
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                if (fileName != value)
                {
                    fileName = value;
                    SendPropertyChanged("FileName");
                }
            }
        }

        private long size;
        public long Size
        {
            get
            {
                return size;
            }
            // Private, so after construction Size changes only from inside this class.
            private set
            {
                if (size != value)
                {
                    size = value;
                    SendPropertyChanged("Size");
                }
            }
        }

        private int time;
        /// <summary>
        /// Stored as an int, and set from outside only through the four-argument constructor.
        /// </summary>
        public int Time
        {
            get
            {
                return time;
            }
            private set
            {
                if (time != value)
                {
                    time = value;
                    SendPropertyChanged("Time");
                }
            }
        }

        private UrlModel url;
        public UrlModel Url
        {
            get { return url; }
            set
            {
                if (url != value)
                {
                    url = value;
                    SendPropertyChanged("Url");
                }
            }
        }

        /// <summary>
        /// Created in each constructor and only exposed read-only, so the holder object itself is
        /// never replaced; only its contents change.
        /// </summary>
        private FileBrowserFileData data;
        public FileBrowserFileData Data
        {
            get { return data; }
        }

        #endregion

        #region Nested Class
        [Serializable]
        public class FileBrowserFileData
        {
            private object data;
            public object Data
            {
                get { return data; }
                // Any assignment, including null, sets IsLoaded to true. Once set, the flag is
                // never cleared.
                set { data = value; isLoaded = true; }
            }

            private bool isLoaded;
            public bool IsLoaded
            {
                get { return isLoaded; }
            }

            /// <summary>
            /// IsLoaded stays false until Data is assigned.
            /// </summary>
            public FileBrowserFileData()
            {
            }

            public FileBrowserFileData(object data)
            {
                // Assigns through the property rather than the field, so an instance built this
                // way is already marked as loaded.
                Data = data;
            }
        }
        #endregion
    }
}
