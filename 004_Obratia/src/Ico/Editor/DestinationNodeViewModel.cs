/*
 * Wraps a destination plugin's configuration model as an editor node. Before the node is dropped,
 * it rejects a destination whose URL uses the wiretap scheme and shows an error dialog built from
 * translated resource strings. Any other destination passes, as does one whose URL option cannot
 * be read.
 */
using System;
using System.Windows;
using Obratia.Ico.DataModel;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Outrun.Utilities.Notifications;
using System.Windows.Controls;

namespace Obratia.Ico.Editor
{
    public class DestinationNodeViewModel : EditorNodeViewModel
    {
        private DestinationPluginConfigurationModel destinationPluginConfigurationModel;

        public DestinationPluginConfigurationModel DestinationPluginConfigurationModel
        {
            get { return destinationPluginConfigurationModel; }
            set { destinationPluginConfigurationModel = value; }
        }

        public DestinationNodeViewModel(DestinationPluginConfigurationModel destinationPluginConfigurationModel)
        {
            DestinationPluginConfigurationModel = destinationPluginConfigurationModel;
        }

        public override bool VerifyConfigurationBeforeDrop()
        {
            Option urlOption = null;
            // Any exception while reading the option is swallowed and leaves it null, so the check
            // below passes.
            try
            {
                urlOption = destinationPluginConfigurationModel.GetDestinationUrlOption();
            }
            catch
            {
            }

            // The whole value is lowercased before the scheme is read, so a mixed-case wiretap
            // scheme is caught too.
            if (urlOption != null && UrlModel.UrlScheme(urlOption.Value.StringValue.ToLower()) == "wiretap")
            {
                Dialog.Show( TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("WorkflowEditorDeploymentWiretapErrorCaption"),
                    TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("WorkflowEditorDeploymentWiretapError"), DialogButton.OK, Obratia.Outrun.Utilities.Notifications.DialogIcon.Error);
                return false;
            }

            return true;
        }
    }
}
