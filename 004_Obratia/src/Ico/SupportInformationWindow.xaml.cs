/*
 * Builds one block of plain text for support when the window is created and shows it in
 * InformationText. The text gives the version, the operating system with its bitness, the .NET
 * runtime version, the machine name, the processor count and the log path, followed by the node
 * information.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico
{
    /// <summary>
    /// What support asks for: the program version, the system, the log file and this node's
    /// information as the node last reported it.
    /// </summary>
    public partial class SupportInformationWindow : Window
    {
        public SupportInformationWindow()
        {
            InitializeComponent();

            StringBuilder text = new StringBuilder();
            text.AppendLine("Version: " + Assembly.GetExecutingAssembly().GetName().Version);
            text.AppendLine("Operating system: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " (64-bit)" : ""));
            text.AppendLine(".NET: " + Environment.Version);
            text.AppendLine("Machine: " + Environment.MachineName);
            text.AppendLine("Processors: " + Environment.ProcessorCount);
            text.AppendLine("Log file: " + Logger.LogFilePath);
            text.AppendLine();
            text.AppendLine("Node information:");
            // Until the node has reported, LocalNodeInfo is null and an empty line takes its
            // place.
            text.AppendLine(UserDataHelper.Instance.LocalNodeInfo == null ? "" : UserDataHelper.Instance.LocalNodeInfo.ToString());
            InformationText.Text = text.ToString();
        }
    }
}
