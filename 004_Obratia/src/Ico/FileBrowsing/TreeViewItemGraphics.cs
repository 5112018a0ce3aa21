/*
 * Holds, for one tree item, how its own icon is drawn and how icons for its child folders and
 * child files should be drawn. Each of these three groups is a format choice plus raster image
 * paths and a vector template. A parent builds each child's instance with GetChildFolderGraphics
 * or GetChildFileGraphics. These make the parent's children or leaf group the child's current
 * group and copy all three groups on, so settings flow down from the root. The three visibility
 * properties turn CurrentFormat into one visible image kind for binding. Custom serialization
 * stores the formats and raster paths; vector templates are rebuilt from the library icon on load.
 */
using System;
using System.Windows.Controls;
using Obratia.Ico.Library;
using System.Windows;
using System.Runtime.Serialization;

namespace Obratia.Ico.FileBrowsing
{
 /// <summary>
 /// Because the class implements ISerializable, the formatter calls GetObjectData and the
 /// (SerializationInfo, StreamingContext) constructor instead of copying fields directly.
 /// </summary>
 [Serializable]
    public class TreeViewItemGraphics : System.Runtime.Serialization.ISerializable

{
    /// <summary>
    /// Fields starting with "my" describe this item, "myChildrens" fields describe child folders
    /// and "myLeaf" fields describe child files; in each group the matching Format picks between
    /// the raster paths and the vector template.
    /// </summary>
    private IconPaths myChildrensRasterGraphics;
    private ControlTemplate myChildrensVectorGraphics;
    private IconPaths myLeafRasterGraphics;
    private ControlTemplate myLeafVectorGraphics;
    private IconPaths myRasterGraphics;
    private ControlTemplate myVectorGraphics;
    /// <summary>
    /// All three formats start as System, so a new instance shows the system image until a format
    /// is set.
    /// </summary>
    private Format myChildrensFormat = Format.System;
    private Format myFormat = Format.System;
    private Format myLeafFormat = Format.System;

    /// <summary>
    /// System selects neither the raster paths nor the vector template, as the three visibility
    /// getters below show.
    /// </summary>
    public enum Format
        {
        Raster,
        Vector,
        System
        }

    public TreeViewItemGraphics()
        {
        }

    public Format ChildrensFormat
        {
        set {myChildrensFormat = value;}get {return myChildrensFormat;}
        }
    public IconPaths ChildrensRasterGraphics
        {
        set {myChildrensRasterGraphics = value;}get {return myChildrensRasterGraphics;}
        }
    public ControlTemplate ChildrensVectorGraphics
        {
        set {myChildrensVectorGraphics = value;}get {return myChildrensVectorGraphics;}
        }
    public Format CurrentFormat
        {
        set {myFormat = value;}get {return myFormat;}
        }
    public IconPaths CurrentRasterGraphics
        {
        set {myRasterGraphics = value;}get {return myRasterGraphics;}
        }
    public ControlTemplate CurrentVectorGraphics
        {
        set {myVectorGraphics = value;}get {return myVectorGraphics;}
        }
    public Format LeafFormat
        {
        set {myLeafFormat = value;}get {return myLeafFormat;}
        }
    public IconPaths LeafRasterGraphics
        {
        set {myLeafRasterGraphics = value;}get {return myLeafRasterGraphics;}
        }
    public ControlTemplate LeafVectorGraphics
        {
        set {myLeafVectorGraphics = value;}get {return myLeafVectorGraphics;}
        }


    /// <summary>
    /// Builds a new IconPaths on every read, so a caller can change the result without affecting
    /// other callers. The constructor's parameter order is closed, opened, error, so
    /// folder_open.png becomes IconPathClosed and folder_closed.png becomes IconPathOpened.
    /// </summary>
    public static IconPaths VectorGraphicsDefaultFolder
        {get
                 {
                 return new IconPaths("Images/folder_open.png",
                                      "Images/folder_closed.png",
                                      "Images/folder_closed_error.png");
                 }
        }

    /// <summary>
    /// Each visibility getter compares CurrentFormat with one Format value, so for any format
    /// exactly one of the three is Visible. For example, Raster gives Collapsed, Visible,
    /// Collapsed; Collapsed also frees the element's layout space.
    /// </summary>
    public System.Windows.Visibility SystemImageVisibility
        {
                get
                    {
            if (CurrentFormat == Format.System)
                {
                return System.Windows.Visibility.Visible;
                }
            else
                {
                return System.Windows.Visibility.Collapsed;
                }
            }
        }

    public System.Windows.Visibility RasterGraphicsVisibility
        {
        get
                {
                if (CurrentFormat == Format.Raster)
                    {
                    return System.Windows.Visibility.Visible;
                    }
            else
                    {
                return System.Windows.Visibility.Collapsed;
                    }
                }
        }

    public System.Windows.Visibility VectorGraphicsVisibility
        {
        get
                {
                if (CurrentFormat == Format.Vector)
                    {
                    return System.Windows.Visibility.Visible;
                    }
            else
                    {
                return System.Windows.Visibility.Collapsed;
                    }
                }
        }

    /// <summary>
    /// The child copies the parent's group references rather than cloning them, so it shares the
    /// same IconPaths and ControlTemplate objects as the parent.
    /// </summary>
    public TreeViewItemGraphics GetChildFolderGraphics(string schema)
        {
        TreeViewItemGraphics modified = new TreeViewItemGraphics();

        //always use childrens type for chilndren
        modified.CurrentFormat = this.ChildrensFormat;
        modified.CurrentRasterGraphics = this.ChildrensRasterGraphics;
        modified.CurrentVectorGraphics = this.ChildrensVectorGraphics;

        modified.ChildrensFormat = this.ChildrensFormat;
        modified.ChildrensRasterGraphics = this.ChildrensRasterGraphics;
        modified.ChildrensVectorGraphics = this.ChildrensVectorGraphics;

        modified.LeafFormat = this.LeafFormat;
        modified.LeafRasterGraphics = this.LeafRasterGraphics;
        modified.LeafVectorGraphics = this.LeafVectorGraphics;

        // Any schema other than "file", null included, has System replaced by Vector in both the
        // current and children groups. Example: schema "ftp", parent ChildrensFormat System with
        // no children template. The child gets CurrentFormat Vector with the library folder icon,
        // and ChildrensFormat Vector with the same icon, so its own subfolders take the Vector
        // branch directly.
        if (schema != "file")
            {
            if (modified.CurrentFormat == Format.System)
                {
                modified.CurrentFormat = Format.Vector;
                // The library icon is only used when the parent had no children template; an
                // existing template is kept with the new Vector format.
                if (this.ChildrensVectorGraphics == null)
                    modified.CurrentVectorGraphics = LibraryViewModel.GetIcon("ICON_system_folder");

                }

            if (modified.ChildrensFormat == Format.System)
                {
                modified.ChildrensFormat = Format.Vector;
                if (this.ChildrensVectorGraphics == null)
                    modified.ChildrensVectorGraphics = LibraryViewModel.GetIcon("ICON_system_folder");

                }
            }

        return modified;
        }

    /// <summary>
    /// Builds a child file's instance: the leaf group becomes its current group and all three
    /// groups are copied on by reference. Unlike the folder case, System is replaced only for the
    /// exact schema "ftp"; any other schema keeps System.
    /// </summary>
    public TreeViewItemGraphics GetChildFileGraphics(string schema)
        {
        TreeViewItemGraphics modified = new TreeViewItemGraphics();

        modified.CurrentFormat = this.LeafFormat;
        modified.CurrentRasterGraphics = this.LeafRasterGraphics;
        modified.CurrentVectorGraphics = this.LeafVectorGraphics;

        modified.ChildrensFormat = this.ChildrensFormat;
        modified.ChildrensRasterGraphics = this.ChildrensRasterGraphics;
        modified.ChildrensVectorGraphics = this.ChildrensVectorGraphics;

        modified.LeafFormat = this.LeafFormat;
        modified.LeafRasterGraphics = this.LeafRasterGraphics;
        modified.LeafVectorGraphics = this.LeafVectorGraphics;


        if (schema == "ftp")
            {
            if (modified.CurrentFormat == Format.System)
                {
                modified.CurrentFormat = Format.Raster;
                // The placeholder goes into CurrentRasterGraphics, so this item's own raster image
                // is shown.
                if (this.LeafRasterGraphics == null)
                    modified.CurrentRasterGraphics = new IconPaths("Images/unknown_file.png",
                                      "Images/unknown_file.png",
                                      "Images/unknown_file.png");

                }

            // This switches ChildrensFormat to Raster, while the placeholder is written to
            // LeafRasterGraphics, and only when the parent's leaf raster paths were null.
            if (modified.ChildrensFormat == Format.System)
                {
                modified.ChildrensFormat = Format.Raster;
                if (this.LeafRasterGraphics == null)
                    modified.LeafRasterGraphics = new IconPaths("Images/unknown_file.png",
                                      "Images/unknown_file.png",
                                      "Images/unknown_file.png");
                }
            }

        return modified;
        }


    #region ISerializable Members

    /// <summary>
    /// Keys must match those written in GetObjectData exactly, since GetValue throws when a key is
    /// absent. Vector templates were not stored, so all three are set to the library folder icon
    /// whatever they held before saving.
    /// </summary>
    public TreeViewItemGraphics(SerializationInfo info, StreamingContext ctxt)
        {

        myChildrensFormat = (Format)info.GetValue("myChildrensFormat", typeof(Format));
        myChildrensRasterGraphics = (IconPaths)info.GetValue("myChildrensRasterGraphics", typeof(IconPaths));
        myFormat = (Format)info.GetValue("myFormat", typeof(Format));
        myLeafFormat = (Format)info.GetValue("myLeafFormat", typeof(Format));
        myLeafRasterGraphics = (IconPaths)info.GetValue("myLeafRasterGraphics", typeof(IconPaths));
        myRasterGraphics = (IconPaths)info.GetValue("myRasterGraphics", typeof(IconPaths));

        myChildrensVectorGraphics = Obratia.Ico.Library.LibraryViewModel.GetIcon("ICON_system_folder");
        myLeafVectorGraphics = Obratia.Ico.Library.LibraryViewModel.GetIcon("ICON_system_folder"); ;
        myVectorGraphics = Obratia.Ico.Library.LibraryViewModel.GetIcon("ICON_system_folder"); ;
        }

    /// <summary>
    /// Writes six entries: the three formats and the three raster path sets, leaving out the
    /// ControlTemplate fields. IconPaths must stay [Serializable] for these entries to be written.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
        info.AddValue("myChildrensFormat", myChildrensFormat);
        info.AddValue("myChildrensRasterGraphics", myChildrensRasterGraphics);
        info.AddValue("myFormat", myFormat);
        info.AddValue("myLeafFormat", myLeafFormat);
        info.AddValue("myLeafRasterGraphics", myLeafRasterGraphics);
        info.AddValue("myRasterGraphics", myRasterGraphics);
        }

    #endregion

    }

[Serializable]
 public class IconPaths
     {
     private string iconPathClosed;
     private string iconPathError;
     private string iconPathOpened;

     /// <summary>
     /// The parameters come in the order closed, opened, error; the parameterless constructor below
     /// leaves all three paths null.
     /// </summary>
     public IconPaths(string iconPathClosed,
                      string iconPathOpened,
                      string iconPathError)
         {
         this.iconPathClosed = iconPathClosed;
         this.iconPathOpened = iconPathOpened;
         this.iconPathError = iconPathError;
         }
     public IconPaths()
         {
         }


     public string IconPathClosed
         {
         get { return iconPathClosed; }
         set { iconPathClosed = value; }
         }
     public string IconPathError
         {
         get { return iconPathError; }
         set { iconPathError = value; }          }
     public string IconPathOpened
         {
         get { return iconPathOpened; }
         set { iconPathOpened = value; }          }
     }

}
