using System;

namespace Obratia.Ico.DataModel
{
	/// <summary>
	/// An exception that adds nothing beyond passing its message to Exception.
	/// </summary>
	public class ClusterLoginFailureException : Exception
	{
		public ClusterLoginFailureException( string message ) : base( message )
		{
		}
	}
}
