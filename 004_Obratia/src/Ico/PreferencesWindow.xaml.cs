/*
 * Shows and applies the local node's preferences in a WPF dialog whose controls bind to the
 * window's own dependency properties. The constructor pauses periodic license checks and calls
 * UpdateInformation, which reads node info, application settings and service startup modes into
 * the bound properties, turning stored seconds and policy strings into combo-box indices.
 * okButton_Clicked does the reverse: it maps each index back, sends through
 * ControlInterfaceManager only the values that differ from the node info, updates service startup
 * mode and account, saves settings and closes with a true result. Named storages live in
 * StorageCollection. Adding or removing one sends configuration commands to both the node and the
 * proxy through ClientProxyDataProvider, then reloads the list. OnClosing restarts the license
 * checks that the constructor stopped.
 */
namespace Obratia.Ico
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Configuration;
  using System.Drawing;
  using System.Security.Cryptography;
  using System.Text;
  using System.ServiceProcess;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Interop;
  using System.Windows.Media;
  using TranslationMarkupExtension;
  using Obratia.Outrun;
  using Obratia.Outrun.Utilities;
  using Obratia.Outrun.Utilities.Logging;
  using Obratia.Outrun.Utilities.LocalSystem;
  using Obratia.Ico.DataModel;
  using Obratia.Ico.FileBrowsing;
  using Obratia.Ico.License;
  using Obratia.Ico.Preview;

  /// <summary>
  /// Interaction logic for PreferencesWindow.xaml
  /// </summary>
  public partial class PreferencesWindow : Window
  {
    /// <summary>
    /// Second counts shared by okButton_Clicked, which sends them to the node, and
    /// UpdateInformation, which matches node values back to combo indices. This one is 60 x 60.
    /// </summary>
    private const int kSecondsIn1Hour = 3600;

    /// <summary>
    /// 7 x 86400 seconds; used by history index 2 and cache index 3, so both mappings must agree on
    /// this value.
    /// </summary>
    private const int kSecondsIn1Week = 604800;

    /// <summary>
    /// 24 x 3600 seconds; used by history index 1 and cache index 1.
    /// </summary>
    private const int kSecondsIn24Hours = 86400;

    /// <summary>
    /// 2 x 86400 seconds; only cache index 2 uses it.
    /// </summary>
    private const int kSecondsIn48Hours = 172800;

    /// <summary>
    /// Path of cache. Binding property.
    /// </summary>
    public static readonly DependencyProperty CachePathProperty = DependencyProperty.Register(
      "CachePath", typeof(string), typeof(PreferencesWindow), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Combo index for the update-check interval. okButton_Clicked maps 0, 1 and 2 to stored
    /// intervals of 1, 7 and 30, and any other index to 0. UpdateInformation maps them back, and
    /// any unmatched stored value gives 3.
    /// </summary>
    public static readonly DependencyProperty CheckForUpdatesProperty = DependencyProperty.Register(
      "CheckForUpdates", typeof(int), typeof(PreferencesWindow), new PropertyMetadata(0));

    /// <summary>
    /// Path of default preview. Binding property.
    /// </summary>
    public static readonly DependencyProperty DefaultPreviewSourcePathProperty = DependencyProperty.Register(
      "DefaultPreviewSourcePath", typeof(string), typeof(PreferencesWindow), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Path of default preview output folder. Binding property.
    /// </summary>
    public static readonly DependencyProperty DefaultPreviewOutputFolderProperty = DependencyProperty.Register(
      "DefaultPreviewOutputFolder", typeof(string), typeof(PreferencesWindow), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Written to the DontShutDownOnExit setting on OK. OnLaunchServiceAtWindowsStartupChanged also
    /// forces it to true whenever launch at startup turns on.
    /// </summary>
    public static readonly DependencyProperty DontShutDownServicesOnQuitProperty = DependencyProperty.Register(
      "DontShutDownServicesOnQuit", typeof(bool), typeof(PreferencesWindow), new PropertyMetadata(false));

    public static readonly DependencyProperty GenerateLogFilesProperty = DependencyProperty.Register(
      "GenerateLogFiles", typeof(bool), typeof(PreferencesWindow), new PropertyMetadata(false));

    /// <summary>
    /// Combo index for the scheduling policy: 0 is Hardware-Balanced, 1 is Round-Robin and 2 is
    /// Load-Balanced. The same strings are compared in UpdateInformation and sent in
    /// okButton_Clicked.
    /// </summary>
    public static readonly DependencyProperty JobSchedulingProperty = DependencyProperty.Register(
      "JobScheduling", typeof(int), typeof(PreferencesWindow), new PropertyMetadata(0));

    /// <summary>
    /// Cache preferences. Binding property.
    /// </summary>
    public static readonly DependencyProperty KeepCacheProperty = DependencyProperty.Register(
      "KeepCache", typeof(int), typeof(PreferencesWindow), new PropertyMetadata(0));

    /// <summary>
    /// History preferences. Binding property.
    /// </summary>
    public static readonly DependencyProperty KeepHistoryProperty = DependencyProperty.Register(
      "KeepHistory", typeof(int), typeof(PreferencesWindow), new PropertyMetadata(0));

    /// <summary>
    /// Registered with a change callback. Setting it to true, from UpdateInformation or from the
    /// UI, also sets DontShutDownServicesOnQuit; setting it to false leaves that flag alone.
    /// </summary>
    public static readonly DependencyProperty LaunchServiceAtWindowsStartupProperty = DependencyProperty.Register(
      "LaunchServiceAtWindowsStartup", typeof(bool), typeof(PreferencesWindow), new PropertyMetadata(false, OnLaunchServiceAtWindowsStartupChanged));

    /// <summary>
    /// Index 0 to 5 for the Logger levels off, fatal, error, warning, info and debug. The two
    /// switches in okButton_Clicked and UpdateInformation must keep this same order.
    /// </summary>
    public static readonly DependencyProperty LogFileLevelProperty = DependencyProperty.Register(
      "LogFileLevel", typeof(int), typeof(PreferencesWindow), new PropertyMetadata(0));

    /// <summary>
    /// True unless the node's jobs-OS-sched-prio string is exactly Normal, so an empty or missing
    /// value reads as low priority.
    /// </summary>
    public static readonly DependencyProperty LowPriorityProperty = DependencyProperty.Register(
      "LowPriority", typeof(bool), typeof(PreferencesWindow), new PropertyMetadata(false));

    /// <summary>
    /// Upper bound for the job slider, taken from the node's num-allowed-jobs.
    /// setRecomendedForCurrentHardware_Click clamps the recommended count to it, and
    /// GeneralTab_Click refreshes it.
    /// </summary>
    public static readonly DependencyProperty MaxSimultaneusJobsProperty = DependencyProperty.Register(
      "MaxSimultaneusJobs", typeof(int), typeof(PreferencesWindow), new PropertyMetadata(0));

    /// <summary>
    /// Number of jobs the node runs at once. OK sends it with SetNumberOfJobs only when it differs
    /// from the node's num-jobs.
    /// </summary>
    public static readonly DependencyProperty NumSimultaneusJobsProperty = DependencyProperty.Register(
      "NumSimultaneusJobs", typeof(int), typeof(PreferencesWindow), new PropertyMetadata(0));

    /// <summary>
    /// Mirrors the node's jobs-only-this-machine flag; OK sends it only when it changed.
    /// </summary>
    public static readonly DependencyProperty OnlyMyJobsProperty = DependencyProperty.Register(
      "OnlyMyJobs", typeof(bool), typeof(PreferencesWindow), new PropertyMetadata(false));

    /// <summary>
    /// Mirrors the node's publish-private flag; OK sends it only when it changed.
    /// </summary>
    public static readonly DependencyProperty PublishPrivateProperty = DependencyProperty.Register(
      "PublishPrivate", typeof(bool), typeof(PreferencesWindow), new PropertyMetadata(false));

    /// <summary>
    /// Mirrors the node's run-jobs-if-master flag; OK sends it only when it changed.
    /// </summary>
    public static readonly DependencyProperty RunJobsIfMasterProperty = DependencyProperty.Register(
      "RunJobsIfMaster", typeof(bool), typeof(PreferencesWindow), new PropertyMetadata(false));

    /// <summary>
    /// The default is true, but UpdateInformation overwrites it from settings. While it is true,
    /// the OK comparison ignores the user name and password.
    /// </summary>
    public static readonly DependencyProperty RunServicesAsLocalSystemProperty = DependencyProperty.Register(
      "RunServicesAsLocalSystem", typeof(bool), typeof(PreferencesWindow), new UIPropertyMetadata(true));

    /// <summary>
    /// Holds the password as plain text while the dialog is open. It is filled from
    /// SavedServicePassword and kept current by pwdText_PasswordChanged, because the PasswordBox's
    /// Password is not a dependency property.
    /// </summary>
    public static readonly DependencyProperty ServicePasswordProperty = DependencyProperty.Register(
      "ServicePassword", typeof(string), typeof(PreferencesWindow), new UIPropertyMetadata(""));

    /// <summary>
    /// Account name for the services when RunServicesAsLocalSystem is false. It is written to
    /// settings only after the credential update succeeds on OK.
    /// </summary>
    public static readonly DependencyProperty ServiceUserNameProperty = DependencyProperty.Register(
      "ServiceUserName", typeof(string), typeof(PreferencesWindow), new UIPropertyMetadata(""));

    /// <summary>
    /// Storage name. Binding property.
    /// </summary>
    public static readonly DependencyProperty StorageNameProperty = DependencyProperty.Register(
      "StorageName", typeof(string), typeof(PreferencesWindow), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Storage path. Binding property.
    /// </summary>
    public static readonly DependencyProperty StoragePathProperty = DependencyProperty.Register(
      "StoragePath", typeof(string), typeof(PreferencesWindow), new PropertyMetadata(string.Empty));
    
    /// <summary>
    /// Enables the add button. updateStorageAddButton recomputes it on text changes, and it is true
    /// only with a non-empty name and a picked URL.
    /// </summary>
    public static readonly DependencyProperty CanAddStorageProperty = DependencyProperty.Register(
      "CanAddStorage", typeof(bool), typeof(PreferencesWindow), new UIPropertyMetadata(false));

    /// <summary>
    /// Can remove storage. Binding property.
    /// </summary>
    public static readonly DependencyProperty CanRemoveStorageProperty = DependencyProperty.Register(
      "CanRemoveStorage", typeof(bool), typeof(PreferencesWindow), new UIPropertyMetadata(false));

    /// <summary>
    /// Storage row currently selected in the list. Its setter keeps CanRemoveStorage in step with
    /// whether a row is selected.
    /// </summary>
    private StorageViewModel currentSelected = null;    

    /// <summary>
    /// URL picked in browseStorageButton_Click. It is null until a folder is picked and is reset
    /// after a storage is added; both the add button and its handler require it.
    /// </summary>
    private UrlModel currentSelectedUrl = null;

    /// <summary>
    /// Backing list for StorageCollection. refreshNamedStorageList clears and rebuilds it in place.
    /// </summary>
    private ObservableCollection<StorageViewModel> storageCollection = new ObservableCollection<StorageViewModel>();

    /// <summary>
    /// Initializes a new instance of the PreferencesWindow class.
    /// </summary>
    public PreferencesWindow()
    {
      this.InitializeComponent();

      // Bindings in the XAML resolve against this window's own dependency properties.
      this.DataContext = this;

      // Relies on Application.Current being App, whose LicenseUpdater is used here and again in
      // OnClosing.
      App app = Application.Current as App;

      // License checks stay stopped while the dialog is open. OnClosing turns them back on if they
      // are still off.
      app.LicenseUpdater.StopPeriodicChecks();
      this.contentControlLicense.Content = new LicensePanelViewModel(app.LicenseUpdater);

      // Loads every bound value from node info and settings, and fills the storage list, before
      // the window is shown.
      this.UpdateInformation();
    }

    public string StorageName
    {
      get { return (string)GetValue(StorageNameProperty); }
      private set { SetValue(StorageNameProperty, value); }
    }

    public string StoragePath
    { 
      get { return (string)GetValue(StoragePathProperty); }
      private set { SetValue(StoragePathProperty, value); }
    }

    public bool CanAddStorage
    {
      get { return (bool)GetValue(CanAddStorageProperty); }
      private set { SetValue(CanAddStorageProperty, value); }
    }

    public bool CanRemoveStorage
    {
      get { return (bool)GetValue(CanRemoveStorageProperty); }
      private set { SetValue(CanRemoveStorageProperty, value); }
    }

    public StorageViewModel SelectedStorage
    {
      get { return this.currentSelected; }
      set
      {
        // Assigning the same row does nothing. Any other value updates the field and sets
        // CanRemoveStorage to whether the new value is non-null.
        if (this.SelectedStorage != value)
        {
          this.currentSelected = value;
          if (this.currentSelected != null)
          {
            CanRemoveStorage = true;
          }
          else
          {
            CanRemoveStorage = false;
          }
        }
      }
    }

    public ObservableCollection<StorageViewModel> StorageCollection
    {
      // Exposes the same collection instance for the window's lifetime. Changes are made in place,
      // so bound views receive them through ObservableCollection notifications.
      get { return this.storageCollection; }
    }

    public string CachePath
    { 
      get { return (string)GetValue(CachePathProperty); }
      private set { SetValue(CachePathProperty, value); }
    }

    public int CheckForUpdates
    {
      get { return (int)GetValue(CheckForUpdatesProperty); }
      private set { SetValue(CheckForUpdatesProperty, value); }
    }

    public string DefaultPreviewSourcePath
    {
      get { return (string)GetValue(DefaultPreviewSourcePathProperty); }
      private set { SetValue(DefaultPreviewSourcePathProperty, value); }
    }

    public string DefaultPreviewOutputFolder
    {
      get { return (string)GetValue(DefaultPreviewOutputFolderProperty); }
      private set { SetValue(DefaultPreviewOutputFolderProperty, value); }
    }

    public bool DontShutDownServicesOnQuit
    {
      get { return (bool)GetValue(DontShutDownServicesOnQuitProperty); }
      private set { SetValue(DontShutDownServicesOnQuitProperty, value); }
    }

    public bool GenerateLogFiles
    {
      get { return (bool)GetValue(GenerateLogFilesProperty); }
      private set { SetValue(GenerateLogFilesProperty, value); }
    }

    public int JobScheduling
    {
      get { return (int)GetValue(JobSchedulingProperty); }
      private set { SetValue(JobSchedulingProperty, value); }
    }

    public int KeepCache
    { 
      get { return (int)GetValue(KeepCacheProperty); }
      private set { SetValue(KeepCacheProperty, value); }
    }

    public int KeepHistory
    { 
      get { return (int)GetValue(KeepHistoryProperty); }
      private set { SetValue(KeepHistoryProperty, value); }
    }

    public bool LaunchServiceAtWindowsStartup
    {
      get { return (bool)GetValue(LaunchServiceAtWindowsStartupProperty); }
      private set { SetValue(LaunchServiceAtWindowsStartupProperty, value); }
    }

    public int LogFileLevel
    {
      get { return (int)GetValue(LogFileLevelProperty); }
      private set { SetValue(LogFileLevelProperty, value); }
    }

    public bool LowPriority
    {
      get { return (bool)GetValue(LowPriorityProperty); }
      private set { SetValue(LowPriorityProperty, value); }
    }

    public int MaxSimultaneusJobs
    {
      get { return (int)GetValue(MaxSimultaneusJobsProperty); }
      private set { SetValue(MaxSimultaneusJobsProperty, value); }
    }

    public int NumSimultaneusJobs
    { 
      get { return (int)GetValue(NumSimultaneusJobsProperty); }
      private set { SetValue(NumSimultaneusJobsProperty, value); }
    }

    public bool OnlyMyJobs
    {
      get { return (bool)GetValue(OnlyMyJobsProperty); }
      private set { SetValue(OnlyMyJobsProperty, value); }
    }

    public bool PublishPrivate
    {
      get { return (bool)GetValue(PublishPrivateProperty); }
      private set { SetValue(PublishPrivateProperty, value); }
    }

    public bool RunJobsIfMaster
    {
      get { return (bool)GetValue(RunJobsIfMasterProperty); }
      private set { SetValue(RunJobsIfMasterProperty, value); }
    }

    public bool RunServicesAsLocalSystem
    {
      get { return (bool)GetValue(RunServicesAsLocalSystemProperty); }
      set { SetValue(RunServicesAsLocalSystemProperty, value); }
    }

    public string ServicePassword
    {
      get { return (string)GetValue(ServicePasswordProperty); }
      set { SetValue(ServicePasswordProperty, value); }
    }

    /// <summary>
    /// The service account's password as the settings keep it: encrypted for the current Windows
    /// user. A value saved in plain text before is read as it stands.
    /// </summary>
    private static string SavedServicePassword
    {
      get
      {
        // The setting holds Base64 text of DPAPI output. Convert.FromBase64String throws on text
        // that is not Base64, and Unprotect throws on data not protected for this user, so either
        // case falls to the catch.
        string saved = (string)Properties.Settings.Default["ServicePassword"];
        try
        {
          return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser));
        }
        catch (Exception)
        {
          // Also covers a null setting, since FromBase64String throws on null and null is then
          // returned.
          return saved;
        }
      }
      set
      {
        // A null value is stored as the protected form of an empty string, so reading it back
        // gives an empty string rather than null.
        Properties.Settings.Default["ServicePassword"] = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? ""), null, DataProtectionScope.CurrentUser));
      }
    }

    public string ServiceUserName
    {
      get { return (string)GetValue(ServiceUserNameProperty); }
      set { SetValue(ServiceUserNameProperty, value); }
    }

    public System.Windows.Media.ImageSource SystemInformationImage
    {
      get
      {
        // A new BitmapSource is built from the system information icon's handle on each get.
        // Int32Rect.Empty keeps the icon's full area.
        System.Drawing.Icon icon = System.Drawing.SystemIcons.Information;
        var iconSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
        icon.Handle,
        System.Windows.Int32Rect.Empty,
        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        return iconSource;
      }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      App app = Application.Current as App;
      // Restarts checks only if they are off, matching StopPeriodicChecks in the constructor. This
      // runs on every close, including after OK and Cancel.
      if (!app.LicenseUpdater.ArePeriodicChecksEnabled)
      {
        app.LicenseUpdater.StartPeriodicChecks();
      }
      base.OnClosing(e);
    }

    /// <summary>
    /// Reloads the named storages from the node configuration.
    /// </summary>
    private void refreshNamedStorageList()
    {
      // The list is cleared first, so on an error reply it stays empty rather than showing stale
      // rows.
      this.storageCollection.Clear();

      var propRef = new Outrun.Properties();
      // Asks for the whole node{storages} subtree. The reply nests it under configuration and then
      // the same key, as read below.
      propRef.set("property-ref", "node{storages}");
      var propGet = ClientProxyDataProvider.Instance.SendCommandSync("admin.get.configuration-value", propRef);
      // Any error property in the reply ends the reload with nothing added.
      if (propGet.hasProperty("error"))
      {
        return;
      }
      else //no errors so we are good to go
      {
        Outrun.Properties root = propGet.getProperties("configuration").getProperties("node{storages}");
        foreach (var prop in root.getDict())
        {
          // Each child is cast to PropertyString. Its key becomes the display name and its string
          // the storage URL.
          Outrun.PropertyString pathProp = (Outrun.PropertyString)prop.Value;
          string path = pathProp.Value;
          StorageCollection.Add(new StorageViewModel() { Name = prop.Key, Path = path });
        }
      }
    }

    private void updateStorageAddButton(object sender, TextChangedEventArgs e)
    {
      // Requires both a non-empty StorageName and a URL picked through browseStorageButton_Click.
      if (this.StorageName != string.Empty && this.currentSelectedUrl != null)
      {
        this.CanAddStorage = true;
      }
      else
      {
        this.CanAddStorage = false;
      }
    }

    /// <summary>
    /// Called when user clicked to the button to browse cache location.
    /// </summary>
    /// <param name="sender">Event Sender.</param>
    /// <param name="e">A System Windows Routed Event that has occurred.</param>
    private void browseButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();

      // The dialog opens at the current cache path, and cancelling leaves the path unchanged. The
      // new path reaches the node only when OK is pressed.
      folderBrowser.SelectedPath = this.CachePath;

      if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        this.CachePath = folderBrowser.SelectedPath;
      }
    }

    private void browseStorageButton_Click(object sender, RoutedEventArgs e)
    {
      
      // Opens the picker for folders only, with the URL wizard hidden. SelectedUrl is read only
      // when OkSelected is true.
      UrlPicker imageBrowser = new UrlPicker() { PickerPickType = FileBrowsing.UrlPickerControl.PickType.Folders };
      imageBrowser.urlPickerControl.UrlWizardVisible = false;
      imageBrowser.ShowDialog();

      if (imageBrowser.OkSelected)
      {
        this.currentSelectedUrl = imageBrowser.SelectedUrl;
        // UrlPwd is what the path box shows. currentSelectedUrl keeps the full model for
        // buttonAddStorage_Click.
        this.StoragePath = imageBrowser.SelectedUrl.UrlPwd;
      }
    }

    private void buttonAddStorage_Click(object sender, RoutedEventArgs e)
    {
      // Repeats the test from updateStorageAddButton, so a click cannot add a storage without both
      // a name and a URL.
      if (this.StorageName != string.Empty && this.currentSelectedUrl != null)
      {
        string value = this.currentSelectedUrl.Url;
        // UrlModel formats the URL comming from the custom dialog.
        // show a dialog to enter a URL for further urlformats.
        if (!(value.Contains("smb:/") ||
              value.Contains("ftp:/")))
        {
          if (value.Contains("file:/") && !value.Contains("file:///"))
          {
            value = value.Replace("file:/", "file:///");
          }
          else if (!value.Contains("file:"))
          {
            value = "file:///" + value.Replace(":", "%3a");
          }
        }

        // Pattern anchored at the end of the string, so a URL that already ends in / is left as
        // is.
        var patternEnding = new System.Text.RegularExpressions.Regex(@"/$");
        var v = patternEnding.Match(value);
        if (!v.Success)
        {
          // ending character "/" is missing.
          value = value + "/";
        }

        // The final form comes from UrlModel.FileUrlFromPath and is the value written to both
        // configurations.
        value = UrlModel.FileUrlFromPath(value);

        var propRef1 = new Outrun.Properties();
        // Key node{storages}{name} in the node configuration; refreshNamedStorageList reads this
        // subtree back.
        propRef1.set("node{storages}{" + this.StorageName + "}", value);
        ClientProxyDataProvider.Instance.SendCommandSync("admin.set.configuration-value", propRef1);

        var propRef2 = new Outrun.Properties();
        propRef2.set("storages{" + this.StorageName + "}", value);
        // Mirrors the entry into the proxy configuration under storages{name}. Both sends are
        // synchronous.
        ClientProxyDataProvider.Instance.SendCommandSync("proxy.admin.set.configuration-value", propRef2);

        // Reloads from the node so the list shows what the node now holds.
        this.refreshNamedStorageList();

        // Clears the inputs so the next entry needs a new name and a new picked URL.
        this.StorageName = string.Empty;
        this.StoragePath = string.Empty;
        this.currentSelectedUrl = null;
      }
    }

    private void buttonRemoveStorage_Click(object sender, RoutedEventArgs e)
    {
      if (this.SelectedStorage != null)
      {
        // Erases from the node and then from the proxy, using the same two keys that
        // buttonAddStorage_Click writes.
        var propRef = new Outrun.Properties();
        propRef.set("property-ref", "node{storages}{" + this.SelectedStorage.Name + "}");
        ClientProxyDataProvider.Instance.SendCommandSync("admin.erase.configuration-value", propRef);

        var proxyRef = new Outrun.Properties();
        proxyRef.set("property-ref", "storages{" + this.SelectedStorage.Name + "}");
        ClientProxyDataProvider.Instance.SendCommandSync("proxy.admin.erase.configuration-value", proxyRef);

        // Removes the row locally first. The reload after it clears the list and refills it from
        // the node's reply.
        this.StorageCollection.Remove(this.SelectedStorage);

        this.refreshNamedStorageList();
      }
    }

    private void browseDefaultPreviewSource_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog fileBrowser = new System.Windows.Forms.OpenFileDialog();
      // Only one existing file can be chosen. The result goes to the DefaultPreviewSource setting
      // only when OK is pressed.
      fileBrowser.Multiselect = false;
      fileBrowser.CheckFileExists = true;
      fileBrowser.CheckPathExists = true;
      fileBrowser.InitialDirectory = this.DefaultPreviewSourcePath;
      if (fileBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        // Resource selected.
        this.DefaultPreviewSourcePath = fileBrowser.FileName;
      }
    }

    private void browseDefaultPreviewOutputFolder_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();

      // The choice stays in the bound property until okButton_Clicked writes it to the
      // DefaultPreviewOutputFolder setting.
      folderBrowser.SelectedPath = this.DefaultPreviewOutputFolder;

      if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        this.DefaultPreviewOutputFolder = folderBrowser.SelectedPath;
      }
    }

    /// <summary>
    /// Called when user clicked to the button to cancel preferences.
    /// </summary>
    /// <param name="sender">Event Sender.</param>
    /// <param name="e">A System Windows Routed Event that has occurred.</param>
    private void cancelButton_Clicked(object sender, RoutedEventArgs e)
    {
      // Cancel reapplies the saved account, not the edited one.
      this.RunServicesAsLocalSystem = (bool)Properties.Settings.Default["RunServicesAsLocalSystem"];
      // The reset runs before the service checks because UpdateServiceCredentials reads these
      // bound properties.
      this.ServiceUserName = (string)Properties.Settings.Default["ServiceUserName"];
      this.ServicePassword = SavedServicePassword;

      //verify that the services are running so the user can change the preferences
      if (ServiceManager.ServiceStatus("Episode Assistant Service") != ServiceControllerStatus.Running && !UpdateServiceCredentials())
      {
        // Reached only when the service is not running and reapplying the account failed. The
        // dialog stays open after the error box.
        return;
      }
      // The && short-circuits, so a running service skips the update; each later stopped service
      // can call UpdateServiceCredentials again, and each call applies the account to all six
      // services.
      if (ServiceManager.ServiceStatus("Episode Node Service") != ServiceControllerStatus.Running && !UpdateServiceCredentials())
      {
        return;
      }
      if (ServiceManager.ServiceStatus("Episode IOserver Service") != ServiceControllerStatus.Running && !UpdateServiceCredentials())
      {
        return;
      }
      if (ServiceManager.ServiceStatus("Episode XML-RPC Service") != ServiceControllerStatus.Running && !UpdateServiceCredentials())
      {
        return;
      }
      if (ServiceManager.ServiceStatus("Episode JSON-RPC Service") != ServiceControllerStatus.Running && !UpdateServiceCredentials())
      {
        return;
      }
      if (ServiceManager.ServiceStatus("Episode Client Proxy Service") != ServiceControllerStatus.Running && !UpdateServiceCredentials())
      {
        return;
      }

      // Closes with a false result only when no service check failed. No step in this handler
      // calls Settings.Save.
      this.DialogResult = false;
      this.Close();
    }

    /// <summary>
    /// Called when the user clicks Check for updates.
    /// </summary>
    /// <param name="sender">Event Sender.</param>
    /// <param name="e">A System Windows Routed Event that has occurred.</param>
    private void checkForUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // Stores the time of this manual check and saves it before the check runs.
      Properties.Settings.Default.LastCheckedForUpdates = DateTime.Now;
      Properties.Settings.Default.Save();

      AutoUpdate.CheckIfUpdateNeeded(true, false);
    }

    /// <summary>
    /// Called when user clicked to the button to clear file cache.
    /// </summary>
    /// <param name="sender">Event Sender.</param>
    /// <param name="e">A System Windows Routed Event that has occurred.</param>
    private void clearFileCache_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      string errorString = null;
      // On failure the reason comes back through errorString and is shown to the user; on success
      // nothing is shown.
      if (!ControlInterfaceManager.Instance.CleanCache(out errorString))
      {
        System.Console.WriteLine("Error: CleanCache("+errorString+")");

        System.Windows.MessageBox.Show("Failed to clean resource path: " + errorString + ". Please select another cache location to ensure further transcodes run properly. ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Called when user clicked to the button to clear history.
    /// </summary>
    /// <param name="sender">Event Sender.</param>
    /// <param name="e">A System Windows Routed Event that has occurred.</param>
    private void clearHistory_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        string errorString = null;
        // Node history is cleaned first. The model pruning below runs only if that succeeded and a
        // cluster is loaded.
        if (!ControlInterfaceManager.Instance.CleanHistory(out errorString))
        {
            System.Console.WriteLine("Error: CleanHistory(" + errorString + ")");
        }
        else //no errors
        {
        //    Also ask cluster model to to remove the Models that are in the history directly
        if (ClusterManagerModel.Instance.CurrentCluster != null)
        {
            // Items are gathered into these lists under the locks and removed in later passes,
            // because a collection cannot be changed while a foreach is enumerating it.
            List<SubmissionDataModel> submissions = new List<SubmissionDataModel>();
            List<WorkflowDataModel> workflows = new List<WorkflowDataModel>();
            List<TaskDataModel> tasks = new List<TaskDataModel>();

            lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
            {
                foreach (var submission in ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels)
                {
                  // Running monitors, and submissions whose progress is ProgressObjectRunning, are
                  // kept. Every other submission is cleared along with its workflows and their
                  // tasks.
                  if (submission.IsMonitor && submission.IsRunning)
                  {
                    // keep
                  }
                  else if (submission.ProgressObject is ProgressObjectRunning)
                  {
                    // keep
                  }
                  else
                  {
                    submissions.Add(submission);

                    // Locks nest in the order submission, workflow, task. The removal passes below
                    // take each lock on its own, in the same order.
                    lock (EnvironmentMonitor.JobStatusViewModel.WorkflowListLock)
                    {
                        foreach (var workflow in ClusterManagerModel.Instance.CurrentCluster.WorkflowDataModels)
                        {
                            // Workflows are matched to the submission by reference, and tasks to
                            // the workflow by reference.
                            if (workflow.Submission == submission)
                            {
                                workflows.Add(workflow);

                                lock (EnvironmentMonitor.JobStatusViewModel.TaskListLock)
                                {
                                    foreach (var task in ClusterManagerModel.Instance.CurrentCluster.TaskDataModels)
                                    {
                                        if (task.WorkflowDataModel == workflow)
                                        {
                                            tasks.Add(task);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A finished monitor is also removed from the cluster by its SourceID. The
                    // reply is only written to the console.
                    if (submission.IsMonitor)
                    {
                        // Remove monitor from monitor
                        var submissionRef = new Outrun.Properties();
                        submissionRef.set("state-id", submission.SourceID);
                        var ret = ClusterManagerModel.Instance.CurrentCluster.SendCommandSync("cluster.monitor.remove", submissionRef);

                        Console.WriteLine("Removed monitor result: " + ret);
                    }
                  }
                }
            }
            
            lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
            {
                // Removal uses the gathered references, so only the exact objects found above are
                // taken out of each list.
                foreach (var submission in submissions)
                {
                    ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.Remove(submission);
                }
            }

            lock (EnvironmentMonitor.JobStatusViewModel.WorkflowListLock)
            {
                foreach (var workflow in workflows)
                {
                    ClusterManagerModel.Instance.CurrentCluster.WorkflowDataModels.Remove(workflow);
                }
            }

            lock (EnvironmentMonitor.JobStatusViewModel.TaskListLock)
            {
                foreach (var task in tasks)
                {
                    ClusterManagerModel.Instance.CurrentCluster.TaskDataModels.Remove(task);
                }
            }

            // Prune the archive last, to avoid job events that were not received via job status
            var clean = new Outrun.Properties();
            // The empty Properties object means the command carries no arguments.
            ClientProxyDataProvider.Instance.SendCommandSync("proxy.admin.clean.history", clean);
        }
        }
    }

    /// <summary>
    /// Called when user clicked to the button to clear logfile.
    /// </summary>
    /// <param name="sender">Event Sender.</param>
    /// <param name="e">A System Windows Routed Event that has occurred.</param>
    private void ClearLogFileButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      Logger.ClearLogfile();
    }

    private void LicenseTabItem_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Matches Ctrl+C only with Control as the sole modifier, so Ctrl+Shift+C does not match.
      if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
      {
        var licensePanel = this.contentControlLicense.Content as LicensePanelViewModel;
        if (licensePanel != null)
        {
          // The key is marked handled only when the panel reports that it copied. Otherwise Ctrl+C
          // keeps its normal routing.
          e.Handled = licensePanel.DoCopyLicenseSerialnumber();
        }
      }

    }

    /// <summary>
    /// Called when user clicked to the button to accept preferences.
    /// </summary>
    /// <param name="sender">Event Sender.</param>
    /// <param name="e">A System Windows Routed Event that has occurred.</param>
    private void okButton_Clicked(object sender, RoutedEventArgs e)
    {
      string errorString = null;

      // Preview paths go straight into settings. They are persisted by the Save near the end,
      // which a failed credential update skips.
      Properties.Settings.Default["DefaultPreviewSource"] = this.DefaultPreviewSourcePath;
      Properties.Settings.Default["DefaultPreviewOutputFolder"] = this.DefaultPreviewOutputFolder;

      // Converts the index to seconds: 0 stays 0, 1 is 86400, 2 is 604800 and 3 is Int32.MaxValue.
      // Any other index leaves 0.
      int timeToKeep = 0;
      if (0 == KeepHistory)
      {
        timeToKeep = 0;
      }
      else if (1 == KeepHistory)
      {
        timeToKeep = kSecondsIn24Hours;
      }
      else if (2 == KeepHistory)
      {
        timeToKeep = kSecondsIn1Week;
      }
      else if (3 == KeepHistory)
      {
        timeToKeep = Int32.MaxValue;
      }

      // Sent only when the value differs from the node's history-keep-time. A failure is only
      // logged to the console, and OK carries on; the other node settings below follow the same
      // pattern.
      if (timeToKeep != UserDataHelper.Instance.LocalNodeInfo.getInt("history-keep-time", 0))
      {
        if (!ControlInterfaceManager.Instance.SetHistoryKeepTime(timeToKeep, out errorString))
        {
          System.Console.WriteLine("Error: SetHistoryKeepTime(" + errorString + ")");
        }
      }

      // An index outside 0 to 5 leaves Logger.LogFileLevel as it was.
      switch (LogFileLevel)
      {
        case 0:
          Logger.LogFileLevel = Logger.LogLevel.off;
          break;
        case 1:
          Logger.LogFileLevel = Logger.LogLevel.fatal;
          break;
        case 2:
          Logger.LogFileLevel = Logger.LogLevel.error;
          break;
        case 3:
          Logger.LogFileLevel = Logger.LogLevel.warning;
          break;
        case 4:
          Logger.LogFileLevel = Logger.LogLevel.info;
          break;
        case 5:
          Logger.LogFileLevel = Logger.LogLevel.debug;
          break;
      }

      // Stores the level's enum name; for example, index 3 saves warning.
      Properties.Settings.Default.LogFileLevel = Logger.LogFileLevel.ToString();

      if (PublishPrivate != UserDataHelper.Instance.LocalNodeInfo.getBoolean("publish-private", false))
      {
        if (!ControlInterfaceManager.Instance.SetPrivatePublish(PublishPrivate, out errorString))
        {
          System.Console.WriteLine("Error: SetPrivatePublish(" + errorString + ")");
        }
      }

      if (OnlyMyJobs != UserDataHelper.Instance.LocalNodeInfo.getBoolean("jobs-only-this-machine", false))
      {
        if (!ControlInterfaceManager.Instance.SetAcceptOnlyMyJobs(OnlyMyJobs, out errorString))
        {
          System.Console.WriteLine("Error: SetAcceptOnlyMyJobs(" + errorString + ")");
        }
      }

      if (RunJobsIfMaster != UserDataHelper.Instance.LocalNodeInfo.getBoolean("run-jobs-if-master", false))
      {
        if (!ControlInterfaceManager.Instance.SetRunJobsIfMaster(RunJobsIfMaster, out errorString))
        {
          System.Console.WriteLine("Error: SetRunJobsIfMaster(" + errorString + ")");
        }
      }

      // Scheduling hardware, 3 options
      string userPolicy = string.Empty;
      // The policy strings must match those that UpdateInformation compares against.
      if (0 == JobScheduling)
      {
        userPolicy = "Hardware-Balanced";
      }
      else if (1 == JobScheduling)
      {
        userPolicy = "Round-Robin";
      }
      else if (2 == JobScheduling)
      {
        userPolicy = "Load-Balanced";
      }

      if (userPolicy != UserDataHelper.Instance.LocalNodeInfo.getString("scheduling-policy", string.Empty))
      {
        if (!ControlInterfaceManager.Instance.SetJobScheduling(userPolicy, out errorString))
        {
          System.Console.WriteLine("Error: SetJobScheduling(" + errorString + ")");
        }
      }

      // Update services to apropriate startup mode
      if (LaunchServiceAtWindowsStartup == true)
      {
        // Startup mode is applied every time OK is pressed. UpdateServicesStartupMode changes only
        // the services whose mode differs.
        this.UpdateServicesStartupMode(ServiceManager.ServiceStartupMode.Automatic);
      }
      else
      {
        this.UpdateServicesStartupMode(ServiceManager.ServiceStartupMode.Manual);
      }

      // Stored under DontShutDownOnExit, the key that UpdateInformation reads.
      Properties.Settings.Default["DontShutDownOnExit"] = this.DontShutDownServicesOnQuit;

      bool changedCredentials = false;
      // Credentials change when the account type changed, or, for a user account, when the name or
      // password differs from the saved ones. Switching to local system with an unchanged name
      // still counts as a change.
      if (Obratia.Ico.Properties.Settings.Default.RunServicesAsLocalSystem != this.RunServicesAsLocalSystem ||
          (!RunServicesAsLocalSystem && (Obratia.Ico.Properties.Settings.Default.ServiceUserName != this.ServiceUserName ||
                                         SavedServicePassword != this.ServicePassword)))
      {
        // On failure OK returns before Save, so the settings written so far are not persisted and
        // the dialog stays open. Node values already sent above remain changed.
        if (!this.UpdateServiceCredentials())
        {
          return;
        }
        
        Properties.Settings.Default["ServiceUserName"] = this.ServiceUserName;
        // The setter encrypts the password before storing it, and Save below persists it.
        SavedServicePassword = this.ServicePassword;

        changedCredentials = true;
      }

      // num-jobs defaults to the current value, so a missing key never counts as a change.
      if (NumSimultaneusJobs != (int)UserDataHelper.Instance.LocalNodeInfo.getInt("num-jobs", NumSimultaneusJobs))
      {
        if (!ControlInterfaceManager.Instance.SetNumberOfJobs(NumSimultaneusJobs, out errorString))
        {
          System.Console.WriteLine("Error: SetNumberOfJobs(" + errorString + ")");
        }
      }

      string currentPriority = UserDataHelper.Instance.LocalNodeInfo.getString("jobs-OS-sched-prio", string.Empty);
      bool currentLowPrio = false;
      // Same rule as UpdateInformation: any value other than Normal counts as low priority.
      if (currentPriority.Equals("Normal"))
      {
        currentLowPrio = false;
      }
      else
      {
        currentLowPrio = true;
      }
      if (LowPriority != currentLowPrio)
      {
        if (!ControlInterfaceManager.Instance.SetJobsLowPrio(LowPriority, out errorString))
        {
          System.Console.WriteLine("Error: SetJobsLowPrio(" + errorString + ")");
        }
      }

      // Converts the cache index to seconds: 0 is 3600, 1 is 86400, 2 is 172800, 3 is 604800 and 4
      // is -1. UpdateInformation maps any unknown stored value back to 4.
      int cacheTime = 0;
      if (0 == KeepCache)
      {
        cacheTime = kSecondsIn1Hour;
      }
      else if (1 == KeepCache)
      {
        cacheTime = kSecondsIn24Hours;
      }
      else if (2 == KeepCache)
      {
        cacheTime = kSecondsIn48Hours;
      }
      else if (3 == KeepCache)
      {
        cacheTime = kSecondsIn1Week;
      }
      else if (4 == KeepCache)
      {
        cacheTime = -1;
      }

      if (cacheTime != UserDataHelper.Instance.LocalNodeInfo.getInt("client-cache-time", 0))
      {
        if (!ControlInterfaceManager.Instance.SetCacheKeepTime(cacheTime, out errorString))
        {
          System.Console.WriteLine("Error: SetCacheKeepTime(" + errorString + ")");
        }
      }

      // The new path is sent only when it differs from the node's resource-base-path.
      if (CachePath != UserDataHelper.Instance.LocalNodeInfo.getString("resource-base-path", string.Empty))
      {
        ClientProxyDataProvider.Instance.SetCacheResourcePath(CachePath);
      }

      // Index 0, 1 and 2 store intervals of 1, 7 and 30. Any other index stores 0, which
      // UpdateInformation reads back as index 3.
      int checkForUpdates = this.CheckForUpdates;
      if (checkForUpdates == 0)
      {
        Properties.Settings.Default["CheckForUpdatesInterval"] = 1;
      }
      else if (1 == checkForUpdates)
      {
        Properties.Settings.Default["CheckForUpdatesInterval"] = 7;
      }
      else if (2 == checkForUpdates)
      {
        Properties.Settings.Default["CheckForUpdatesInterval"] = 30;
      }
      else
      {
        Properties.Settings.Default["CheckForUpdatesInterval"] = 0;
      }

      // One Save persists every setting written in this handler and in UpdateServiceCredentials.
      Properties.Settings.Default.Save();

      //Give the service user the right to log on as a service
      if (changedCredentials && !RunServicesAsLocalSystem)
      {
        // Granted only after new credentials for a user account took effect, so that account may
        // log on as a service.
        LsaUtility.SetRight(ServiceUserName, "SeServiceLogonRight");
      }

      // A true result tells the caller the preferences were applied. Closing also runs OnClosing.
      this.DialogResult = true;
      this.Close();
    }

    private static void OnLaunchServiceAtWindowsStartupChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      // Acts only on a change to true. It writes through SetValue on the dependency property, the
      // same store the DontShutDownServicesOnQuit wrapper reads.
      if ((bool)e.NewValue == true)
      {
        var prefWindow = d as PreferencesWindow;
        if (prefWindow != null )
        {
          prefWindow.SetValue(DontShutDownServicesOnQuitProperty, true);
        }
      }
    }

    private void pwdText_PasswordChanged(object sender, RoutedEventArgs e)
    {
      // Copies each change from the PasswordBox so that the OK comparison and
      // UpdateServiceCredentials see the typed value.
      this.ServicePassword = this.pwdText.Password;
    }

    /// <summary>
    /// Resets the freqency of the UI warning messages back to displaying the messages
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">A System Windows Routed Event that has occurred</param>
    private void resetAllUIWarnings_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      foreach (var item in Properties.Settings.Default.Properties)
      {
        // Every setting whose name starts with warningWindow_ is set back to true. Each item is
        // cast to SettingsProperty to read its name.
        if (((SettingsProperty)item).Name.StartsWith("warningWindow_"))
        {
          Properties.Settings.Default[((SettingsProperty)item).Name] = true;
        }
      }

      // Save to options file
      Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Called when user clicked to the button to set default file cache path.
    /// </summary>
    /// <param name="sender">Event Sender.</param>
    /// <param name="e">A System Windows Routed Event that has occurred.</param>
    private void setDefaultFileCache_Click(object sender, System.Windows.RoutedEventArgs e)
    { 
      // An empty path asks for the default cache location. On success, node info is reloaded so
      // the box shows the path the node now reports.
      if (ClientProxyDataProvider.Instance.SetCacheResourcePath(string.Empty))
      {
        ControlInterfaceManager.Instance.GetLocalNodeInfo();
        this.CachePath = UserDataHelper.Instance.LocalNodeInfo.getString("resource-base-path", string.Empty);
      }
    }

    /// <summary>
    /// Set jobs recommended by Obratia for this hardware
    /// </summary>
    private void setRecomendedForCurrentHardware_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // The recommended count is capped at the maximum: 8 recommended with a maximum of 6 sets 6.
      // A missing key gives 0.
      var recommendedJobs = (int)UserDataHelper.Instance.LocalNodeInfo.getInt("num-recommended-jobs", 0);
      if (MaxSimultaneusJobs < recommendedJobs)
      {
        recommendedJobs = MaxSimultaneusJobs; 
      }
      NumSimultaneusJobs = recommendedJobs;
    }

    /// <summary>
    /// Updates information to display.
    /// </summary>
    private void UpdateInformation()
    { 
      // Refreshes LocalNodeInfo before any of the reads below.
      ControlInterfaceManager.Instance.GetLocalNodeInfo();
      this.DefaultPreviewSourcePath = PreviewManager.DefaultPreviewSource;
      this.DefaultPreviewOutputFolder = PreviewManager.DefaultPreviewOutputFolder;

      // Keep history
      long keepHistorySeconds = UserDataHelper.Instance.LocalNodeInfo.getInt("history-keep-time", 0);
      // Exact second counts map to indices. Any other nonzero value, including Int32.MaxValue,
      // shows as 3.
      if (0 == keepHistorySeconds)
      {
        this.KeepHistory = 0;
      }
      else if (kSecondsIn24Hours == keepHistorySeconds)
      {
        this.KeepHistory = 1;
      }
      else if (kSecondsIn1Week == keepHistorySeconds)
      {
        this.KeepHistory = 2;
      }
      else
      {
        this.KeepHistory = 3;
      }

      // Keep cache
      long keepCacheSeconds = UserDataHelper.Instance.LocalNodeInfo.getInt("client-cache-time", 0);
      // Unlike history, 0 seconds has no match here and shows as index 4, the same as -1.
      if (kSecondsIn1Hour == keepCacheSeconds)
      {
        this.KeepCache = 0;
      }
      else if (kSecondsIn24Hours == keepCacheSeconds)
      {
        this.KeepCache = 1;
      }
      else if (kSecondsIn48Hours == keepCacheSeconds)
      {
        this.KeepCache = 2;
      }
      else if (kSecondsIn1Week == keepCacheSeconds)
      {
        this.KeepCache = 3;
      }
      else
      {
        this.KeepCache = 4;
      }

      // Reverse of the switch in okButton_Clicked. A level outside these six leaves LogFileLevel
      // at its previous value.
      switch (Logger.LogFileLevel)
      {
        case Logger.LogLevel.off:
          this.LogFileLevel = 0;
          break;
        case Logger.LogLevel.fatal:
          this.LogFileLevel = 1;
          break;
        case Logger.LogLevel.error:
          this.LogFileLevel = 2;
          break;
        case Logger.LogLevel.warning:
          this.LogFileLevel = 3;
          break;
        case Logger.LogLevel.info:
          this.LogFileLevel = 4;
          break;
          case Logger.LogLevel.debug:
          this.LogFileLevel = 5;
          break;
      }

      // Each lookup defaults to the current property, so a missing key keeps the existing value.
      this.NumSimultaneusJobs = (int)UserDataHelper.Instance.LocalNodeInfo.getInt("num-jobs", this.NumSimultaneusJobs);
      this.MaxSimultaneusJobs = (int)UserDataHelper.Instance.LocalNodeInfo.getInt("num-allowed-jobs", this.MaxSimultaneusJobs);

      // Private publishing
      this.PublishPrivate = UserDataHelper.Instance.LocalNodeInfo.getBoolean("publish-private", false);

      // Accept only my jobs
      this.OnlyMyJobs = UserDataHelper.Instance.LocalNodeInfo.getBoolean("jobs-only-this-machine", false);

      // Master run jobs
      this.RunJobsIfMaster = UserDataHelper.Instance.LocalNodeInfo.getBoolean("run-jobs-if-master", false);

      // Scheduling hardware
      string userPolicy = UserDataHelper.Instance.LocalNodeInfo.getString("scheduling-policy", string.Empty);
      // An unknown policy leaves JobScheduling at its last value, which starts at the metadata
      // default of 0.
      if (userPolicy.Equals("Hardware-Balanced"))
      {
        this.JobScheduling = 0;
      }
      else if (userPolicy.Equals("Round-Robin"))
      {
        this.JobScheduling = 1;
      }
      else if (userPolicy.Equals("Load-Balanced"))
      {
        this.JobScheduling = 2;
      }
      
      // Cache path.
      this.CachePath = UserDataHelper.Instance.LocalNodeInfo.getString("resource-base-path", string.Empty);

      string priority = UserDataHelper.Instance.LocalNodeInfo.getString("jobs-OS-sched-prio", string.Empty);
      // An empty or missing priority shows as low priority.
      if (priority.Equals("Normal"))
      {
        this.LowPriority = false;
      }
      else
      { 
        this.LowPriority = true; 
      }

      // Services
      try
      {
        // The cast throws if the setting is missing or of another type. The catch then stores
        // false and saves it at once.
        this.DontShutDownServicesOnQuit = (bool)Properties.Settings.Default["DontShutDownOnExit"];
      }
      catch
      {
        this.DontShutDownServicesOnQuit = false;
        Properties.Settings.Default["DontShutDownOnExit"] = this.DontShutDownServicesOnQuit;
        Properties.Settings.Default.Save();
      }

      ServiceManager.ServiceStartupMode assistantStartup = ServiceManager.GetServiceStartupMode("Episode Assistant Service");
      ServiceManager.ServiceStartupMode nodeStartup = ServiceManager.GetServiceStartupMode("Episode Node Service");
      ServiceManager.ServiceStartupMode ioserverStartup = ServiceManager.GetServiceStartupMode("Episode IOserver Service");
      ServiceManager.ServiceStartupMode clientProxyStartup = ServiceManager.GetServiceStartupMode("Episode Client Proxy Service");
      ServiceManager.ServiceStartupMode xmlRpcStartup = ServiceManager.GetServiceStartupMode("Episode XML-RPC Service");
      ServiceManager.ServiceStartupMode jsonRpcStartup = ServiceManager.GetServiceStartupMode("Episode JSON-RPC Service");
      // The box is ticked only when all six services are Automatic; a single Manual service clears
      // it.
      if (assistantStartup == ServiceManager.ServiceStartupMode.Automatic &&
          nodeStartup == ServiceManager.ServiceStartupMode.Automatic &&
          clientProxyStartup == ServiceManager.ServiceStartupMode.Automatic &&
          xmlRpcStartup == ServiceManager.ServiceStartupMode.Automatic &&
          ioserverStartup == ServiceManager.ServiceStartupMode.Automatic && 
          jsonRpcStartup == ServiceManager.ServiceStartupMode.Automatic)
      {
        // This triggers OnLaunchServiceAtWindowsStartupChanged, which turns
        // DontShutDownServicesOnQuit on even if the value read above was false.
        this.LaunchServiceAtWindowsStartup = true;
      }
      else
      {
        this.LaunchServiceAtWindowsStartup = false;
      }

      this.ServiceUserName = (string)Properties.Settings.Default["ServiceUserName"];
      // Decrypted through SavedServicePassword; this same value is what the OK comparison checks
      // against later.
      this.ServicePassword = SavedServicePassword;

      this.RunServicesAsLocalSystem = (bool)Properties.Settings.Default["RunServicesAsLocalSystem"];

      // Intervals 1, 7 and 30 map to indices 0, 1 and 2. Anything else, including 0, maps to 3.
      int checkForUpdateInterval = (int)Properties.Settings.Default["CheckForUpdatesInterval"];
      if (1 == checkForUpdateInterval)
      {
        this.CheckForUpdates = 0;
      }
      else if (7 == checkForUpdateInterval)
      {
        this.CheckForUpdates = 1;
      }
      else if (30 == checkForUpdateInterval)
      {
        this.CheckForUpdates = 2;
      }
      else
      {
        this.CheckForUpdates = 3;
      }

      // The storage list is reloaded last.
      this.refreshNamedStorageList();
    }

    /// <summary>
    /// Update account information for the services.
    /// </summary>
    /// <returns>true if success.</returns>
    private bool UpdateServiceCredentials()
    {
      // The account type is written to settings before the update is attempted and stays there
      // even if the update fails. Only a later Save makes it persistent.
      Properties.Settings.Default["RunServicesAsLocalSystem"] = this.RunServicesAsLocalSystem;

      if (this.RunServicesAsLocalSystem)
      {
        // Local system takes an empty name and password.
        var ret = this.UpdateServicesServiceAccout(ServiceManager.AccoutType.localSystem, "", "");
        switch (ret)
        {
          // AccessDenied shows its own message. Every other code except Success shows the generic
          // error, and both return false.
          case ServiceManager.ServiceReturnCode.Success:
            return true;
          case ServiceManager.ServiceReturnCode.AccessDenied:
            System.Windows.MessageBox.Show(TranslationManager.Instance.GetStringResource("UpdateServicesServiceAccoutAccessDeniedMessage"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
          case ServiceManager.ServiceReturnCode.NotSupported:
          default:
            System.Windows.MessageBox.Show(TranslationManager.Instance.GetStringResource("UpdateServicesServiceAccoutErrorMessage"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
      }
      else
      {
        // A user account passes the name and password from the bound properties as typed.
        var ret = this.UpdateServicesServiceAccout(ServiceManager.AccoutType.user, this.ServiceUserName, this.ServicePassword);
        switch (ret)
        {
          case ServiceManager.ServiceReturnCode.Success:
            return true;
          case ServiceManager.ServiceReturnCode.AccessDenied:
            System.Windows.MessageBox.Show(TranslationManager.Instance.GetStringResource("UpdateServicesServiceAccoutAccessDeniedMessage"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
          case ServiceManager.ServiceReturnCode.NotSupported:
          default:
            System.Windows.MessageBox.Show(TranslationManager.Instance.GetStringResource("UpdateServicesServiceAccoutErrorMessage"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
      }
    }

    /// <summary>
    /// Update account information for the services.
    /// </summary>
    /// <param name="user">Account type to run the services as.</param>
    /// <param name="serviceUserName">User name of the account.</param>
    /// <param name="servicePassword">Password of the account.</param>
    /// <returns>The first failing return code, or Success.</returns>
    private ServiceManager.ServiceReturnCode UpdateServicesServiceAccout(ServiceManager.AccoutType user, string serviceUserName, string servicePassword)
    {
      // All six services share one account, applied in this order.
      string[] services = new string[] {
        "Episode Node Service",
        "Episode IOserver Service",
        "Episode Assistant Service",
        "Episode Client Proxy Service",
        "Episode XML-RPC Service",
        "Episode JSON-RPC Service"
      };

      foreach (string service in services)
      {
        var ret = ServiceManager.SetServiceAccout(service, user, serviceUserName, servicePassword);
        // Stops at the first failure, so services earlier in the list keep the new account and
        // later ones keep the old one.
        if (ret != ServiceManager.ServiceReturnCode.Success)
        {
          return ret;
        }
      }

      return ServiceManager.ServiceReturnCode.Success;
    }

    /// <summary>
    /// Update startup mode for the services.
    /// </summary>
    /// <param name="newStartup">The startup mode to set.</param>
    /// <returns>true if success.</returns>
    private bool UpdateServicesStartupMode(ServiceManager.ServiceStartupMode newStartup)
    {
      // Same six services in the same order as UpdateServicesServiceAccout.
      string[] services = new string[] {
        "Episode Node Service",
        "Episode IOserver Service",
        "Episode Assistant Service",
        "Episode Client Proxy Service",
        "Episode XML-RPC Service",
        "Episode JSON-RPC Service"
      };

      foreach (string service in services)
      {
        var ss = ServiceManager.GetServiceStartupMode(service);
        // Services already in the requested mode are skipped. The first failure shows a warning
        // and returns false, leaving later services unchanged.
        if (ss != newStartup)
        {
          switch (ServiceManager.SetServiceStartupMode(service, newStartup))
          {
            case ServiceManager.ServiceReturnCode.Success:
            break;
          case ServiceManager.ServiceReturnCode.AccessDenied:
            System.Windows.MessageBox.Show(TranslationManager.Instance.GetStringResource("UpdateServicesRunModeAccessDeniedMessage"), TranslationManager.Instance.GetStringResource("WarningCaption"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
          case ServiceManager.ServiceReturnCode.NotSupported:
          default:
            System.Windows.MessageBox.Show(TranslationManager.Instance.GetStringResource("UpdateServicesRunModeErrorMessage"), TranslationManager.Instance.GetStringResource("WarningCaption"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
          }
        }
      }

      // Reached only when every service is in the requested mode.
      return true;
    }
    
    private void GeneralTab_Click(object sender, MouseButtonEventArgs e)
    {
      // Reloads node info on each tab click, then resets the slider maximum and MaxSimultaneusJobs
      // from num-allowed-jobs.
      ControlInterfaceManager.Instance.GetLocalNodeInfo();
      this.sliderMax.Maximum = (int)UserDataHelper.Instance.LocalNodeInfo.getInt("num-allowed-jobs", MaxSimultaneusJobs);
      this.MaxSimultaneusJobs =  (int)this.sliderMax.Maximum;
      // If the job count now exceeds the new maximum, the slider and the property are reloaded
      // from num-jobs. CoerceValue then makes the slider keep its value within the range, so a
      // maximum of 4 holds a value of 6 at 4.
      if(this.NumSimultaneusJobs > this.sliderMax.Maximum)
      {
        this.sliderMax.Value = (int)UserDataHelper.Instance.LocalNodeInfo.getInt("num-jobs", this.NumSimultaneusJobs);
        this.NumSimultaneusJobs = (int)UserDataHelper.Instance.LocalNodeInfo.getInt("num-jobs", this.NumSimultaneusJobs);
        this.sliderMax.CoerceValue(Slider.ValueProperty);
      }
    }
  }
}
