using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Obratia.Ico.Inspector;
using Obratia.Ico.DataModel;

using Obratia.Outrun;

using Obratia.Outrun.Utilities.Logging;

using Obratia.Ico;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;

using TranslationMarkupExtension;


namespace Obratia.Ico.FileBrowsing.ViewModel
{
  using Properties = Obratia.Outrun.Properties;
  /// <summary>
  /// View model class for FileInspectorView.
  /// </summary>
  public class FileInspectorViewModel : InspectorViewModelBase
  {
    /// <summary>
    /// A track entry intended for use in the
    /// FileInspector's audio track list box.
    /// </summary>
    public class AudioTrack
    {
      ///<summary>Bit depth of this audio track</summary>
      public string BitDepth { get; set; }
      ///<summary>Bitrate of the audio track</summary>
      public string Bitrate { get; set; }
      ///<summary>Number of audio channels in this track</summary>
      public string ChannelCount { get; set; }
      ///<summary>Duration of this audio track</summary>
      public string Duration { get; set; }
      ///<summary>Format description of this audio track</summary>
      public string Format { get; set; }
      ///<summary>Sample rate of this audio track</summary>
      public string SampleRate { get; set; }
      ///<summary>Start time of this audio track</summary>
      public string StartTime { get; set; }
      ///<summary>
      ///Leftmost column in the audio track list box, displaying a numbering of the
      ///audio tracks.
      ///</summary>
      public int Index { get; set; }
    }

    /// <summary>
    /// A track entry intended for use in the
    /// FileInspector's video track list box.
    /// </summary>
    public class VideoTrack
    {
      ///<summary>Bitrate of this video track</summary>
      public string Bitrate { get; set; }

      ///<summary>Duration of this video track</summary>
      public string Duration { get; set; }

      ///<summary>Format description of this video track</summary>
      public string Format { get; set; }

      ///<summary>Framerate of this video track</summary>
      public string Framerate { get; set; }
      
      ///<summary>Field order of this video track</summary>
      public string FieldOrder { get; set; }

      ///<summary>Height of this video track</summary>
      public string Height { get; set; }

      ///<summary>Start time of this video track</summary>
      public string StartTime { get; set; }

      ///<summary>Width of this video track</summary>
      public string Width { get; set; }

      ///<summary>Display aspect ratio width of this video track</summary>
      public string AspectWidth { get; set; }

      ///<summary>Display aspect ratio height of this video track</summary>
      public string AspectHeight { get; set; }

      ///<summary>
      ///Leftmost column in the video track list box, displaying a numbering of the
      ///video tracks.
      ///</summary>
      public int Index { get; set; }
    }
    
   
    // Hold onto the viewModel so we can access it from the application view.
    private FileBrowserFileViewModel fileBrowserFileViewModel;
    private List<AudioTrack> _audioTracks;
    private List<VideoTrack> _videoTracks;
    private string _duration = string.Empty;
    private MediaElement mediaElement = null;

    /// <summary>
    /// The parameter is a file view model despite its name; its Url must be non-null because the
    /// URL is read before the try block, so a null here throws out of the constructor rather than
    /// being logged.
    /// </summary>
    public FileInspectorViewModel(FileBrowserFileViewModel fileBrowserFolderViewModel)
    {
      string mediaUrl = fileBrowserFolderViewModel.Url.Url;
      fileBrowserFileViewModel = fileBrowserFolderViewModel;

      // Load the information/media from the URL we were passed.
      try
      {
        // Any failure during analysis is logged and swallowed, so the view model is still created;
        // track lists may then be null if the failure happened before they were reset.
        PopulateMediaInfo(mediaUrl);
      }
      catch (Exception e)
      {
        Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.error,
                                                       "FileInspectorViewModel:PopulateMediaInfo failed (url: " + mediaUrl + ") " +
                                                       System.Environment.NewLine +
                                                       e.Message +
                                                       System.Environment.NewLine +
                                                       e.StackTrace);

      }
    }
    /// <summary>
    /// List of audio tracks from a media file.
    /// </summary>
    public List<AudioTrack> AudioTracks
    {
      get
      {
        return _audioTracks;
      }
      set
      {
        if(_audioTracks != value) 
        {
          _audioTracks = value;   
          SendPropertyChanged("AudioTracks");
        }
      }
    }

    /// <summary>
    /// A string stating the duration of the media file opened by the inspector.
    /// Just formats the value provided by the file analysis.
    /// </summary>
    public string Duration
    {
      get {
        return _duration;
      }
      set {
        if(_duration != value) {
          _duration = value;
          SendPropertyChanged("Duration");
        }
      }
    }

    /// <summary>
    /// Accessor for the file browser file view model used to create this
    /// view model.
    /// </summary>
    public FileBrowserFileViewModel FileBrowserFileViewModel
    {
      get {
        return fileBrowserFileViewModel;
      }
    }

    /// <summary>
    /// Accessor for the graphics used to represent the file in the
    /// interface.
    /// </summary>
    public TreeViewItemGraphics Graphics
    {
      get
      {
        return fileBrowserFileViewModel.Graphics;
      }
      set
      {
        fileBrowserFileViewModel.Graphics = value;
      }
    }

    /// <summary>
    /// Property to access the MediaElement used by the FileInspector.
    /// </summary>
    public MediaElement MediaElement
    {
      get {
        return mediaElement;
      }
    }

    /// <summary>
    /// Access the name as represented by the FileBrowser.
    /// </summary>
    public string Name
    {
      get
      {
        return fileBrowserFileViewModel.File.FileName;
      }
      set
      {
        if(fileBrowserFileViewModel.File.FileName != value) 
        {
          fileBrowserFileViewModel.File.FileName = value;   
          SendPropertyChanged("Name");
        }
      }
    }

    /// <summary>
    /// Accessor for the URL of the inspected file.
    /// </summary>
    public UrlModel Url
    {
      get
      {
        return fileBrowserFileViewModel.Url;
      }
      set
      {
        if(fileBrowserFileViewModel.Url != value) 
        {
          fileBrowserFileViewModel.Url = value;   
          SendPropertyChanged("Url");
        }
      }
    }

    /// <summary>
    /// List of video tracks from a media file.
    /// </summary>
    public List<VideoTrack> VideoTracks
    {
      get
      {
        return _videoTracks;
      }
      set
      {
        if (_videoTracks != value)
        {
          _videoTracks = value;
          SendPropertyChanged("VideoTracks");
        }
      }
    }

    /// <summary>
    /// Returns true if there is one or more video tracks.
    /// </summary>
    public bool HasVideoTracks
    {
      get {
        // Returns false if VideoTracks is null, which happens when analysis returned early or failed
        // before the lists were reset.
        return (VideoTracks != null && VideoTracks.Count > 0);
      }
    }

    /// <summary>
    /// Returns true if there is one or more audio tracks.
    /// </summary>
    public bool HasAudioTracks
    {
      get {
        return (AudioTracks != null && AudioTracks.Count > 0);
      }
    }
  
    public bool IsMediaInfoAvailable
    {
      get;
      set;
    }

    public  string  MediaInfoUnavailableMessage
    {
      get;
      set;
    }


    /// <summary>
    /// Called to retrieve mediaInfo for the content of the provided URL.
    /// </summary>
    private void PopulateMediaInfo(string url)
    {
      // Remote schemes that cannot be analysed return early with a scheme-specific message,
      // leaving IsMediaInfoAvailable false and both track lists null, so HasVideoTracks and
      // HasAudioTracks report false for them.
      string protocol = UrlModel.UrlScheme(url);
      if (protocol == "ftp") {
        MediaInfoUnavailableMessage = TranslationManager.Instance.GetStringResource("MediaInfoNoMediaInfoMessageFTP");
        return;
      } else if (protocol == "wiretap") {
        MediaInfoUnavailableMessage = TranslationManager.Instance.GetStringResource("MediaInfoNoMediaInfoMessageWiretap");
        return;
      } else if (protocol == "smb") {
        MediaInfoUnavailableMessage = TranslationManager.Instance.GetStringResource("MediaInfoNoMediaInfoMessageSMB");
        return;
      } else {
        // For every other scheme the generic message is set up front, so it is already in place if
        // analysis fails below.
        MediaInfoUnavailableMessage = TranslationManager.Instance.GetStringResource("MediaInfoNoMediaInfoMessage");
      }

      Properties args = new Obratia.Outrun.Properties();
      args.set("url", url);
      Properties result = AppHelperDataProvider.Instance.SendCommand("help.analyze-file", args);
      List<VideoTrack> tmpVideoTrackList = new List<VideoTrack>();
      List<AudioTrack> tmpAudioTrackList = new List<AudioTrack>();

      // Both lists are reset to empty before analysis so a failed or errored result still leaves
      // non-null lists for HasAudioTracks and HasVideoTracks.
      VideoTracks = new List<VideoTrack>();
      AudioTracks = new List<AudioTrack>();

      // The assignment inside the condition is deliberate: IsMediaInfoAvailable records whether
      // analysis succeeded, and is false when the helper returned null or reported an error.
      if (IsMediaInfoAvailable = (result != null) && !result.hasProperty("error"))
      {
        Obratia.Outrun.Properties mediaInfo = result.getProperties("info");
        // A missing duration and a true zero duration are treated the same and shown as unknown;
        // otherwise it is rounded to milliseconds, e.g. 12.34567 becomes "12.346 sec".
        Double duration = mediaInfo.getDouble("duration", 0.0);
        Duration = duration == 0.0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown")
                                   : Math.Round(duration, 3) + " sec";

        // Audio and video tracks are numbered separately from 1, so a file with video, audio,
        // audio gives video 1 and audio 1 and 2.
        int currentAudioTrackNumber = 1;
        int currentVideoTrackNumber = 1;

        var metaData = mediaInfo.getList("tracks");
        foreach (Properties track in metaData)
        {
          // Tracks whose type is neither audio nor video are skipped and do not consume an index.
          string trackType = track.getString("type", String.Empty);
          if (trackType == "audio")
          {
            AudioTrack tmp = new AudioTrack();
            {
              // Each field uses zero as its missing-value default, so a genuine zero value is also
              // displayed as unknown.
              Int32 bitDepth = (Int32)track.getInt("bit-depth", 0);
              tmp.BitDepth = bitDepth == 0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : bitDepth.ToString();
            }

            {
              Int32 numberChannels = (Int32)track.getInt("channel-count", 0);
              tmp.ChannelCount = numberChannels == 0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : numberChannels.ToString();
            }

            {
              Int32 sampleRate = (Int32)track.getInt("sample-rate", 0);
              tmp.SampleRate = sampleRate == 0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : sampleRate + " Hz";
            }

            {
              Double bitrate = track.getDouble("bitrate", 0.0);
              tmp.Bitrate = bitrate == 0.0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : bitrate + " bps";
            }

            {
              Double duration2 = track.getDouble("duration", 0.0);
              tmp.Duration = duration2 == 0.0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : Math.Round(duration2, 3) + " sec";
            }

            {
              Double startTime = track.getDouble("start-time", 0.0);
              // Start time has no unknown case: a missing start time shows as "0 sec".
              tmp.StartTime = startTime + " sec";
            }
            tmp.Index = currentAudioTrackNumber++;
            tmpAudioTrackList.Add(tmp);
          }
          else if (trackType == "video")
          {
            VideoTrack tmp = new VideoTrack();

            {
              Int32 pixelWidth = (Int32)track.getInt("pixel-width", 0);
              tmp.Width = pixelWidth == 0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : pixelWidth + " pixels";
            }

            {
              Int32 pixelHeight = (Int32)track.getInt("pixel-height", 0);
              tmp.Height = pixelHeight == 0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : pixelHeight + " pixels";
            }

            {
              Int32 aspectWidth = (Int32)track.getInt("display-aspect-ratio-width", 0);
              tmp.AspectWidth = (aspectWidth == 0) ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : "" + aspectWidth;
            }

            {
              Int32 aspectHeight = (Int32)track.getInt("display-aspect-ratio-height", 0);
              tmp.AspectHeight = (aspectHeight == 0) ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : "" + aspectHeight;
            }

            {
              Double frames = track.getDouble("frame-rate", 0.0);
              tmp.Framerate = frames == 0.0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : frames + " fps";
            }

            {
              // A missing field order yields the literal "Unknown" rather than the translated
              // unknown string; null from the lookup becomes empty text.
              String tmpFieldOrder = track.getString("field-order", "Unknown");
              tmp.FieldOrder = (tmpFieldOrder != null) ? tmpFieldOrder : "";
            }

            {
              Double bitrate = track.getDouble("bitrate", 0.0);
              tmp.Bitrate = bitrate == 0.0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : bitrate + " bps";
            }

            {
              Double duration2 = track.getDouble("duration", 0.0);
              tmp.Duration = duration2 == 0.0 ? TranslationManager.Instance.GetStringResource("MediaInfoUnknown") : Math.Round(duration2, 3) + " sec";
            }

            {
              Double startTime = track.getDouble("start-time", 0.0);
              tmp.StartTime = startTime + " sec";
            }

            tmp.Index = currentVideoTrackNumber++;
            tmpVideoTrackList.Add(tmp);
          }
        }

        // The lists are built in temporaries and assigned once, so each property raises a single
        // change notification with the complete list.
        AudioTracks = tmpAudioTrackList;
        VideoTracks = tmpVideoTrackList;
      }
    }
  }

  /// <summary>
  /// View model for the SaveDialog
  /// </summary>
  public class SaveDialogViewModel : ViewModelBase
  {
    private FileBrowser browser;
    private SaveDialogViewModel.CancelCommandModel cancelCommandModel;
    private SaveDialog dialog;
    private SaveDialogViewModel.OkCommandModel okCommandModel;
    private FileBrowserViewModel sourceFileBrowserViewModel;

    /// <summary>
    /// Creates an instance of the view model that will be used to configure
    /// the data context for the file save dialog.
    /// </summary>
    /// <param name="browser">
    /// Reference to the File Browser interface that created the save dialog.
    /// </param>
    /// <param name="dialog">
    /// The save dialog holding the binding between this view model and the file
    /// dialog's layout.
    /// </param>
    public SaveDialogViewModel(SaveDialog dialog, FileBrowser browser)
    {
      okCommandModel = new SaveDialogViewModel.OkCommandModel(this);
      cancelCommandModel = new SaveDialogViewModel.CancelCommandModel(this);
      this.browser = browser;
      this.dialog = dialog;
      // The dialog starts with an empty folder collection; the two false flags are passed through
      // to FileBrowserViewModel unchanged.
      sourceFileBrowserViewModel = new FileBrowserViewModel(new System.Collections.ObjectModel.ObservableCollection<FileBrowserFolderModel>(), false, false);
    }

    public CommandModelBase CancelCommand
    {
      get {
        return cancelCommandModel;
      }
    }

    /// <summary>
    /// Accessor for accessing the dialog associated with this view model.
    /// </summary>
    public SaveDialog Dialog
    {
      get {
        return dialog;
      }
    }

    public SaveDialogViewModel.OkCommandModel OkCommand
    {
      get {
        return okCommandModel;
      }
    }

    /// <summary>
    /// Accessor for accessing the FileBrowserViewModel associated with this
    /// view model.
    /// </summary>
    public FileBrowserViewModel SourceFileBrowserViewModel
    {
      get {
        return sourceFileBrowserViewModel;
      }
      private set {
        if (sourceFileBrowserViewModel != value)
        {
          sourceFileBrowserViewModel = value;
          SendPropertyChanged("SourceFileBrowserViewModel");
        }
      }
    }

    public class CancelCommandModel : CommandModelBase
    {
      public CancelCommandModel(SaveDialogViewModel viewModel) : base(viewModel) {}

      public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
      {
        (_viewModel as SaveDialogViewModel).Dialog.Close();
      }

      public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
      {
        e.CanExecute = true;
        e.Handled = true;
      }
    }

    public class OkCommandModel : CommandModelBase
    {
      public OkCommandModel(SaveDialogViewModel viewModel) : base(viewModel) {}

      public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
      {
        // Only local paths are checked for an existing file; a URL without a local file never
        // triggers the overwrite prompt.
        if (File.Exists((_viewModel as SaveDialogViewModel).Dialog.SelectedUrl.LocalPath))
        {
          if (MessageBox.Show(string.Format(TranslationManager.Instance.GetStringResource("ObjectExistsWarning"), (_viewModel as SaveDialogViewModel).Dialog.SelectedUrl.Name),
                              TranslationManager.Instance.GetStringResource("ObjectExistsWarningHeader"),
                              MessageBoxButton.OKCancel,
                              MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
          {
            // Returning here leaves the dialog open and OkSelected unset so the user can pick
            // another name.
            return; // The OK button was clicked, but the user cancelled the ovewrite operation
          }
        }
        (_viewModel as SaveDialogViewModel).Dialog.OkSelected = true;
        (_viewModel as SaveDialogViewModel).Dialog.Close();
      }

      public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
      {
        // OK is enabled only while the name box has text; an empty name disables it and leaves the
        // event unhandled for other handlers.
        if ((_viewModel as SaveDialogViewModel).Dialog.saveNameTextBox.Text != "")
        {
          e.CanExecute = true;
          e.Handled = true;
        }
        else
        {
          e.CanExecute = false;
          e.Handled = false;
        }
      }
    }
  }

  /// <summary>
  /// View model used by URL picker to handle binding with the layout itself.
  /// </summary>
  public class UrlPickerViewModel : ViewModelBase
  {
    private UrlPickerViewModel.AddBookmarkCommandModel addBookmarkCommandModel;
    private UrlPickerViewModel.BrowseCommandModel browseCommandModel;
    private FileBrowser browser;
    private UrlPickerViewModel.CancelBookmarkCommandModel cancelBookmarkCommandModel;
    private BrowseFormatModel currentBrowseFormatModel;
    private FileBrowserFolderViewModel folderViewModel;
    private UrlPickerModel model;
    private FileBrowserViewModel sourceFileBrowserViewModel;
  
  
    public UrlPickerViewModel(UrlPickerModel model, FileBrowser browser, Window window)
    {
      // The third argument differs from the save dialog's, and items in this browser are marked
      // not inspectable.
      sourceFileBrowserViewModel = new FileBrowserViewModel(new System.Collections.ObjectModel.ObservableCollection<FileBrowserFolderModel>(), false, true);
      addBookmarkCommandModel = new UrlPickerViewModel.AddBookmarkCommandModel(window, this);
      cancelBookmarkCommandModel = new UrlPickerViewModel.CancelBookmarkCommandModel(window, this);
      // The browse command is bound to the folder browser view model rather than to this view
      // model, so its _viewModel is the FileBrowserViewModel.
      browseCommandModel = new UrlPickerViewModel.BrowseCommandModel(browser, model, sourceFileBrowserViewModel);
      this.browser = browser;
      this.model = model;
      sourceFileBrowserViewModel.ItemsInspectable = false;
    }

    public CommandModelBase AddBookmarkCommand
    {
      get {
        return addBookmarkCommandModel;
      }
    }

    public CommandModelBase BrowseCommand
    {
      get {
        return browseCommandModel;
      }
    }

    /// <summary>
    /// Defaults to true; clearing it lets the format be set without wiping the model fields and
    /// folder list.
    /// </summary>
    private bool browseFormatUpdatesBrowser = true;
    public bool BrowseFormatUpdatesBrowser
    {
      get
      {
        return browseFormatUpdatesBrowser;
      }
      set
      {
        browseFormatUpdatesBrowser = value;
      }
    }
    public CommandModelBase CancelBookmarkCommand
    {
      get {
        return cancelBookmarkCommandModel;
      }
    }

    /// <summary>
    /// Currently selected value in the browse format combo box
    /// </summary>
    public BrowseFormatModel CurrentBrowseFormatModel
    {
      get {
        return currentBrowseFormatModel;
      }
      set {
        if (currentBrowseFormatModel != value)
        {
          currentBrowseFormatModel = value;
          SendPropertyChanged("CurrentBrowseFormatModel");

          // Some browse formats need to update the file browser based
          // on the current selection.
          if (currentBrowseFormatModel != null && BrowseFormatUpdatesBrowser)
          {
            // Changing format resets the URL fields and replaces the port and label with the
            // format's defaults, discarding what the user typed.
            model.ClearFields();
            model.Port = currentBrowseFormatModel.DefaultPort;
            model.UrlLabel = currentBrowseFormatModel.Protocol;
            sourceFileBrowserViewModel.TopFolders.Clear();
            // Only the "Local" format repopulates the tree, after saving the media browser state;
            // other formats leave the top folders empty until browsing.
            if (currentBrowseFormatModel.Name == "Local") {
              Obratia.Ico.Library.LibraryViewModel.SerializeMediaBrowser();

              Obratia.Ico.Library.LibraryViewModel.LoadMediaBrowserFolders(sourceFileBrowserViewModel);
            }
          }
        }
      }
    }

    public UrlPickerModel Model
    {
      get {
        return model;
      }
    }
    public FileBrowserViewModel SourceFileBrowserViewModel
    {
      get {
        return sourceFileBrowserViewModel;
      }
      private set {
        if (sourceFileBrowserViewModel != value)
        {
          sourceFileBrowserViewModel = value;
          SendPropertyChanged("SourceFileBrowserViewModel");
        }
      }
    }

    public void OpenURL()
    {
      // Only the folder added by the previous call is removed, so repeated calls replace it
      // instead of stacking duplicates; folders added elsewhere stay.
      if (folderViewModel != null) {
        sourceFileBrowserViewModel.TopFolders.Remove(folderViewModel);
      }
      TreeViewItemGraphics graphics = new TreeViewItemGraphics();
      graphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
      graphics.ChildrensFormat = TreeViewItemGraphics.Format.Raster;
      graphics.LeafFormat = TreeViewItemGraphics.Format.Raster;
      IconPaths folderGraphics = new IconPaths("../FileBrowsing/Images/folder_closed.png", "../FileBrowsing/Images/folder_open.png", "../FileBrowsing/Images/folder_closed_error.png");
      graphics.CurrentRasterGraphics = folderGraphics;
      graphics.ChildrensRasterGraphics = folderGraphics;
      graphics.LeafRasterGraphics = new IconPaths("Images/unknown_file.png", "Images/unknown_file.png", "Images/unknown_file.png");
      folderViewModel = new FileBrowserFolderViewModel(new FileBrowserFolderModel(model.BrowseName, model.Url, true), null, graphics);
      sourceFileBrowserViewModel.AddTopFolder(folderViewModel);
      // Expands one level so the first children appear without walking the whole remote tree.
      folderViewModel.ExpandFolderRecursively(1);
    }

    public class AddBookmarkCommandModel : CommandModelBase
    {
      private Window window;
    
      public AddBookmarkCommandModel(Window window, UrlPickerViewModel viewModel) : base(viewModel)
      {
        this.window = window;
      }

      public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
      {
        (window as UrlPicker).OkSelected = true;
        window.Close();
      }

      public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
      {
        e.CanExecute = true;
        e.Handled = true;
      }
    }

    public class BrowseCommandModel : CommandModelBase
    {
      private FileBrowser browser;
      /// <summary>
      /// This command keeps its own folder reference, separate from the one OpenURL tracks, so each
      /// removes only what it added itself.
      /// </summary>
      private FileBrowserFolderViewModel folderViewModel;
      private UrlPickerModel model;
    
      public BrowseCommandModel(FileBrowser browser, UrlPickerModel model, FileBrowserViewModel sourceFileBrowserViewModel) : base(sourceFileBrowserViewModel)
      {
        this.browser = browser;
        this.model = model;
      }

      public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
      {
        if (folderViewModel != null) {
          (_viewModel as FileBrowserViewModel).TopFolders.Remove(folderViewModel);
        }
        TreeViewItemGraphics graphics = new TreeViewItemGraphics();
        graphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
        graphics.ChildrensFormat = TreeViewItemGraphics.Format.Raster;
        graphics.LeafFormat = TreeViewItemGraphics.Format.Raster;
        IconPaths folderGraphics = new IconPaths("../FileBrowsing/Images/folder_closed.png", "../FileBrowsing/Images/folder_open.png", "../FileBrowsing/Images/folder_closed_error.png");
        graphics.CurrentRasterGraphics = folderGraphics;
        graphics.ChildrensRasterGraphics = folderGraphics;
        graphics.LeafRasterGraphics = new IconPaths("Images/unknown_file.png", "Images/unknown_file.png", "Images/unknown_file.png");
        folderViewModel = new FileBrowserFolderViewModel(new FileBrowserFolderModel(model.BrowseName, model.Url, true), null, graphics);
        (_viewModel as FileBrowserViewModel).AddTopFolder(folderViewModel);
        folderViewModel.ExpandFolderRecursively(1);
      }

      public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
      {
        e.CanExecute = true;
        e.Handled = true;
      }
    }

    public class CancelBookmarkCommandModel : CommandModelBase
    {
      private Window window;
    
      public CancelBookmarkCommandModel(Window window, UrlPickerViewModel viewModel) : base(viewModel)
      {
        this.window = window;
      }

      public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
      {
        window.Close();
      }

      public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
      {
        e.CanExecute = true;
        e.Handled = true;
      }
    }
  }
}
