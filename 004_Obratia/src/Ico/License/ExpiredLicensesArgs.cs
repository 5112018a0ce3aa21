using System;
using System.Collections.Generic;

namespace Obratia.Ico.License
{
    /// <summary>
    /// Information about expired licenses.
    /// </summary>
    public class ExpiredLicensesArgs : EventArgs
    {
        /// <summary>
        /// Construct the expired license information.
        /// </summary>
        public ExpiredLicensesArgs(List<string> expiredLicenses)
        {
            ExpiredLicenses = expiredLicenses;
        }

        /// <summary>
        /// List of license serial numbers.
        /// </summary>
        public List<string> ExpiredLicenses { get; private set; }
    }
}
