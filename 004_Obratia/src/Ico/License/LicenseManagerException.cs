/*
 * Defines an exception type that adds no state, forwarding each constructor to Exception.
 */
using System;

namespace Obratia.Ico.License
{
	public class LicenseManagerException : Exception
	{
		public LicenseManagerException()
			: base()
		{
		}

		public LicenseManagerException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Keeps the underlying failure available through InnerException.
		/// </summary>
		public LicenseManagerException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
