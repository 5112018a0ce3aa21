using System;

namespace Obratia.Ico.License
{
    /// <summary>
    /// Information about license updater error.
    /// </summary>
    public class LicenseUpdaterErrorArgs : EventArgs
    {
        /// <summary>
        /// Construct the license updater error information.
        /// </summary>
        public LicenseUpdaterErrorArgs(Exception error)
        {
            Error = error;
        }

        /// <summary>
        /// Exception received during license update.
        /// </summary>
        public Exception Error { get; private set; }
    }
}
