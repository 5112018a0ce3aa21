/*
 * Declares an exception type whose three constructors pass their arguments unchanged to Exception.
 */
using System;

namespace Obratia.Ico.License
{
    public class LicenseUpdaterException : Exception
    {
        public LicenseUpdaterException()
            : base()
        { }

        public LicenseUpdaterException(string message)
            : base(message)
        { }

        /// <summary>
        /// Keeps the causing exception reachable through InnerException when wrapping another
        /// failure.
        /// </summary>
        public LicenseUpdaterException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
