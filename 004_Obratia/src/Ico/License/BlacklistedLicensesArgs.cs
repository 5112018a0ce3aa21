using System;
using System.Collections.Generic;

namespace Obratia.Ico.License
{
    /// <summary>
    /// Information about blacklisted licenses.
    /// </summary>
    public class BlacklistedLicensesArgs : EventArgs
    {
        /// <summary>
        /// Construct the blacklisted license information.
        /// </summary>
        public BlacklistedLicensesArgs(List<string> blacklistedLicenses)
        {
            BlacklistedLicenses = blacklistedLicenses;
        }

        /// <summary>
        /// List of license serial numbers.
        /// </summary>
        public List<string> BlacklistedLicenses { get; private set; }
    }
}
