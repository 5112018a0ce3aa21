using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obratia.Ico.TaskbarIcon
{
    /// <summary>
    /// The program's icon in the notification area, used for balloon messages (WPF has no tray
    /// icon, so this is a Windows Forms NotifyIcon). It is made visible by the first message.
    /// </summary>
    public class TaskbarContainer
    {
        private readonly NotifyIcon notifyIcon = new NotifyIcon();

        public TaskbarContainer()
        {
            notifyIcon.Text = "Episode";
            try
            {
                notifyIcon.Icon = Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetEntryAssembly().Location);
            }
            catch
            {
                notifyIcon.Icon = SystemIcons.Application;
            }
        }

        /// <summary>
        /// Shows the message in a balloon for a few seconds.
        /// </summary>
        public void ShowMessage(string message)
        {
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(5000, "Episode", message, ToolTipIcon.Info);
        }

        /// <summary>
        /// Removes the icon from the notification area (else it stays until the mouse passes over it).
        /// </summary>
        public void HideIcon()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
