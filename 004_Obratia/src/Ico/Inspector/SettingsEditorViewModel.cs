/*
 * Inspector view model holding named configuration groups and the group currently selected.
 */
using System.Collections.Generic;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector
{
	public class SettingsEditorViewModel : InspectorViewModelBase
	{
		Dictionary<string, ConfigurationGroup> configurationGroups;
		public Dictionary<string, ConfigurationGroup> ConfigurationGroups
		{
			get { return configurationGroups; }
			set { configurationGroups = value; }
		}

		ConfigurationGroup currentGroup;
		public ConfigurationGroup CurrentGroup
		{
			get { return currentGroup; }
			set
			{
				// Change is announced only when a different reference is assigned.
				if (this.currentGroup != value)
				{
					currentGroup = value;
					SendPropertyChanged("CurrentGroup");
				}
			}
		}
	}

}
