/*
 * Singleton view model behind the main application window. It handles the window's Close, About,
 * Cluster, Help and Support Information commands, switches the wait cursor, and keeps the window
 * title in step with license state. The static constructor builds the one instance from the
 * running App's LicenseUpdater, and the private constructor registers the command bindings and
 * subscribes to the updater's events. License refresh and title building each run on a new
 * background thread, and their results (title text and error dialogs) are posted back through the
 * application dispatcher. MainThreadDispatcher must be set before ShowWaitCursor or RestoreCursor
 * is called, since both use it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Obratia.Ico.DataModel;
using Obratia.Ico.License;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities.Notifications;
using Obratia.Soa.Application.Notifications;
using Input = System.Windows.Input;

namespace Obratia.Ico
{

    public sealed class MainApplicationWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Prefix of every title built by DoUpdateTitleText, and the title shown before the first
        /// update.
        /// </summary>
        private static readonly string ApplicationName = "Episode";

        #region Cursor

        private Input.Cursor cursor;

        public Input.Cursor Cursor
        {
            get { return cursor; }
            set 
            { 
                // The change is announced only when the reference differs, so assigning the same
                // cursor again sends no notification.
                if (cursor != value)
                {
                    cursor = value;
                    SendPropertyChanged("Cursor");
                }
            }
        }

        #endregion

        /// <summary>
        /// Set once in the static constructor from the assembly's major and minor version, and used
        /// as the fallback page whenever a help section can't be opened.
        /// </summary>
        private static readonly string DefaultHelpPath;
        private readonly LicenseUpdater licenseUpdater;

        #region Close

        /// <summary>
        /// Shuts down the whole application, not just the window, so Close on any
        /// MainApplicationWindow ends the process.
        /// </summary>
        public void CloseOnExecute(object sender, Input.ExecutedRoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        public void CloseOnQueryEnabled(object sender, Input.CanExecuteRoutedEventArgs e)
        {
            // Close is always available, and marking the event handled stops the CanExecute query
            // from routing further.
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion

        #region MainThreadDispatcher

        private Dispatcher mainThreadDispatcher;

        public Dispatcher MainThreadDispatcher
        {
            get { return mainThreadDispatcher; }
            set { mainThreadDispatcher = value; }
        }


        #endregion

        public void RestoreCursor()
        {
            // Clears the override asynchronously at Loaded priority, so it runs only after queued
            // work at Normal, DataBind and Render priority has finished.
            MainThreadDispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Threading.ThreadStart(
                () =>
                {
                    Input.Mouse.OverrideCursor = null;
                }
                ));
        }

        #region ShowAboutOnExecute

        public void ShowAboutOnExecute(object sender, Input.ExecutedRoutedEventArgs e)
        {
            // Opens the About window modally, owned by and centered on the main window, so this
            // call blocks until the window closes.
            AboutWindow aboutWindow = new AboutWindow
                {
                    Owner = MainApplicationWindow.Instance,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    IsAnimating = true,
                };
            aboutWindow.ShowDialog();
        }

        public void ShowAboutOnQueryEnabled(object sender, Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion

        #region ShowCluster

        public void ShowClusterOnExecute(object sender, Input.ExecutedRoutedEventArgs e)
        {
            MainApplicationWindow.ShowClusterWindow();
        }

        public void ShowClusterOnQueryEnabled(object sender, Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion

        #region Help

        public void ShowHelpOnExecute(object sender, Input.ExecutedRoutedEventArgs e)
        {
            // A missing or empty parameter means no section was named, so the default help page
            // opens. If that launch fails, the exception message and the path are shown in a
            // message box and logged.
            if (e.Parameter == null || e.Parameter as string == "")
            {
                Logger.Log(Logger.LogLevel.Error, this, "Missing help No link");
                try
                {
                    System.Diagnostics.Process.Start(DefaultHelpPath);
                }
                catch (Exception exception)
                {
                    string errorMessage = exception.Message + " : " + DefaultHelpPath;
                    MessageBox.Show(errorMessage);
                    Logger.Log(Logger.LogLevel.Error, this, errorMessage);
                }
            }
            else
            {
                try
                {
                    // Builds the section address from the assembly version and the parameter; for
                    // example, version 6.5 gives a "6-5" path segment followed by the section name
                    // in e.Parameter.
                    System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    System.Diagnostics.Process.Start(@"http://www.vendor.example/application-content/episode/help/" + version.Major + "-" + version.Minor + @"/EpisodeUsersGuide/" + e.Parameter);
                }
                catch
                {
                    // Any failure to launch the section falls back to the default help page, and a
                    // second failure is only logged.
                    Logger.Log(Logger.LogLevel.Error, this, "Missing help section: " + e.Parameter);
                    try
                    {
                        System.Diagnostics.Process.Start(DefaultHelpPath);
                    }
                    catch
                    {
                        Logger.Log(Logger.LogLevel.Error, this, "Missing help " + DefaultHelpPath);
                    }
                }

            }
        }

        public void ShowHelpOnQueryEnabled(object sender, Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion

        #region ShowSupportInformation

        public void ShowSupportInformationOnExecute(object sender, Input.ExecutedRoutedEventArgs e)
        {
            SupportInformationWindow supportWindow = new SupportInformationWindow();
            supportWindow.Owner = MainApplicationWindow.Instance;
            supportWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            supportWindow.ShowDialog();
        }

        public void ShowSupportInformationOnQueryEnabled(object sender, Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion

        #region String 

        /// <summary>
        /// Starts as the translated "NotConnected" text; the getter below prepends a translated
        /// prefix.
        /// </summary>
        private string _monitorExpanderTitle = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("NotConnected");

        private string _title = ApplicationName;


        /// <summary>
        /// The getter returns the translated prefix plus the stored text, while the setter compares
        /// and stores only the bare text; setting "X" makes the getter return the prefix followed
        /// by "X".
        /// </summary>
        public string MonitorExpanderTitle
        {
            get
            {
                return
                    Obratia.Ico.TranslationMarkupExtension.TranslationManager.Instance.GetStringResource(
                        "MonitorExpanderTitlePrefix") + _monitorExpanderTitle;
            }

            set
            {
                if (value != _monitorExpanderTitle)
                {
                    _monitorExpanderTitle = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MonitorExpanderTitle"));
                }
            }
        }

        public string Title
        {
            get { return _title; }

            set
            {
                if (value != _title)
                {
                    _title = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Title"));
                }
            }
        }

        #endregion

        public void ShowWaitCursor()
        {
            // Invoke is synchronous and Send is the highest dispatcher priority, so the wait
            // cursor is in place before the caller continues, even when called from a worker
            // thread.
            MainThreadDispatcher.Invoke(new System.Threading.ThreadStart(
                                            () =>
                                            {
                                                Input.Mouse.OverrideCursor = Input.Cursors.Wait;
                                            }), DispatcherPriority.Send);
        }

        private MainApplicationWindowViewModel(LicenseUpdater licenseUpdater)
        {
            // Each binding is registered twice: at class level on MainApplicationWindow, so every
            // window of that type handles the command, and in this view model's own
            // CommandBindings collection.
            Input.CommandBinding showClusterCommandBinding = new Input.CommandBinding(IcoCommands.ShowClusterCommand, ShowClusterOnExecute, ShowClusterOnQueryEnabled);
            Input.CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), showClusterCommandBinding);
            this.CommandBindings.Add(showClusterCommandBinding);

            Input.CommandBinding showSupportInformationCommandBinding = new Input.CommandBinding(IcoCommands.ShowSupportInformationCommand, ShowSupportInformationOnExecute, ShowSupportInformationOnQueryEnabled);
            Input.CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), showSupportInformationCommandBinding);
            this.CommandBindings.Add(showSupportInformationCommandBinding);

            Input.CommandBinding showAboutCommandBinding = new Input.CommandBinding(IcoCommands.ShowAboutCommand, ShowAboutOnExecute, ShowAboutOnQueryEnabled);
            Input.CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), showAboutCommandBinding);
            this.CommandBindings.Add(showAboutCommandBinding);

            Input.CommandBinding showHelpCommandBinding = new Input.CommandBinding(IcoCommands.ShowHelpCommand, ShowHelpOnExecute, ShowHelpOnQueryEnabled);
            Input.CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), showHelpCommandBinding);
            this.CommandBindings.Add(showHelpCommandBinding);

            Input.CommandBinding closeCommandBinding = new Input.CommandBinding(Input.ApplicationCommands.Close, CloseOnExecute, CloseOnQueryEnabled);
            Input.CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), closeCommandBinding);
            this.CommandBindings.Add(closeCommandBinding);

            this.licenseUpdater = licenseUpdater;
            this.licenseUpdater.PropertyChanged += OnLicenseUpdaterPropertyChanged;
            // BackgroundUpdateError is routed to OnLicenseUpdaterBackgroundUpdateCompleted, which
            // acts only when the event carries an error.
            this.licenseUpdater.BackgroundUpdateError += OnLicenseUpdaterBackgroundUpdateCompleted;
            this.licenseUpdater.BlacklistedLicensesFound += OnLicenseUpdaterBlacklistedLicensesFound;
            this.licenseUpdater.ExpiredLicensesFound += OnLicenseUpdaterExpiredLicensesFound;
        }

        /// <summary>
        /// Called on a background (not main UI) thread.
        /// Periodically checks for license server responses.
        /// </summary>
        /// <param name="parameter"></param>
        private static void DoUpdateLicenses(object parameter)
        {
            // The parameter is the view model passed to Thread.Start by UpdateLicenses; any other
            // value makes the method do nothing.
            MainApplicationWindowViewModel vm = parameter as MainApplicationWindowViewModel;
            if (vm != null)
            {
                try
                {
                    vm.licenseUpdater.RefreshLicenseModels();
                    vm.licenseUpdater.StartPeriodicChecks();

                    // Update licensing-related part of the title text.
                    vm.UpdateTitleText();
                }
                catch (Exception error)
                {
                    // The error dialog is posted to the UI thread at Background priority rather
                    // than shown here on the worker thread; the closure captures the exception for
                    // its message.
                    Application.Current.Dispatcher.BeginInvoke(
                        new System.Threading.ThreadStart(
                            () =>
                            {
                                vm.Dialog.Show(
                                    TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LicenseUpdateFailedCaption"),
                                    error.Message,
                                    DialogButton.Ok,
                                    DialogIcon.Error);
                            }),
                        DispatcherPriority.Background);

                    // Periodic checks and the title refresh are still started after a failed
                    // refresh, so one failure does not stop later checks.
                    vm.licenseUpdater.StartPeriodicChecks();

                    // Update licensing-related part of the title text.
                    vm.UpdateTitleText();
                }
            }
        }

        /// <summary>
        /// Called on a background (not main UI) thread.
        /// </summary>
        /// <param name="parameter"></param>
        private static void DoUpdateTitleText(object parameter)
        {
            MainApplicationWindowViewModel vm = parameter as MainApplicationWindowViewModel;
            if (vm != null)
            {
                try
                {
                    // The title is "Episode", then the product suffix ("Demo" without a product
                    // license), then the informational version, then, when activated, " with " and
                    // the list of shown options.
                    string result = string.Empty;

                    List<LicenseModel> breakoutLicenses = License.LicenseManager.GetNonBlacklistedBreakoutLicenses();
                    LicenseModel productLicense = License.LicenseManager.GetCurrentProductLicense(breakoutLicenses);

                    string productName = "Demo";
                    if (productLicense != null)
                    {
                        productName = productLicense.ProductNameSuffix;

                        // Note: Updating activation status may generate a reentrant call of this method
                        // via PropertyChanged notification on these same LicenseModel objects,
                        // in which case the previous status will briefly show in the title.
                        productLicense.UpdateActivationStatus();
                    }

                    Assembly assembly = Assembly.GetExecutingAssembly();
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                    string versionString = string.Empty;
                    // Without an informational version attribute the version part is empty,
                    // leaving a trailing space after the product name.
                    if ((attributes != null) && (attributes.Length > 0))
                    {
                        versionString = (attributes[0] as AssemblyInformationalVersionAttribute).InformationalVersion;
                    }

                    productName = productName + " " + versionString;

                    string optionNames = string.Empty;
                    if ((productLicense != null) && (productLicense.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated))
                    {
                        // Option names are collected only when the product license is activated.
                        List<LicenseModel> optionLicenses = breakoutLicenses.Where(licenseModel => licenseModel.IsOption).ToList();
                        string optionNameDelimiter = string.Empty;
                        for (int ix = 0; ix < optionLicenses.Count; ix++)
                        {
                            // Hide built-in enables
                            if ((optionLicenses[ix].ProductLevel != ProductLevel.X264) &&
                                (optionLicenses[ix].ProductLevel != ProductLevel.AdvancedAPI) &&
                                (optionLicenses[ix].ProductLevel != ProductLevel.SixEngineOld) &&
                                (optionLicenses[ix].ProductLevel != ProductLevel.SixProOld) &&
                                (optionLicenses[ix].ProductLevel != ProductLevel.SixOld))
                            {
                                // The delimiter depends on the option's position in the whole
                                // option list. With visible options A, B and C the loop appends
                                // "A", ", B" and " and C", giving "A, B and C"; with two options
                                // it gives "A and B".
                                if (ix == 0)
                                {
                                    optionNameDelimiter = string.Empty;
                                }
                                else if (ix == (optionLicenses.Count - 1))
                                {
                                    optionNameDelimiter = " and ";
                                }
                                else
                                {
                                    optionNameDelimiter = ", ";
                                }

                                optionNames += optionNameDelimiter + optionLicenses[ix].Name;
                            }
                        }
                    }

                    if (optionNames != string.Empty)
                    {
                        productName = productName + " with " + optionNames;
                    }

                    // Assign result in two parts to defend against losing intermediate result
                    // if a crash occurs while evaluating a longer expression.
                    result = string.Format("{0} {1}", ApplicationName, productName);

                    if (App.IsAlpha || App.IsBeta || App.IsDev)
                    {
                        // Pre-release builds append a tag naming the first matching kind, checked
                        // in the order Alpha, Beta, Dev, plus the expiration date in the full date
                        // and time pattern.
                        string buildMessage = " [ " + (App.IsAlpha ? "Alpha " : (App.IsBeta ? "Beta " : "Dev ")) + " Build. Expires: ";
                        buildMessage += App.ExpirationDate.ToString("F");
                        buildMessage += " ] ";
                        result += buildMessage;
                    }

                    // The title is set through the application dispatcher so its change
                    // notification is raised on the UI thread. The empty catch below means any
                    // failure leaves the previous title unchanged.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new System.Threading.ThreadStart(() => { vm.Title = result; }),
                        DispatcherPriority.Background);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Created once by the static constructor; the private constructor allows no other
        /// instance.
        /// </summary>
        private static readonly MainApplicationWindowViewModel instance;

        public static MainApplicationWindowViewModel Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Runs on first use of the type and needs Application.Current to be the App, since its
        /// LicenseUpdater is read without a null check; otherwise type initialization fails.
        /// </summary>
        static MainApplicationWindowViewModel()
        {
            App t = System.Windows.Application.Current as App;
            System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            DefaultHelpPath = @"http://www.vendor.example/application-content/episode/help/" + version.Major + "-" + version.Minor + @"/index.html";
            instance = new MainApplicationWindowViewModel(t.LicenseUpdater);
        }

        private void OnLicenseUpdaterBackgroundUpdateCompleted(object sender, LicenseUpdaterErrorArgs args)
        {
            Exception error = args.Error;
            // An event that carries no exception is ignored: no dialog is shown and the title is
            // not refreshed.
            if (error != null)
            {
                Dialog.Show(
                    TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LicenseBackgroundUpdateFailedCaption"),
                    error.Message,
                    DialogButton.Ok,
                    DialogIcon.Error);

                // Update licensing-related part of the title text.
                UpdateTitleText();
            }
        }

        private void OnLicenseUpdaterBlacklistedLicensesFound(object sender, BlacklistedLicensesArgs args)
        {
            // Each blacklisted license goes on its own line, and the whole block fills the
            // translated message's format placeholder.
            StringBuilder blacklistedLicenseMessage = new StringBuilder();
            foreach (string blacklistedLicense in args.BlacklistedLicenses)
            {
                blacklistedLicenseMessage.AppendLine(blacklistedLicense);
            }

            string message = string.Format(
                TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("BlacklistedLicensesFoundMessage"),
                blacklistedLicenseMessage.ToString());

            DialogResponse response = Dialog.Show(
                TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("BlacklistedLicensesFoundCaption"),
                message,
                DialogButton.YesNo,
                DialogIcon.Information);

            // Yes opens the support page with the default handler; No only closes the dialog.
            if (response == DialogResponse.Yes)
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/support/episode-engine-6/support.htm");
            }

            // Restart the cluster only if running as a single node, otherwise cluster services will continually restart.
            bool restartCluster = UserDataHelper.Instance.LocalNodeInfo.getBoolean("publish-private", false);
            // When "publish-private" is false or absent, the node is restarted through
            // ControlInterfaceManager; the error message it returns is not read.
            if (!restartCluster)
            {
                Logger.Log(Logger.LogLevel.Warning, this, "Blacklisted licenses detected, and running as part of a cluster. Restarting the node...");
                string errorMessage;
                ControlInterfaceManager.Instance.RestartNode(out errorMessage);
            }

            // Update licensing-related part of the title text.
            UpdateTitleText();
        }

        private void OnLicenseUpdaterExpiredLicensesFound(object sender, ExpiredLicensesArgs args)
        {
            StringBuilder expiredLicenseMessage = new StringBuilder();
            foreach (string expiredLicense in args.ExpiredLicenses)
            {
                expiredLicenseMessage.AppendLine(expiredLicense);
            }

            string message = string.Format(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("BlacklistedLicensesFoundMessage"), expiredLicenseMessage.ToString());

            // The dialog text comes from the TrialLicenseExpired resources, and Yes opens the
            // license panel instead of a web page.
            DialogResponse response = Dialog.Show(
                TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("TrialLicenseExpiredCaption"),
                TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("TrialLicenseExpiredMessage"),
                DialogButton.YesNo,
                DialogIcon.Information);

            if (response == DialogResponse.Yes)
            {
                ShowLicensePanel();
            }

            // Restart the cluster only if running as a single node, otherwise cluster services will continually restart.
            bool restartCluster = UserDataHelper.Instance.LocalNodeInfo.getBoolean("publish-private", false);
            // Same restart rule as for blacklisted licenses: a false or absent "publish-private"
            // value restarts the node.
            if (!restartCluster)
            {
                Logger.Log(Logger.LogLevel.Warning, this, "Blacklisted licenses detected, and running as part of a cluster. Restarting the node...");
                string errorMessage;
                ControlInterfaceManager.Instance.RestartNode(out errorMessage);
            }

            // Update licensing-related part of the title text.
            UpdateTitleText();
        }

        private void OnLicenseUpdaterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to LicenseModels refreshes the title; other property names are
            // ignored.
            if (e.PropertyName == "LicenseModels")
            {
                UpdateTitleText();
            }
        }

        private void ShowLicensePanel()
        {
            // Reuses an open PreferencesWindow if one exists, otherwise creates a new one.
            var preferences = Application.Current.Windows.OfType<PreferencesWindow>().FirstOrDefault();
            if (preferences == null)
            {
                preferences = new PreferencesWindow();
            }

            RoutedEventHandler loadedHandler = null;
            // One-shot Loaded handler: it unsubscribes itself first so it runs only once, then
            // starts the add-license action on the license panel's view model.
            loadedHandler = (param0, param1) =>
            {
                preferences.Loaded -= loadedHandler;
                var licenseViewModel = preferences.contentControlLicense.Content as License.LicensePanelViewModel;
                licenseViewModel.AddLicenseOnExecute(this, null);
            };

            preferences.Loaded += loadedHandler;
            // The tab is selected and the handler attached before ShowDialog, because ShowDialog
            // blocks until the window closes.
            preferences.Tabs.SelectedItem = preferences.LicenseTabItem;
            preferences.Owner = MainApplicationWindow.Instance;
            preferences.ShowDialog();
        }

        /// <summary>
        /// Periodically checks for license server responses.
        /// </summary>
        public void UpdateLicenses()
        {
            // error values are handled in the completed update.

            Thread updateLicensesThread = new Thread(new ParameterizedThreadStart(DoUpdateLicenses));
            // The apartment state has to be set before Start. Each call starts a new thread, so
            // overlapping calls can run at the same time.
            updateLicensesThread.TrySetApartmentState(ApartmentState.STA);
            updateLicensesThread.Start(this);
        }

        public void UpdateTitleText()
        {
            // Each call spawns its own thread, so several title computations can overlap; the last
            // result posted to the dispatcher sets the title.
            Thread updateTitleThread = new Thread(new ParameterizedThreadStart(DoUpdateTitleText));
            updateTitleThread.TrySetApartmentState(ApartmentState.STA);
            updateTitleThread.Start(this);
        }
    }
}
