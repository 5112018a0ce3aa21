/*
 * Keeps one process-wide list of license models in step with the license storage behind
 * LicenseManager and with the licenses held by ControlInterfaceManager, and reports newly
 * blacklisted licenses and expired trials through events. Every public change (add, remove,
 * activate, deactivate, refresh) first stops the periodic timer and blocks until any background
 * refresh has finished, so only one path edits the list at a time. Once started, the 24-hour
 * DispatcherTimer launches a worker thread. That thread runs the same refresh pipeline as
 * RefreshLicenseModels, then marshals its results back to the creating dispatcher to raise events.
 * The ManualResetEvent threadSyncer is the shared busy flag: it is reset while the worker runs and
 * signaled otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Obratia.Ico.DataModel;
using Obratia.Outrun.Utilities.Logging;
using WPFExtensions.Collections.ObjectModel;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
using MessageBox = System.Windows.MessageBox;
namespace Obratia.Ico.License
{
    public class LicenseUpdater : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Built when the type is first used, so the thread that first touches LicenseUpdater
        /// becomes parentThread, the only thread that VerifyCallingThread accepts.
        /// </summary>
        private static LicenseUpdater instance = new LicenseUpdater();

        /// <summary>
        /// Created in the constructor without an explicit dispatcher, so it ticks on parentThread's
        /// dispatcher.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Signaled means idle. BackgroundThread resets it for the length of a refresh, and IsBusy
        /// and WaitForStatusCheckingThread read it.
        /// </summary>
        private ManualResetEvent threadSyncer = new ManualResetEvent(true);
        private bool disposed = false;

        /// <summary>
        /// Mutable backing list, changed only inside this class; callers get readOnlyLicenseModels,
        /// a read-only wrapper over the same items.
        /// </summary>
        private DispatchedObservableCollection<LicenseModel> licenseModels;
        private ReadOnlyDispatchedObservableCollection<LicenseModel> readOnlyLicenseModels;
        private Dispatcher parentThread;

        public event LicenseUpdaterError BackgroundUpdateError;
        public event BlacklistedLicensesFound BlacklistedLicensesFound;
        public event ExpiredLicensesFound ExpiredLicensesFound;
        /// <summary>
        /// Private; raised only through InvokeBackgroundThreadFinished, which moves completion of
        /// the worker thread back onto parentThread.
        /// </summary>
        private event BackgroundThreadFinished BackgroundUpdateFinished;
        public event PropertyChangedEventHandler PropertyChanged;

        private LicenseUpdater()
        {
            parentThread = Dispatcher.CurrentDispatcher;

            // The timer stays disabled until StartPeriodicChecks is called, and its first tick
            // comes one full interval after enabling.
            timer = new DispatcherTimer(); 
            timer.Interval = TimeSpan.FromHours(24);
            timer.IsEnabled = false;
            timer.Tick += OnTimerTick;
            BackgroundUpdateFinished += new BackgroundThreadFinished(OnBackgroundUpdateFinished);

            threadSyncer.Set();

            licenseModels = new DispatchedObservableCollection<LicenseModel>();
            readOnlyLicenseModels = new ReadOnlyDispatchedObservableCollection<LicenseModel>(licenseModels);
        }

        public static LicenseUpdater Instance
        {
            get
            {
                return instance;
            }
        }

        public ReadOnlyDispatchedObservableCollection<LicenseModel> LicenseModels
        {
            get
            {
                // VerifyAccess throws InvalidOperationException when the getter is called from any
                // thread other than parentThread.
                VerifyCallingThread();

                return readOnlyLicenseModels;
            }
        }

        public bool ArePeriodicChecksEnabled
        {
            get
            {
                VerifyCallingThread();

                return timer.IsEnabled;
            }
        }

        public bool IsBusy
        {
            get
            {
                VerifyCallingThread();

                // WaitOne(0) returns at once; false means the event is reset, that is, a
                // background refresh is still running.
                return !threadSyncer.WaitOne(0);
            }
        }

        public void StartPeriodicChecks()
        {
            if (!timer.IsEnabled)
            {
                timer.IsEnabled = true;
            }
        }

        public void StopPeriodicChecks()
        {
            if (timer.IsEnabled)
            {
                timer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs the refresh pipeline synchronously on the caller's thread. Periodic checks are
        /// stopped and left stopped. The systemLicensesChanged result is not used here, so no
        /// LicenseModels change notification is raised.
        /// </summary>
        public void RefreshLicenseModels()
        {
            StopPeriodicChecks();

            // Blocks until any worker refresh ends, so the two refreshes never edit licenseModels
            // at the same time.
            WaitForStatusCheckingThread();

            try
            {
                List<string> blacklistedLicenses = new List<string>();
                List<string> expiredLicenses = new List<string>();
                bool systemLicensesChanged = false;

                // The out parameters replace the lists created above; the events below fire only
                // when a list is non-empty.
                RefreshLicenseModelsInternal(out blacklistedLicenses, out expiredLicenses, out systemLicensesChanged);

                OnBlacklistedLicensesFound(blacklistedLicenses);
                OnExpiredLicensesFound(expiredLicenses);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.Error, this, e.Message);
                // Every failure is logged, then rethrown as LicenseUpdaterException with the
                // original exception as its inner exception.
                throw new LicenseUpdaterException(string.Format("Failed to refresh license models. {0}", e.Message), e);
            }
        }

        public void AddLicense(string licenseKey)
        {
            VerifyCallingThread();

            StopPeriodicChecks();

            WaitForStatusCheckingThread();

            try
            {
                bool overwriteHigherLicense;

                // CanAddLicense may show a Yes/No prompt and throws for an expired trial. A false
                // result returns here before storage or the list is touched.
                if (!CanAddLicense(licenseKey, out overwriteHigherLicense))
                {
                    return;
                }

                // Stores the key through LicenseManager before its model is built, so
                // UpdateActivationStatus reads the just-stored state.
                LicenseManager.AddLicenseCheckActivation(licenseKey, overwriteHigherLicense);

                LicenseModel license = new LicenseModel(licenseKey);
                license.UpdateActivationStatus();

                AddLicenseModel(license);

                // Remove higher licenses from the serial # file if we're overwriting a higher license with a lower one
                if (overwriteHigherLicense)
                {
                    // Overwrite path: removes products with a strictly greater Weight. For
                    // example, adding weight 2 drops an existing weight-3 product. The second
                    // argument is false, the same flag RemoveLicense below uses for deactivation.
                    var higherLicenses = licenseModels.Where(lm => lm.IsProduct && lm.Weight > license.Weight).ToList();

                    if (higherLicenses != null)
                    {
                        foreach (LicenseModel higher in higherLicenses)
                        {
                            LicenseManager.RemoveLicense(higher.SerialNumber, false);
                            licenseModels.Remove(higher);
                        }
                    }
                }
                else
                {
                    // Normal path: drops products with a strictly smaller Weight, so adding weight
                    // 3 replaces an existing weight-1 product.
                    var lowerLicenses = licenseModels.Where(lm => lm.IsProduct && lm.Weight < license.Weight).ToList();

                    if (lowerLicenses != null)
                    {
                        foreach (LicenseModel lower in lowerLicenses)
                        {
                            LicenseManager.RemoveLicense(lower.SerialNumber, false);
                            licenseModels.Remove(lower);
                        }
                    }
                }

                // The system licenses are pushed only after the list reaches its final shape, then
                // storage is rewritten and listeners are told to reread LicenseModels.
                SyncSystemLicenseModels();

                SerializeLicenseModels();
                OnPropertyChanged("LicenseModels");
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.Error, this, e.Message);
                throw new LicenseUpdaterException(string.Format("Error adding license {0}. {1}", licenseKey, e.Message), e);
            }
        }

        /// <summary>
        /// A key with no matching model does nothing and raises no notification.
        /// </summary>
        public void RemoveLicense(string licenseKey)
        {
            VerifyCallingThread();

            StopPeriodicChecks();

            WaitForStatusCheckingThread();

            try
            {
                LicenseModel license = licenseModels.Where(license1 => license1.SerialNumber == licenseKey).FirstOrDefault();

                if (license != null)
                {
                    // Statuses are refreshed first so that deactivation is requested only for a
                    // license that is activated now and not blacklisted.
                    license.UpdateActivationStatus();
                    license.UpdateBlacklistedStatus();

                    bool deactivate = license.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated && license.CurrentBlacklistedStatus != LicenseModel.BlacklistedStatus.Blacklisted;

                    LicenseManager.RemoveLicense(license.SerialNumber, deactivate);

                    // The model leaves the list only after LicenseManager.RemoveLicense returns;
                    // if that call throws, the list is unchanged.
                    RemoveLicenseModel(license);

                    // Sync after removing
                    SyncSystemLicenseModels();

                    SerializeLicenseModels();
                    OnPropertyChanged("LicenseModels");
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.Error, this, e.Message);
                throw new LicenseUpdaterException(string.Format("Error removing license {0} - {1}", licenseKey, e.Message), e);
            }
        }

        /// <summary>
        /// The model stays in the list and only its activation status changes. Nothing happens
        /// unless the refreshed status is Activated.
        /// </summary>
        public void DeactivateLicense(string licenseKey)
        {
            VerifyCallingThread();

            StopPeriodicChecks();

            WaitForStatusCheckingThread();

            try
            {
                // Reads through the LicenseModels property, which checks the calling thread again.
                LicenseModel license = LicenseModels.Where(licenseModel => licenseModel.SerialNumber == licenseKey).FirstOrDefault();

                if (license != null)
                {
                    license.UpdateActivationStatus();

                    if (license.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated)
                    {
                        LicenseManager.RemoveLicense(license.SerialNumber, true);
                        license.UpdateActivationStatus();

                        // Sync after deactivating
                        SyncSystemLicenseModels();

                        SerializeLicenseModels();
                        OnPropertyChanged("LicenseModels");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.Error, this, e.Message);
                throw new LicenseUpdaterException(string.Format("Error deactivating license {0} - {1}", licenseKey, e.Message), e);
            }
        }

        public void ActivateLicense(string licenseKey)
        {
            VerifyCallingThread();

            StopPeriodicChecks();

            WaitForStatusCheckingThread();

            // Format string used for the log message and for both exceptions thrown below.
            string error = "Error activating license {0}";

            try
            {
                // Matches only a model whose cached status is Deactivated; an unknown or already
                // active key is ignored.
                LicenseModel license = LicenseModels
                   .Where(license1 => license1.SerialNumber == licenseKey && license1.CurrentActivationStatus == LicenseModel.ActivationStatus.Deactivated)
                   .FirstOrDefault();

                if (license != null)
                {
						  string errorMessage;
						  var response = LicenseManager.ActivateSerialNumber(licenseKey, out errorMessage);

						  // When there is no internet connection it falls back to
						  // ManualActivateSerialNumber and then continues as if activation
						  // succeeded. Any other non-success result throws.
						  if (response == LicenseManager.ActivateSerialNumberResponse.failure_inet_connection)
						  {
							  LicenseManager.ManualActivateSerialNumber(licenseKey);
						  }
						  else if (response != LicenseManager.ActivateSerialNumberResponse.success)
						  {
                        Logger.Log(Logger.LogLevel.Error, this, String.Format(error, licenseKey));

                        throw new LicenseUpdaterException(String.Format(error, licenseKey));
                    }

                    license.UpdateActivationStatus();

                    // Sync after activating
                    SyncSystemLicenseModels();

                    SerializeLicenseModels();
                    OnPropertyChanged("LicenseModels");
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.Error, this, String.Format(error, licenseKey));
                // This also catches the exception thrown above, so the caller gets the same
                // message with that exception nested as the inner exception.
                throw new LicenseUpdaterException(String.Format(error, licenseKey), e);
            }
        }

        /// <summary>
        /// When a refresh is already running, the tick is skipped. Otherwise the handler detaches
        /// itself, so later ticks do nothing until OnBackgroundUpdateFinished reattaches it. Only
        /// one worker thread can be started per reattachment.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            bool isBusy = !threadSyncer.WaitOne(0);

            if (!isBusy)
            {
                Logger.Log(Logger.LogLevel.Trace, this, "Starting background update.");

                timer.Tick -= OnTimerTick;

                Thread licenseUpdaterThread = new Thread(BackgroundThread);
                // The worker thread is set to a single-threaded apartment before it starts.
                licenseUpdaterThread.TrySetApartmentState(ApartmentState.STA);
                licenseUpdaterThread.Start();
            }
        }

        /// <summary>
        /// Fires only when there are subscribers and at least one serial number; null and empty
        /// lists are ignored.
        /// </summary>
        private void OnBlacklistedLicensesFound(List<string> blacklistedLicenses)
        {
            if (blacklistedLicenses != null && blacklistedLicenses.Count > 0 && BlacklistedLicensesFound != null)
            {
                BlacklistedLicensesFound(this, new BlacklistedLicensesArgs(blacklistedLicenses));
            }
        }

        private void OnExpiredLicensesFound(List<string> expiredLicenses)
        {
            if (expiredLicenses != null && expiredLicenses.Count > 0 && ExpiredLicensesFound != null)
            {
                ExpiredLicensesFound(this, new ExpiredLicensesArgs(expiredLicenses));
            }
        }

        private void OnBackgroundUpdateError(Exception error)
        {
            if (error != null && BackgroundUpdateError != null)
            {
                BackgroundUpdateError(this, new LicenseUpdaterErrorArgs(error));
            }
        }

        /// <summary>
        /// Runs on parentThread through InvokeBackgroundThreadFinished. If the refresh threw, the
        /// results still hold null lists and false, which the helpers below skip. Only the error
        /// event fires in that case. The tick handler is reattached last so that periodic checks
        /// resume.
        /// </summary>
        void OnBackgroundUpdateFinished(BackgroundThreadResults results, Exception error)
        {
            OnPropertyChanged("IsBusy");

            if (error != null)
            {
                Logger.Log(Logger.LogLevel.Error, this, error.Message);
            }

            OnBlacklistedLicensesFound(results.BlacklistedLicenses);
            OnExpiredLicensesFound(results.ExpiredLicenses);
            OnBackgroundUpdateError(error);

            if (results.SystemLicensesChanged == true)
            {
                OnPropertyChanged("LicenseModels");
            }
                
            timer.Tick += OnTimerTick;
        }

        /// <summary>
        /// Must run on parentThread. The name is checked through TypeDescriptor, and an unknown
        /// property name throws InvalidOperationException instead of being raised.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            VerifyCallingThread();

            PropertyDescriptor property = TypeDescriptor.GetProperties(this)[propertyName];

            if (property == null)
            {
                throw new InvalidOperationException(string.Format(null, "The property with the name '{0}' doesn't exist.", propertyName));
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs on the worker thread. The event is reset to mark the updater busy, and it is set
        /// again in finally before the results are sent back.
        /// </summary>
        void BackgroundThread(object parameter)
        {
            threadSyncer.Reset();

            Exception error = null;
            BackgroundThreadResults results = new BackgroundThreadResults();

            try
            {
                List<string> blacklistedLicenses = new List<string>();
                List<string> expiredLicenses = new List<string>();
                bool systemLicensesChanged = false;

                RefreshLicenseModelsInternal(out blacklistedLicenses, out expiredLicenses, out systemLicensesChanged);

                results.BlacklistedLicenses = blacklistedLicenses;
                results.ExpiredLicenses = expiredLicenses;
                results.SystemLicensesChanged = systemLicensesChanged;
            }
            catch (Exception e)
            {
                // The exception is kept, not rethrown, and reported through
                // OnBackgroundUpdateFinished on parentThread.
                error = e;
            }
            finally
            {
                // The event is set before the blocking Invoke. As a result, a parentThread caller
                // waiting in WaitForStatusCheckingThread is released and can service that Invoke,
                // which avoids a deadlock.
                threadSyncer.Set();
                InvokeBackgroundThreadFinished(results, error);
            }
        }

        /// <summary>
        /// A second call does nothing. Cleanup happens only when disposing is true: the timer
        /// stops, the tick handler is detached and the wait handle is closed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!disposed)
            {
                if(disposing)
                {
                    StopPeriodicChecks();
                    timer.Tick -= OnTimerTick;
                    threadSyncer.Close();
                }

                disposed = true;
            }
        }

        private void VerifyCallingThread()
        {
            parentThread.VerifyAccess();
        }

        /// <summary>
        /// Blocks the calling thread, usually parentThread, with no timeout until BackgroundThread
        /// sets the event.
        /// </summary>
        private void WaitForStatusCheckingThread()
        {
            if (!threadSyncer.WaitOne(0))
            {
                threadSyncer.WaitOne();
            }
        }

        /// <summary>
        /// Order matters. Storage reloads the list, statuses are refreshed and expired trials
        /// dropped, the system licenses are synced from the active set, the "DEMO" model is
        /// removed, and then the list is written back to storage.
        /// </summary>
        private void RefreshLicenseModelsInternal(out List<string> blacklistedLicenses, out List<string> expiredLicenses, out bool systemLicensesChanged)
        {
            blacklistedLicenses = new List<string>();
            expiredLicenses = new List<string>();
            
            DeserializeLicenseModels();
            UpdateLicenseModels(out blacklistedLicenses, out expiredLicenses);
            SyncSystemLicenseModels(out systemLicensesChanged);
            RemoveDemoLicenseModel();

            SerializeLicenseModels();
        }

        /// <summary>
        /// A non-trial is reported as blacklisted only if its status changed to Blacklisted during
        /// this update. An expired trial is removed from LicenseManager inside the loop but from
        /// the list only after the loop, so the collection is not modified while it is being
        /// enumerated.
        /// </summary>
        private void UpdateLicenseModels(out List<string> blacklistedLicenses, out List<string> expiredLicenses)
        {
            List<LicenseModel> nonTrialActiveLicenseModels = new List<LicenseModel>();
            List<LicenseModel> expiredTrials = new List<LicenseModel>();

            foreach (LicenseModel licenseModel in licenseModels)
            {
                // Read before the status refresh so it can be compared with the refreshed value
                // below.
                bool isBlacklisted = licenseModel.CurrentBlacklistedStatus == LicenseModel.BlacklistedStatus.Blacklisted; 

                licenseModel.UpdateActivationStatus();
                licenseModel.UpdateBlacklistedStatus();

                if (licenseModel.IsTrial)
                {
                    if (LicenseManager.IsTrialLicenseExpired(licenseModel))
                    {
                        expiredTrials.Add(licenseModel);
                        LicenseManager.RemoveLicense(licenseModel.SerialNumber, true);
                    }
                }
                else if (licenseModel.CurrentBlacklistedStatus == LicenseModel.BlacklistedStatus.Blacklisted && !isBlacklisted)
                {
                    nonTrialActiveLicenseModels.Add(licenseModel);
                }
            }

            foreach (LicenseModel licenseModel in expiredTrials)
            {
                licenseModels.Remove(licenseModel);
            }

            blacklistedLicenses = nonTrialActiveLicenseModels.Select(licenseModel => licenseModel.SerialNumber).ToList();
            expiredLicenses = expiredTrials.Select(licenseModel => licenseModel.SerialNumber).ToList();
        }

        private void SyncSystemLicenseModels()
        {
            bool systemLicensesChanged = false;
            SyncSystemLicenseModels(out systemLicensesChanged);
        }

        /// <summary>
        /// Compares the serial numbers that are activated and not blacklisted with the system list.
        /// Example: local {A,B} and system {B,C} give the union {A,B,C} minus the intersection {B},
        /// which is {A,C}. Because that is non-empty, the system is cleared and A and B are added.
        /// An error from GetLicenses is logged and leaves systemLicensesChanged false.
        /// </summary>
        private void SyncSystemLicenseModels(out bool systemLicensesChanged)
        {
            string error = string.Empty;
            List<string> systemLicenses = ControlInterfaceManager.Instance.GetLicenses(out error);

            systemLicensesChanged = false;

            if (!string.IsNullOrEmpty(error))
            {
                Logger.Log(Logger.LogLevel.Error, this, error);
            }
            else
            {
                    List<string> activeEnabledLicenses = licenseModels
                    .Where(licenseModel => licenseModel.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated && licenseModel.CurrentBlacklistedStatus != LicenseModel.BlacklistedStatus.Blacklisted)
                    .Select(licenseModel => licenseModel.SerialNumber)
                    .ToList();

                IEnumerable<string> uncommonLicenses = activeEnabledLicenses.Union(systemLicenses).Except(activeEnabledLicenses.Intersect(systemLicenses));

                if (uncommonLicenses.Count() != 0)
                {
                    // Set as soon as a difference is found, even if the clear or the re-add below
                    // fails; failures are only logged.
                    systemLicensesChanged = true;

                    bool clearLicensesSucceeded = ControlInterfaceManager.Instance.ClearLicenses(out error);

                    if (!clearLicensesSucceeded)
                    {
                        Logger.Log(Logger.LogLevel.Error, this, error);
                    }
                    else
                    {
                        foreach (string activeEnabledLicense in activeEnabledLicenses)
                        {
                            bool addLicenseSucceeded = ControlInterfaceManager.Instance.AddLicense(activeEnabledLicense, out error);

                            if (!addLicenseSucceeded)
                            {
                                Logger.Log(Logger.LogLevel.Error, this, error);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes at most one model whose serial number equals "DEMO".
        /// </summary>
        void RemoveDemoLicenseModel()
        {
            LicenseModel demoLicense = licenseModels.Where(lm => lm.SerialNumber == "DEMO").FirstOrDefault();

            if (demoLicense != null)
            {
                licenseModels.Remove(demoLicense);
            }
        }

        /// <summary>
        /// Writes two lists. Enabled holds models that are activated and not blacklisted; disabled
        /// holds models that are deactivated or blacklisted. A model in neither state is written to
        /// neither list.
        /// </summary>
        void SerializeLicenseModels()
        {
            List<string> licenseKeys = new List<string>();

            licenseModels
                .Where(licenseModel => licenseModel.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated && licenseModel.CurrentBlacklistedStatus != LicenseModel.BlacklistedStatus.Blacklisted)
                .ToList()
                .ForEach(licenseModel => licenseKeys.Add(licenseModel.SerialNumber));

            LicenseManager.SerializeEnabledLicenses(licenseKeys);
            licenseKeys.Clear();

            licenseModels
                .Where(licenseModel => (licenseModel.CurrentActivationStatus == LicenseModel.ActivationStatus.Deactivated || licenseModel.CurrentBlacklistedStatus == LicenseModel.BlacklistedStatus.Blacklisted))
                .ToList()
                .ForEach(licenseModel => licenseKeys.Add(licenseModel.SerialNumber));

            LicenseManager.SerializeDisabledLicenses(licenseKeys);
        }

        /// <summary>
        /// The list is cleared and rebuilt only when the enabled keys are non-null. If none load,
        /// it falls back to LicenseManager.GetAllBreakoutLicenses. Disabled keys are then appended,
        /// and AddLicenseModel skips any serial number that is already present.
        /// </summary>
        void DeserializeLicenseModels()
        {
            IEnumerable<string> enabledLicenseKeys = LicenseManager.DeserializeEnabledLicenses();

            if (enabledLicenseKeys != null)
            {
                licenseModels.Clear();
                enabledLicenseKeys
                    .ToList()
                    .ForEach(licenseKey => AddLicenseModel(new LicenseModel(licenseKey)));

                if (licenseModels.Count == 0)
                {
                    List<LicenseModel> breakoutBoxLicense = LicenseManager.GetAllBreakoutLicenses();
                    breakoutBoxLicense.ForEach(license => AddLicenseModel(license));
                }
            }

            IEnumerable<string> disabledLicenseKeys = LicenseManager.DeserializeDisabledLicenses();

            if (disabledLicenseKeys != null)
            {
                disabledLicenseKeys
                    .ToList()
                    .ForEach(licenseKey => AddLicenseModel(new LicenseModel(licenseKey)));
            }
        }

        /// <summary>
        /// Adds only a non-null model whose instance and serial number are both new, so the first
        /// model loaded for a serial number is the one kept.
        /// </summary>
        private void AddLicenseModel(LicenseModel license)
        {
            bool licenseIsNotAlreadyPresent = (licenseModels.Where(licenseModel => licenseModel.SerialNumber == license.SerialNumber).FirstOrDefault() == null);

            if ((license != null) && !licenseModels.Contains(license))
            {
                if(licenseIsNotAlreadyPresent)
                {
                    licenseModels.Add(license);
                }
            }
        }

        private void RemoveLicenseModel(LicenseModel license)
        {
            if (licenseModels.Contains(license))
            {
                licenseModels.Remove(license);
            }
        }
        /// <summary>
        /// Returns false for a serial number already in the list, or for an option whose
        /// ProductLevel matches an existing option. An existing product of equal or greater Weight
        /// triggers a prompt. Example: existing weight 3, adding weight 2, answer Yes gives true
        /// with overwriteHigherLicense set. An expired trial throws instead of returning.
        /// </summary>
        bool CanAddLicense(string licenseKey, out bool overwriteHigherLicense)
        {
            bool canAddLicense = true;

            bool licenseKeyIsNotAlreadyAdded = (licenseModels.Where(l => l.SerialNumber == licenseKey).FirstOrDefault() == null);

            if (licenseKeyIsNotAlreadyAdded == false)
            {
                canAddLicense = false;
            }

            LicenseModel license = new LicenseModel(licenseKey);

           // True when no existing product has a Weight at least that of the new key; only a
           // product key can make this false.
           bool licenseIsValidDowngrade = (licenseModels.Where(li => li.IsProduct && li.Weight >= license.Weight && license.IsProduct).FirstOrDefault() == null);

            overwriteHigherLicense = false;

            if (!licenseIsValidDowngrade)
            {
                // The delegate asks whether to overwrite; only it, not this method, names WPF types.
                bool overwriteResult = new Func<bool>(() => MessageBox.Show("A higher level product license alreday exists for Episode. Overwrite the higher license with this lower one?", "Overwrite Higher License", MessageBoxButton.YesNo) == MessageBoxResult.Yes)();

                if (overwriteResult)
                {
                    overwriteHigherLicense = true;
                }
                else
                {
                    canAddLicense = false;
                }
            }

            // Only option keys are checked here, and only against existing options at the same
            // ProductLevel.
            bool licenseIsValidAdd = (licenseModels.Where(lic => lic.IsOption && license.IsOption && lic.ProductLevel == license.ProductLevel).FirstOrDefault() == null);

            if(licenseIsValidAdd == false) canAddLicense = false;

            if (license.IsTrial && LicenseManager.IsTrialLicenseExpired(license))
            {
                canAddLicense = false;

                throw new LicenseUpdaterException(String.Format("The license has expired.", license.SerialNumber));
            }

            return canAddLicense;
        }

        void InvokeBackgroundThreadFinished(BackgroundThreadResults results, Exception error)
        {
            // Dispatcher.Invoke is synchronous, so the worker thread waits at Normal priority
            // until the finished handlers return on parentThread.
            parentThread.Invoke(new Action(() => 
                                            BackgroundUpdateFinished(results, error)), DispatcherPriority.Normal);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        delegate void BackgroundThreadFinished(BackgroundThreadResults results, Exception error);

        /// <summary>
        /// Filled only after RefreshLicenseModelsInternal succeeds; otherwise its lists stay null
        /// and SystemLicensesChanged stays false.
        /// </summary>
        private class BackgroundThreadResults
        {
            public BackgroundThreadResults() { }
            public List<string> BlacklistedLicenses { get; set; }
            public List<string> ExpiredLicenses { get; set; }
            public bool SystemLicensesChanged { get; set; }
        }
    }
}
