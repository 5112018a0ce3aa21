/*
 * Wraps one FileBrowserFileModel as a tree leaf: Name and Url read from and write to that model.
 * Serialization adds the model under "_file" to the base data, and inspection hands back the item
 * itself with no commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Obratia.Ico.DataModel;
using Obratia.Ico.Inspector;

namespace Obratia.Ico.FileBrowsing.ViewModel
{
    /// <summary>
    /// A file leaf of a file browser tree; inspecting it shows the file (task or media).
    /// </summary>
    [Serializable()]
    public class FileBrowserFileViewModel : TreeViewItemViewModel, IInspectable, ISerializable
    {
        FileBrowserFileModel _file;

        /// <summary>
        /// Passing false means a file gets no placeholder child and so shows no expander.
        /// </summary>
        public FileBrowserFileViewModel(FileBrowserFileModel file, FileBrowserFolderViewModel parent) : base(parent, false)
        {
            _file = file;
        }

        public FileBrowserFileViewModel(FileBrowserFileModel file, FileBrowserFolderViewModel parent, TreeViewItemGraphics graphics) : base(parent, false)
        {
            _file = file;
            Graphics = graphics;
            // The icon comes from the graphics' closed raster icon when one is set; otherwise the
            // base class's folder icon path stays.
            if (graphics != null && graphics.CurrentRasterGraphics != null && graphics.CurrentRasterGraphics.IconPathClosed != null)
            {
                iconPath = graphics.CurrentRasterGraphics.IconPathClosed;
            }
        }

        public FileBrowserFileViewModel(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            // The key must match the one written by GetObjectData.
            _file = (FileBrowserFileModel)info.GetValue("_file", typeof(FileBrowserFileModel));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
            info.AddValue("_file", _file);
        }

        public FileBrowserFileModel File
        {
            get { return _file; }
        }

        public FileBrowserFileModel FileBrowserFileModel
        {
            get { return _file; }
        }

        /// <summary>The file name, without its extension when ShowExtensions is off.</summary>
        public override string Name
        {
            // Example: "clip.mov" shows as "clip", and "a.tar.gz" shows as "a.tar", since only the
            // last extension is removed.
            get { return ShowExtensions ? _file.FileName : Path.GetFileNameWithoutExtension(_file.FileName); }
        }

        public override UrlModel Url
        {
            get { return _file.Url; }
            set
            {
                // Url is raised only when the new value differs from the model's current one.
                if (_file.Url != value)
                {
                    _file.Url = value;
                    SendPropertyChanged("Url");
                }
            }
        }

        #region IInspectable Members

        public object GetDataForInspection()
        {
            return this;
        }

        public List<InspectorCommandViewModel> GetInspectorCommands()
        {
            // Returns null for no inspector commands, not an empty list.
            return null;
        }

        public void SetInspectableData(object data)
        {
        }

        #endregion
    }
}
