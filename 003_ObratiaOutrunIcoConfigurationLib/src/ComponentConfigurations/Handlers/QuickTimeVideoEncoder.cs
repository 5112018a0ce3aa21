/*
 * QuickTime video encoder configuration whose settings option stores a string edited in a
 * QuickTime dialog. An event from the configure button opens the dialog. The dialog is seeded with
 * the current settings, or with null when they are empty, and a non-null result is written back.
 */
using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;
using Obratia.Episode.QuickTime;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    public class QuickTimeVideoEncoder : VideoEncoderConfiguration
    {
        public QuickTimeVideoEncoder(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        }

        public void ShowConfiguration()
        {
            try
            {
                String s = "";
                // Initialization runs on every call, before the dialog is shown.
                QTML.Initialize(QTML.Options.None);
                if (Options["settings"].Value.StringValue == "")
                {
                    s = Obratia.Episode.QuickTimeDialogs.ShowVideo(null);
                }
                else
                {
                    s = Obratia.Episode.QuickTimeDialogs.ShowVideo(Options["settings"].Value.StringValue);
                }
                if (s != null)
                {
                    Options["settings"].Value.SetValue(s);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing settings option, is only logged and never
                // reaches the caller.
                Logger.Log(Logger.LogLevel.WARNING, this, "Failed to open QT options: " + e);
            }

        }
        
        public override void OnOptionEvent(Option changedOption, ConfigurationEventArgs e)
        {
            // Events from other options are ignored, and the base hook is not called.
            if (changedOption.Id.Equals("configureButtonId"))
            {
                ShowConfiguration();
            }
        }
    }
}
