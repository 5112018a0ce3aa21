using System;
using System.Windows;
using Obratia.Ico.License;
using Obratia.Ico.Properties;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Soa.License.eSellerate;

namespace Obratia.Ico
{
    /// <summary>
    /// Asks the licence engine whether an update exists (eWeb.SilentCheckForUpdate, with the current
    /// licence's web store and preview store IDs from LicenseManager).
    /// CheckForUpdatesInterval (days, 0 = never) and LastCheckedForUpdates decide when a check that
    /// the user did not ask for is due.
    /// </summary>
    public static class AutoUpdate
    {
        /// <param name="userInitiated">The user asked (check now): check whatever the interval says and report the outcome.</param>
        /// <param name="silent">Say nothing unless a newer version exists.</param>
        public static void CheckIfUpdateNeeded(bool userInitiated, bool silent)
        {
            if (!userInitiated)
            {
                int interval = Settings.Default.CheckForUpdatesInterval;
                if (interval <= 0 || Settings.Default.LastCheckedForUpdates.AddDays(interval) > DateTime.Now)
                {
                    return;
                }
                Settings.Default.LastCheckedForUpdates = DateTime.Now;
                Settings.Default.Save();
            }

            bool updateExists;
            try
            {
                using (eWeb web = new eWeb())
                {
                    updateExists = web.SilentCheckForUpdate(LicenseManager.GetCurrentEStore(), string.Empty, LicenseManager.GetCurrentPreviewStore(), AskToConnect.FALSE, string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.Warning, "Update check failed: " + e.Message);
                Report(silent, "The update check failed: " + e.Message);
                return;
            }

            Report(silent && !updateExists, updateExists ? "An update of Episode is available." : "Episode is up to date.");
        }

        private static void Report(bool silent, string message)
        {
            if (!silent)
            {
                // The delegate shows the message; only it, not this method, names WPF types.
                new Action(() => MessageBox.Show(message, "Update", MessageBoxButton.OK, MessageBoxImage.Information))();
            }
        }
    }
}
