/*
 * Models a browsable folder whose sub-folders and files are listed lazily from the local file
 * system, a UNC share or an ftp server. LoadChildren and LoadChildrenFiles both go through List,
 * which turns each source into {name, url, size, time} string entries. Files turns those entries
 * into file models, and AddFilesBelow recurses to build the recursive file list. Loaded flags stop
 * a second listing until reload is asked for, and listing errors are stored in LoadError instead
 * of thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// One folder of a file browser (local folder, UNC/smb share, ftp folder or bookmark). Its
    /// child folders and files are listed on demand; only name, URL and flags are serialized, so
    /// a restored bookmark lists its children again.
    /// </summary>
    [Serializable]
    public class FileBrowserFolderModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's compiler-made field is excluded so that subscribed handlers, and the objects
        /// behind them, are not serialized with the folder.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private string folderName;
        private UrlModel url;
        [NonSerialized]
        private string loadError;
        /// <summary>
        /// After deserialization the loaded flags are false and these lists null, so ChildFolders
        /// and ChildFiles read null until a load runs.
        /// </summary>
        [NonSerialized]
        private List<FileBrowserFolderModel> childFolders;
        [NonSerialized]
        private List<FileBrowserFileModel> childFiles;
        [NonSerialized]
        private List<FileBrowserFileModel> childFilesRecurse;
        [NonSerialized]
        private bool childenFoldersLoaded;
        [NonSerialized]
        private bool childenFilesLoaded;

        public FileBrowserFolderModel(string folderName, UrlModel url) : this(folderName, url, true, false)
        {
        }

        public FileBrowserFolderModel(string folderName, UrlModel url, bool isEditable) : this(folderName, url, isEditable, false)
        {
        }

        /// <summary>isEditable: the folder is the user's own (kept as bookmark); childrenEditable: its files may be renamed and removed.</summary>
        public FileBrowserFolderModel(string folderName, UrlModel url, bool isEditable, bool childrenEditable)
        {
            this.folderName = folderName;
            this.url = url;
            IsEditable = isEditable;
            IsChildrenEditable = childrenEditable;
        }

        public string FolderName
        {
            get { return folderName; }
            set { folderName = value; SendPropertyChanged("FolderName"); }
        }

        public UrlModel Url
        {
            get { return url; }
            set { url = value; SendPropertyChanged("Url"); }
        }

        public string LoadError
        {
            get { return loadError; }
            set { loadError = value; SendPropertyChanged("LoadError"); }
        }

        /// <summary>
        /// Auto-property backing fields carry no NonSerialized mark, so all these flags are
        /// serialized with the folder.
        /// </summary>
        public bool IsEditable { get; set; }
        public bool IsChildrenEditable { get; set; }
        public bool IsBookmarkDeleteEnabled { get; set; }
        public bool IsSystemNewEnabled { get; set; }
        public bool IsSystemDeleteEnabled { get; set; }
        public bool IsChildrenSystemNewEnabled { get; set; }
        public bool IsChildrenSystemDeleteEnabled { get; set; }
        public bool LoadChildrenRecurse { get; set; }

        public List<FileBrowserFolderModel> ChildFolders
        {
            get { return childFolders; }
            // Setting the list directly leaves ChildenFoldersLoaded as it is, so a later
            // LoadChildren(false) may still replace it.
            set { childFolders = value; }
        }

        public List<FileBrowserFileModel> ChildFiles
        {
            get { return childFiles; }
        }

        public List<FileBrowserFileModel> ChildFilesRecurse
        {
            get { return childFilesRecurse; }
        }

        public bool ChildenFoldersLoaded
        {
            get { return childenFoldersLoaded; }
            set { childenFoldersLoaded = value; }
        }

        public bool ChildenFilesLoaded
        {
            get { return childenFilesLoaded; }
            set { childenFilesLoaded = value; }
        }

        /// <summary>Marks the children as not loaded, so the next load lists the folder again.</summary>
        public void ResetLoadedStatus()
        {
            childenFoldersLoaded = false;
            childenFilesLoaded = false;
            // No property has this name; listeners that watch for it learn the folder must be
            // listed again. The old lists stay until the next load replaces them.
            SendPropertyChanged("ResetLoadedStatus");
        }

        /// <summary>Lists the sub-folders, once, or again when reload is set.</summary>
        public void LoadChildren(bool reload)
        {
            if (childenFoldersLoaded && !reload)
                return;
            // The flag is set before listing, so a failed listing also counts as loaded: entries
            // is null, ChildFolders becomes empty and only reload lists again.
            childenFoldersLoaded = true;
            List<FileBrowserFolderModel> folders = new List<FileBrowserFolderModel>();
            List<string[]> entries = List(true);
            if (entries != null)
            {
                foreach (string[] entry in entries)
                {
                    UrlModel childUrl = new UrlModel { Url = entry[1], FileType = UrlModel.FileTypes.Directory, SslMode = url.SslMode };
                    // IsChildrenEditable is passed as both isEditable and childrenEditable, and
                    // the children flags are copied down unchanged, so one setting on a root
                    // applies at every depth opened below it.
                    folders.Add(new FileBrowserFolderModel(entry[0], childUrl, IsChildrenEditable, IsChildrenEditable)
                    {
                        IsSystemNewEnabled = IsChildrenSystemNewEnabled,
                        IsSystemDeleteEnabled = IsChildrenSystemDeleteEnabled,
                        IsChildrenSystemNewEnabled = IsChildrenSystemNewEnabled,
                        IsChildrenSystemDeleteEnabled = IsChildrenSystemDeleteEnabled,
                        LoadChildrenRecurse = LoadChildrenRecurse
                    });
                }
            }
            childFolders = folders;
        }

        /// <summary>
        /// Lists the files, once, or again when reload is set; with LoadChildrenRecurse also every
        /// file below this folder (ChildFilesRecurse).
        /// </summary>
        public void LoadChildrenFiles(bool reload)
        {
            if (childenFilesLoaded && !reload)
                return;
            childenFilesLoaded = true;
            // ChildFiles holds only this folder's own files, even with LoadChildrenRecurse set.
            childFiles = Files(this);
            if (LoadChildrenRecurse)
            {
                // The recursive list starts with the own files, then goes depth first: a local
                // folder with file x and sub-folders b (file y) and c (file z) gives x, y, z.
                List<FileBrowserFileModel> all = new List<FileBrowserFileModel>(childFiles);
                AddFilesBelow(this, all);
                childFilesRecurse = all;
            }
            else
            {
                childFilesRecurse = new List<FileBrowserFileModel>();
            }
        }

        /// <summary>Adds the files of every folder below the given one, walking fresh models.</summary>
        private void AddFilesBelow(FileBrowserFolderModel folder, List<FileBrowserFileModel> all)
        {
            // A folder that cannot be listed ends this branch; for a sub-folder its error lands in
            // that temporary model's LoadError, not in this one.
            List<string[]> entries = folder.List(true);
            if (entries == null)
                return;
            foreach (string[] entry in entries)
            {
                // The temporary model uses the two-argument constructor, this folder's SSL mode
                // and no FileType, and is dropped once its files are collected.
                FileBrowserFolderModel sub = new FileBrowserFolderModel(entry[0], new UrlModel { Url = entry[1], SslMode = url.SslMode });
                // Files runs on this instance, so every file model takes this folder's children
                // flags and SSL mode, whatever depth it comes from.
                all.AddRange(Files(sub));
                AddFilesBelow(sub, all);
            }
        }

        private List<FileBrowserFileModel> Files(FileBrowserFolderModel folder)
        {
            List<FileBrowserFileModel> files = new List<FileBrowserFileModel>();
            List<string[]> entries = folder.List(false);
            if (entries != null)
            {
                foreach (string[] entry in entries)
                {
                    UrlModel childUrl = new UrlModel { Url = entry[1], FileType = UrlModel.FileTypes.File, SslMode = url.SslMode };
                    long size;
                    int time;
                    // A size or time that does not parse leaves 0.
                    long.TryParse(entry[2], out size);
                    int.TryParse(entry[3], out time);
                    FileBrowserFileModel file = new FileBrowserFileModel(entry[0], childUrl, size, time);
                    file.IsEditable = IsChildrenEditable;
                    file.IsSystemDeleteEnabled = IsChildrenSystemDeleteEnabled;
                    files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// Entries {name, url, size, time} of the folders or files here. Local and smb folders
        /// (smb as UNC path) are read from the file system, ftp through FtpWebRequest; a failure
        /// or an unsupported scheme (wiretap) is kept in LoadError and gives null.
        /// </summary>
        private List<string[]> List(bool folders)
        {
            // No URL, or an empty one, gives null without touching LoadError.
            if (url == null || string.IsNullOrEmpty(url.Url))
                return null;
            List<string[]> result = new List<string[]>();
            try
            {
                string scheme = UrlModel.UrlScheme(url.Url);
                if (scheme == "file" || scheme == "smb")
                {
                    // For smb the host and path become a UNC path: host h with path /a/b gives
                    // \\h\a\b when the separator is a backslash.
                    string path = scheme == "file" ? url.LocalPath
                        : new string(Path.DirectorySeparatorChar, 2) + UrlModel.UrlHost(url.Url) + UrlModel.UrlPath(url.Url).Replace('/', Path.DirectorySeparatorChar);
                    DirectoryInfo dir = new DirectoryInfo(path);
                    if (folders)
                    {
                        DirectoryInfo[] dirs = dir.GetDirectories();
                        Array.Sort(dirs, (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
                        foreach (DirectoryInfo d in dirs)
                        {
                            // Hidden or system entries are left out; trimming the trailing slash
                            // before adding the name keeps path /a/ plus b from becoming /a//b.
                            if ((d.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                                result.Add(new string[] { d.Name, UrlModel.UrlNewPath(url.Url, UrlModel.UrlPath(url.Url).TrimEnd('/') + "/" + d.Name), "0", "0" });
                        }
                    }
                    else
                    {
                        FileInfo[] files = dir.GetFiles();
                        Array.Sort(files, (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
                        foreach (FileInfo f in files)
                        {
                            // The time is whole seconds since the Unix epoch in UTC, cast to int;
                            // a file written one day after it gives 86400.
                            if ((f.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                                result.Add(new string[] { f.Name, UrlModel.UrlNewPath(url.Url, UrlModel.UrlPath(url.Url).TrimEnd('/') + "/" + f.Name), f.Length.ToString(),
                                    ((int)(f.LastWriteTimeUtc - new DateTime(1970, 1, 1)).TotalSeconds).ToString() });
                        }
                    }
                }
                else if (scheme == "ftp")
                {
                    foreach (string[] entry in FtpList())
                    {
                        // FtpList marks folders with "d"; comparing that test with folders keeps
                        // either only folders or only files, in the order the server sends them.
                        if ((entry[0] == "d") == folders)
                            result.Add(new string[] { entry[1], UrlModel.UrlNewPath(url.Url, UrlModel.UrlPath(url.Url).TrimEnd('/') + "/" + entry[1]), entry[2], "0" });
                    }
                }
                else
                {
                    // Thrown only to reach the catch below, which stores the message in LoadError.
                    throw new NotSupportedException("Listing " + scheme + " folders is not supported: " + url.UrlPwd);
                }
            }
            catch (Exception ex)
            {
                // Errors from the file system, the ftp request or an unsupported scheme are kept
                // for display, and null tells callers there are no entries.
                LoadError = ex.Message;
                return null;
            }
            // A success clears an earlier error, raising PropertyChanged only when there was one
            // to clear.
            if (!string.IsNullOrEmpty(loadError))
                LoadError = null;
            return result;
        }

        /// <summary>Unix style LIST of an ftp folder: entries {"d" or "-", name, size}.</summary>
        private List<string[]> FtpList()
        {
            string port = UrlModel.UrlSerivce(url.Url);
            string address = "ftp://" + UrlModel.UrlHost(url.Url) + (port.Length != 0 ? ":" + port : "") + UrlModel.UrlNewPath("", UrlModel.UrlPath(url.Url).TrimEnd('/') + "/").Substring(2);
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(address);
            request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            // SslMode above 1 turns on SSL for the ftp connection; 0 or 1 leave it off.
            request.EnableSsl = url.SslMode > 1;
            request.KeepAlive = false;
            string user = UrlModel.UrlUser(url.Url);
            // Credentials, with the URL's password and domain, are set only when the URL names a
            // user.
            if (user.Length != 0)
                request.Credentials = new NetworkCredential(user, UrlModel.UrlPassword(url.Url), UrlModel.UrlDomain(url.Url));
            List<string[]> entries = new List<string[]>();
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // At most nine fields are split, so the ninth holds the rest of the line and a
                    // name with spaces stays whole; field 0 is the permission string and field 4
                    // the size.
                    string[] parts = line.Split(new char[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                    // Lines with fewer than nine fields, such as a total header, and the . and ..
                    // entries are skipped.
                    if (parts.Length == 9 && parts[8] != "." && parts[8] != "..")
                        entries.Add(new string[] { parts[0].StartsWith("d") ? "d" : "-", parts[8], parts[4] });
                }
            }
            return entries;
        }

        protected void SendPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
