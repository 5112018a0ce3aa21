/*
 * Presents the license list of a LicenseUpdater as a WPF view model. The constructor subscribes to
 * the updater's LicenseModels collection, registers routed command bindings for removing, adding,
 * activating or deactivating and copying licenses, and then builds LicenseCollection through
 * InitializeLicenseList. The selected item is held in currentSelected, which drives command
 * enablement, the activate/deactivate button caption and the serial number passed to the updater.
 * Commands that change licenses call the updater and then either rebuild the whole list or replace
 * only the selected entry. Changes the updater makes to its own collection are mirrored by
 * OnLicenseModelsCollectionChanged. The add, remove and activate/deactivate commands are enabled
 * only on a private install.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities.Notifications;
using Icon = System.Drawing.Icon;
using SystemIcons = System.Drawing.SystemIcons;
using Obratia.Outrun.Utilities;
using TranslationMarkupExtension;
using Obratia.Outrun.Utilities.WpfUtilities;

namespace Obratia.Ico.License
{
    public class LicensePanelViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Used as the initial caption, and again whenever nothing is selected or the selected
        /// license is activated.
        /// </summary>
        private const string deactivateButtonTextDefault = "Deactivate";

        ObservableCollection<LicenseViewModel> licenseCollection;
        /// <summary>
        /// Holds only a LicenseViewModel or null, because the SelectedLicense setter converts with
        /// 'as'; every command handler reads the selection from here.
        /// </summary>
        LicenseViewModel currentSelected;
        /// <summary>
        /// Action here is the nested enum declared at the end of this class, not System.Action.
        /// </summary>
        Action currentAction = Action.None;
        string deactivateButtonText = deactivateButtonTextDefault;

        /// <summary>
        /// Supplies the license models and receives every add, remove, activate and deactivate
        /// request.
        /// </summary>
        LicenseUpdater licenseUpdater;

        public ObservableCollection<LicenseViewModel> LicenseCollection
        {
            get { return licenseCollection; }
        }

        public string DeactivateButtonText
        {
            get
            {
                return deactivateButtonText;
            }
            set
            {
                // Notifies only on an actual change, so repeated refreshes that keep the same
                // status don't notify the view.
                if (value != deactivateButtonText)
                {
                    deactivateButtonText = value;
                    SendPropertyChanged("DeactivateButtonText");
                }
            }
        }

        public Action CurrentAction
        {
            get { return currentAction; }

            private set
            {
                if (currentAction != value)
                {
                    currentAction = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CurrentAction"));
                }
            }
        }

        #endregion

        /// <summary>
        /// The subscription is made before the list is built, so changes the updater reports from
        /// then on reach the handler. Each binding pairs a command with its execute and can-execute
        /// handlers. InitializeLicenseList runs last because it fills the collection created just
        /// above.
        /// </summary>
        public LicensePanelViewModel(LicenseUpdater licenseUpdater)
        {
            // Update view model collection when license list changes.
            this.licenseUpdater = licenseUpdater;
            ((INotifyCollectionChanged)this.licenseUpdater.LicenseModels).CollectionChanged += OnLicenseModelsCollectionChanged;

            // Create a view model collection of instances that this class will use and then initialize
            // with up to date data
            licenseCollection = new ObservableCollection<LicenseViewModel>();



            // Add handler for remove license command
            CommandBinding removeLicenseCommandBinding = new CommandBinding(IcoCommands.RemoveLicenseCommand, RemoveLicenseOnExecute, RemoveLicenseOnQueryEnabled);
            CommandManager.RegisterClassCommandBinding(typeof(LicensePanelViewModel), removeLicenseCommandBinding);
            CommandBindings.Add(removeLicenseCommandBinding);

            // Add handler for add license command
            CommandBinding addLicenseCommandBinding = new CommandBinding(IcoCommands.AddLicenseCommand, AddLicenseOnExecute, AddLicenseOnQueryEnabled);
            CommandManager.RegisterClassCommandBinding(typeof(LicensePanelViewModel), addLicenseCommandBinding);
            CommandBindings.Add(addLicenseCommandBinding);

            // Add handler for deactivate license command
            CommandBinding deactivateLicenseCommandBinding1 = new CommandBinding(IcoCommands.DeactivateLicenseCommand, OnActivateOrDeactivateLicense, OnCanDeactivateOrActivateLicense);
            CommandManager.RegisterClassCommandBinding(typeof(LicensePanelViewModel), deactivateLicenseCommandBinding1);
            CommandBindings.Add(deactivateLicenseCommandBinding1);

            // Add handler for copy license serialnumber command
            CommandBinding copyLicenseSerialnumberCommand = new CommandBinding(IcoCommands.CopyLicenseSerialnumberCommand, OnCopyLicenseSerialnumber, OnCanCopyLicenseSerialnumber);
            CommandManager.RegisterClassCommandBinding(typeof(LicensePanelViewModel), copyLicenseSerialnumberCommand);
            CommandBindings.Add(copyLicenseSerialnumberCommand);

            // Fill up license view models collection
            InitializeLicenseList();
        }

        public System.Windows.Media.ImageSource SystemInformationImage
        {
            get
            {
                Icon icon = SystemIcons.Information;

                // Creates a new BitmapSource from the system information icon's handle on every
                // read. Int32Rect.Empty and empty size options take the whole icon at its own
                // size.
                BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                return bitmapSource;
            }
        }

        public System.Windows.Media.ImageSource SystemWarningImage
        {
            get
            {
                Icon icon = SystemIcons.Warning;

                BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                return bitmapSource;
            }
        }

        /// <summary>
        /// Reads the 'private' flag of the local node info and treats a missing value as false.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                // Return whether current install is a private install
                return Obratia.Outrun.Utilities.UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false);
            }
        }

        public Visibility WarningVisibility
        {
            get
            {
                // Uses Hidden rather than Collapsed, so the warning keeps its layout space on
                // private installs.
                if (IsPrivate == true)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public object SelectedLicense
        {
            get
            {
                return currentSelected;
            }

            set
            {
                // Compares by reference against the incoming object. A value that isn't a
                // LicenseViewModel is stored as null, which also resets the caption to the
                // default.
                if (currentSelected != value)
                {
                    currentSelected = value as LicenseViewModel;

                    // Update button text
                    UpdateDeactivateButtonText();

                    // Update binding
                    base.OnPropertyChanged(new PropertyChangedEventArgs("SelectedLicense"));
                }
            }
        }

        private void UpdateDeactivateButtonText()
        {
            if (currentSelected == null)
            {
                DeactivateButtonText = deactivateButtonTextDefault;
                return;
            }

            // Refreshes the model's activation status first, so the caption and the later
            // CanActivate/CanDeactivate checks see current data. Any status other than Activated
            // shows 'Activate'.
            currentSelected.LicenseModel.UpdateActivationStatus();
            if (currentSelected.LicenseModel.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated)
            {
                DeactivateButtonText = deactivateButtonTextDefault;
            }
            else
            {
                DeactivateButtonText = "Activate";
            }
        }

        /// <summary>
        /// True only for a selected license that is activated and not blacklisted. It reads
        /// CurrentActivationStatus without refreshing it, so it relies on the last
        /// UpdateDeactivateButtonText call.
        /// </summary>
        private bool CanDeactivateSelectedLicense
        {
            get
            {
                bool ret = false;
                if (currentSelected != null && currentSelected.LicenseModel.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated
                    && currentSelected.LicenseModel.CurrentBlacklistedStatus != LicenseModel.BlacklistedStatus.Blacklisted)
                {
                    ret = true;
                }

                return ret;
            }
        }

        /// <summary>
        /// Counterpart of CanDeactivateSelectedLicense for a Deactivated status. A status can't be
        /// both values, so at most one of the two is true.
        /// </summary>
        private bool CanActivateSelectedLicense
        {
            get
            {
                bool ret = false;
                if (currentSelected != null && currentSelected.LicenseModel.CurrentActivationStatus == LicenseModel.ActivationStatus.Deactivated
                    && currentSelected.LicenseModel.CurrentBlacklistedStatus != LicenseModel.BlacklistedStatus.Blacklisted)
                {
                    ret = true;
                }

                return ret;
            }
        }

        #region Handlers

        void OnLicenseModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove actions are mirrored; Replace, Move and Reset are ignored here.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                // Add new items to view model list
                foreach (LicenseModel licenseModel in e.NewItems)
                {
                    // Incremental adds apply only the X264/AdvancedAPI exclusion and append at the
                    // end; the legacy grouping of InitializeLicenseList is not applied on this
                    // path.
                    if (licenseModel.ProductLevel != ProductLevel.X264 &&
                        licenseModel.ProductLevel != ProductLevel.AdvancedAPI)
                    {
                        LicenseCollection.Add(MakeLicenseViewModel(licenseModel));
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                // Remove old items from view model list
                foreach (LicenseModel licenseModel in e.OldItems)
                {
                    // Matches by serial number because the view models are separate objects that
                    // wrap the models; only the first match is removed.
                    LicenseViewModel licenseViewModel = LicenseCollection.Where(viewModel => viewModel.LicenseModel.SerialNumber == licenseModel.SerialNumber).FirstOrDefault();
                    if (licenseViewModel != null)
                    {
                        LicenseCollection.Remove(licenseViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch. X264 and AdvancedAPI models are skipped, the six legacy
        /// levels are set aside, and all others are added in updater order while options are
        /// counted. Legacy licenses are appended, marked IsLegacyLicense, only when every added
        /// entry is an option or none was added. Example: models [option O, SixPro L] give [O] with
        /// optionCounter 1; 1 - 1 = 0, so L is appended. Models [product P, option O, Six L] give 2
        /// - 1 = 1, so L is left out.
        /// </summary>
        private void InitializeLicenseList()
        {
            // Clearing first makes repeated calls after an add or remove replace entries rather
            // than duplicate them.
            if (LicenseCollection.Count() > 0)
            {
                LicenseCollection.Clear();
            }

            // Do this in separate lists so we could explicitely specify sorting order 
            List<LicenseModel> legacyProducts = new List<LicenseModel>();

            int optionCounter = 0;
            foreach (LicenseModel licenseModel in licenseUpdater.LicenseModels)
            {
                if (licenseModel.ProductLevel == ProductLevel.X264 ||
                    licenseModel.ProductLevel == ProductLevel.AdvancedAPI)
                {
                    continue;
                }

                if (licenseModel.ProductLevel == ProductLevel.SixEngineOld ||
                    licenseModel.ProductLevel == ProductLevel.SixProOld ||
                    licenseModel.ProductLevel == ProductLevel.SixOld ||
                    licenseModel.ProductLevel == ProductLevel.SixEngine ||
                    licenseModel.ProductLevel == ProductLevel.SixPro ||
                    licenseModel.ProductLevel == ProductLevel.Six)
                {
                    // Legacy product
                    legacyProducts.Add(licenseModel);
                }
                else
                {
                    LicenseViewModel viewModel = MakeLicenseViewModel(licenseModel);
                    // A model that is neither product nor option yields null and is neither listed
                    // nor counted.
                    if (viewModel != null)
                    {
                        LicenseCollection.Add(viewModel);

                        if (viewModel.LicenseModel.IsOption == true)
                        {
                            optionCounter++;
                        }
                    }
                }
            }

            // No other licenses found, add legacy licenses
            if (((LicenseCollection.Count() - optionCounter) == 0) && (legacyProducts.Count() > 0))
            {
                foreach (LicenseModel licenseModel in legacyProducts)
                {
                    LicenseViewModel viewModel = MakeLicenseViewModel(licenseModel);
                    viewModel.IsLegacyLicense = true;

                    LicenseCollection.Add(viewModel);
                }
            }
        }

        /// <summary>
        /// IsProduct is checked first, so a model flagged as both becomes a product view model; a
        /// model flagged as neither gives null.
        /// </summary>
        private LicenseViewModel MakeLicenseViewModel(LicenseModel licenseModel)
        {
            LicenseViewModel viewModel = null;

            if (licenseModel.IsProduct == true)
            {
                viewModel = new LicenseViewModelProduct(licenseModel);
            }
            else if (licenseModel.IsOption == true)
            {
                viewModel = new LicenseViewModelOption(licenseModel);
            }

            return viewModel;
        }

        /// <summary>
        /// Shows the wait cursor before the confirmation dialog and restores it whatever the
        /// answer. On Yes, the selected serial is removed and the whole list rebuilt. Any exception
        /// is shown in a dialog with its message instead of propagating.
        /// </summary>
        public void RemoveLicenseOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Set wait cursor
            MainApplicationWindowViewModel.Instance.ShowWaitCursor();

            DialogResponse response = Dialog.Show(TranslationManager.Instance.GetStringResource("RemoveLicenseCaption"), TranslationManager.Instance.GetStringResource("RemoveLicenseMessage"), DialogButton.YesNo, DialogIcon.Question);
            if (response == DialogResponse.Yes)
            {
                try
                {
                    licenseUpdater.RemoveLicense(currentSelected.LicenseModel.SerialNumber);
                    InitializeLicenseList();
                }
                catch (System.Exception exception)
                {
                    Dialog.Show(TranslationManager.Instance.GetStringResource("RemoveLicenseFailedCaption"), exception.Message, DialogButton.Ok, DialogIcon.Exclamation);
                }
            }

            // Restore cursor
            MainApplicationWindowViewModel.Instance.RestoreCursor();
        }

        public void RemoveLicenseOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires a selection, because the execute handler dereferences currentSelected.
            e.CanExecute = currentSelected != null && IsPrivate;
            e.Handled = true;
        }

        public void AddLicenseOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AddLicenseWindow addLicenseWindow = new AddLicenseWindow(LicenseCollection);
            addLicenseWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            addLicenseWindow.Owner = (Application.Current as App).ActiveWindow();
            addLicenseWindow.ShowDialog();
            // Adds each key from the dialog separately and rebuilds the list after every
            // successful add. A LicenseUpdaterException for one key is shown, and the loop moves
            // on to the next key.
            if (addLicenseWindow.OkSelected() == true)
            {
                // Set wait cursor
                MainApplicationWindowViewModel.Instance.ShowWaitCursor();

                // Iterate license keys and add licences
                List<string> serialKeys = addLicenseWindow.SerialKeys;
                foreach (string key in serialKeys)
                {
                    try
                    {
                        licenseUpdater.AddLicense(key);
                        InitializeLicenseList();
                    }
                    catch (LicenseUpdaterException exception)
                    {
                        Dialog.Show(TranslationManager.Instance.GetStringResource("AddingLicenseFailedCaption"), exception.Message, DialogButton.Ok, DialogIcon.Exclamation);
                    }
                }

                // Restore cursor
                MainApplicationWindowViewModel.Instance.RestoreCursor();
            }
        }

        public void AddLicenseOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsPrivate;
            e.Handled = true;
        }

        private void OnActivateOrDeactivateLicense(object sender, ExecutedRoutedEventArgs e)
        {
            // Deactivation is tried first; at most one branch can apply. When neither applies,
            // only the caption is refreshed.
            if (CanDeactivateSelectedLicense == true)
            {
                // Set wait cursor
                MainApplicationWindowViewModel.Instance.ShowWaitCursor();

                // Deactivate selected license
                try
                {
                    licenseUpdater.DeactivateLicense(currentSelected.LicenseModel.SerialNumber);

                    // Replaces the selected entry with a fresh view model so the view shows the
                    // new status.
                    TriggerStatusRefresh();
                }
                catch (System.Exception exception)
                {
                    Dialog.Show(TranslationManager.Instance.GetStringResource("DeactivateLicenseFailedCaption"), exception.Message, DialogButton.Ok, DialogIcon.Exclamation);
                }

                // Restore cursor
                MainApplicationWindowViewModel.Instance.RestoreCursor();
            }
            else if (CanActivateSelectedLicense == true)
            {
                // Set wait cursor
                MainApplicationWindowViewModel.Instance.ShowWaitCursor();

                // Activate selected license
                try
                {
                    licenseUpdater.ActivateLicense(currentSelected.LicenseModel.SerialNumber);

                    TriggerStatusRefresh();
                }
                catch (System.Exception exception)
                {
                    Dialog.Show(TranslationManager.Instance.GetStringResource("ActivateLicenseFailedCaption"), exception.Message, DialogButton.Ok, DialogIcon.Exclamation);
                }

                // Restore cursor
                MainApplicationWindowViewModel.Instance.RestoreCursor();
            }

            // Runs even when no branch applied or the updater call failed, re-reading the status
            // for the caption.
            UpdateDeactivateButtonText();
            e.Handled = true;
        }

        private void OnCanDeactivateOrActivateLicense(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (CanDeactivateSelectedLicense || CanActivateSelectedLicense) && IsPrivate;
            e.Handled = true;
        }

        /// <summary>
        /// Copies the selected serial number through the Windows Forms clipboard and returns true.
        /// Returns false when nothing is selected or the serial is null or empty.
        /// </summary>
        public bool DoCopyLicenseSerialnumber()
        {
            if (SelectedLicense != null)
            {
                LicenseViewModel licenseViewModel = SelectedLicense as LicenseViewModel;
                if (licenseViewModel != null && !string.IsNullOrEmpty(licenseViewModel.LicenseModel.SerialNumber))
                {
                    System.Windows.Forms.Clipboard.SetText(licenseViewModel.LicenseModel.SerialNumber);
                    return true;
                }
            }

            return false;
        }

        private void OnCopyLicenseSerialnumber(object sender, ExecutedRoutedEventArgs e)
        {
            // Marks the event handled only when the copy succeeded, so a failed copy leaves it
            // unhandled.
            e.Handled = DoCopyLicenseSerialnumber();
        }

        private void OnCanCopyLicenseSerialnumber(object sender, CanExecuteRoutedEventArgs e)
        {
            // The cast cannot fail, because SelectedLicense returns currentSelected, a
            // LicenseViewModel or null. Unlike the other commands, copying doesn't depend on
            // IsPrivate.
            e.CanExecute = SelectedLicense != null && !string.IsNullOrEmpty(((LicenseViewModel)SelectedLicense).LicenseModel.SerialNumber);
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the selected entry in place. A new view model is made from the same
        /// LicenseModel, stored at the old one's index, and assigned to SelectedLicense. Because it
        /// is a different object, the setter runs, refreshes status and caption and raises
        /// SelectedLicense. Nothing happens when there is no selection or no view model is made.
        /// </summary>
        private void TriggerStatusRefresh()
        {
            if (currentSelected != null)
            {
                int index = LicenseCollection.IndexOf(currentSelected);

                // Create a new license view model
                LicenseViewModel viewModel = MakeLicenseViewModel(currentSelected.LicenseModel);
                if (viewModel != null)
                {
                    LicenseCollection[index] = viewModel;

                    // Updating LicenseCollection[index] doesn't trigger CollectionChanged event, so this is done to
                    // mimic SelectionChanged
                    SelectedLicense = viewModel;
                }
            }
        }

        #endregion

        #region Types

        public enum Action
        {
            None,
            DeactivatingLicense,
            ActivatingLicense,
            AddingLicense,
            RemovingLicense
        }


        #endregion
    }
}
