using System;
using System.Windows.Forms;
using Obratia.Episode.QuickTime;

namespace Obratia.Episode
{
    /// <summary>
    /// QuickTime settings dialogs over SCComponent.
    /// </summary>
    public static class QuickTimeDialogs
    {
        /// <summary>
        /// Shows the video compression settings dialog, starting from the given settings (Base64,
        /// as SCComponent.GetSettings gives them; null or empty for the defaults). Returns the new
        /// settings, or null when the user cancels.
        /// </summary>
        public static string ShowVideo(string settings)
        {
            SCComponent component = new SCComponent();
            try
            {
                component.OpenVideo();
                component.SetSettings(settings);
                if (component.ShowSequenceSettingsDialog() != DialogResult.OK)
                    return null;

                return component.GetSettings();
            }
            finally
            {
                component.Dispose();
            }
        }
    }
}
