/*
 * Lets a user edit the QuickTime audio compression settings kept in the "compressionParams"
 * option. When the configure button's option event arrives, OnOptionEvent runs ShowConfiguration.
 * ShowConfiguration requests the AAC and AMR licenses, opens an audio component, seeds it with the
 * stored settings and shows the settings dialog. On OK it writes the settings back, then releases
 * the licenses and disposes the component.
 */
#region ================================ USING =====================================
using System;
using Obratia.Episode.QuickTime;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;
using System.Windows.Forms;
using System.Windows.Interop;
using Obratia.Episode.QuickTime.License;
using System.Windows;
#endregion

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
	public class QuickTimeAudioEncoder : AudioEncoderConfiguration
	{
		#region ================================ PROPERTIES ========================
		#endregion
	
		#region ================================ CONSTRUCTOR =======================
		public QuickTimeAudioEncoder(ConfigurationManager configurationManager, string id, guisGui guiInstance, GeneratedClasses.info infoInstance)
			: base(configurationManager, id, guiInstance, infoInstance)
		{
		}

		#endregion

		#region ================================ METHODS ===========================
		public void ShowConfiguration()
		{
			SCComponent component = new SCComponent();
			//Request the right technology, and have it be contiguous on the stack so we can release it properly.
			IntPtr AAClic = LicensedTechnology.RequestAAC();
			IntPtr AMRlic = LicensedTechnology.RequestAMR();
			component.OpenAudio();
			#region =============================== SET SETTINGS ==============================
			try
			{
				// If the stored string cannot be applied, the error is reported and the settings
				// dialog still opens.
				component.SetSettings(Options["compressionParams"].Value.StringValue);
			}
			catch
			{
				System.Windows.MessageBox.Show("Error, unable to load QuickTime configuration.");
			}
			#endregion
			// Any result other than OK leaves compressionParams unchanged.
			if (component.ShowSettingsDialog() == System.Windows.Forms.DialogResult.OK)
			{
				//save the settings
				Options["compressionParams"].Value.SetValue(component.GetSettings());
			}

			// Licenses are released in the reverse of the order they were requested.
			LicensedTechnology.Release(AMRlic);
			LicensedTechnology.Release(AAClic);

			component.Dispose();
		}

		public override void OnOptionEvent(Option changedOption, ConfigurationEventArgs e)
		{
			if (changedOption.Id.Equals(("configureButtonId")))
			{	// special case for configure button
				ShowConfiguration();
				// Runs after the dialog closes, whether or not OK was chosen.
				ValueChanged(changedOption);
			}
		}	
		#endregion
	}
}
