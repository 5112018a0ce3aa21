using System;
using System.Net;
using System.Reflection;
using System.Windows;
using Obratia.Ico.Properties;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico
{
    /// <summary>
    /// Asks the update server for the latest version. The server's address is the setting
    /// UpdateServerUrl (none by default, and then nothing is asked); its answer is plain text: the
    /// latest version on the first line, the download page on the second.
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

            string url = Settings.Default.UpdateServerUrl;
            if (string.IsNullOrEmpty(url))
            {
                Report(silent, "No update server is set.");
                return;
            }

            string[] answer;
            try
            {
                using (WebClient client = new WebClient())
                {
                    answer = client.DownloadString(url).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.Warning, "Update check failed: " + e.Message);
                Report(silent, "The update server could not be reached: " + e.Message);
                return;
            }

            Version latest;
            if (answer.Length == 0 || !Version.TryParse(answer[0].Trim(), out latest))
            {
                Report(silent, "The update server gave no version.");
                return;
            }

            if (latest <= Assembly.GetExecutingAssembly().GetName().Version)
            {
                Report(silent, "Episode is up to date.");
                return;
            }

            string message = "Episode " + latest + " is available.";
            if (answer.Length > 1)
            {
                if (MessageBox.Show(message + " Open the download page?", "Update", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    System.Diagnostics.Process.Start(answer[1].Trim());
                }
            }
            else
            {
                MessageBox.Show(message, "Update", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private static void Report(bool silent, string message)
        {
            if (!silent)
            {
                MessageBox.Show(message, "Update", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
