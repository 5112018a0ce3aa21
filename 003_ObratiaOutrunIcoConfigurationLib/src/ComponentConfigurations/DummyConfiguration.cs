/*
 * Declares a Configuration subtype with no members of its own; its constructor only forwards the
 * manager and id to the base.
 */
using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
	#region DummyConfiguration

	public class DummyConfiguration : Configuration
	{
		public DummyConfiguration( ConfigurationManager _configurationManager, String _id ) : base( _configurationManager, _id )
		{
		}
	}

	#endregion
}
