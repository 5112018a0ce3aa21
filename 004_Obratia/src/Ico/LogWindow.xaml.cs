/*
 * A WPF window that shows log messages as colored list entries. AddItem turns a numeric severity
 * into a text color and a numeric kind into a label prefix, then appends the entry to logListView.
 * ClearItems empties that list and is also run by the window's clear button.
 */
namespace Obratia.Ico
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public partial class LogWindow : Window
    {
        public LogWindow()
        {
            // Builds the controls declared in the XAML, including logListView, which AddItem and
            // ClearItems rely on.
            this.InitializeComponent();
        }

        public void AddItem(long severity, long kind, string msg)
        {
            // Empty messages are dropped without adding an entry, while a null msg throws a
            // NullReferenceException here.
            if (!msg.Equals(string.Empty))
            {
                ListViewItem item = new ListViewItem();
                string kindString = string.Empty;
                // Severities 0 to 3 give red, 4 orange, 5 yellow and 6 or 7 white; any other value
                // leaves the item's default foreground.
                switch (severity)
                {
                    case 0:
                        item.Foreground = Brushes.Red;
                        break;
                    case 1:
                        item.Foreground = Brushes.Red;
                        break;
                    case 2:
                        item.Foreground = Brushes.Red;
                        break;
                    case 3:
                        item.Foreground = Brushes.Red;
                        break;
                    case 4:
                        item.Foreground = Brushes.Orange;
                        break;
                    case 5:
                        item.Foreground = Brushes.Yellow;
                        break;
                    case 6:
                        item.Foreground = Brushes.White;
                        break;
                    case 7:
                        item.Foreground = Brushes.White;
                        break;
                }

                // A kind outside 0 to 8 leaves kindString empty, so the entry then starts with a
                // single space.
                switch (kind)
                {
                    case 0:
                        kindString = "None:";
                        break;
                    case 1:
                        kindString = "Hardware:";
                        break;
                    case 2:
                        kindString = "Resource:";
                        break;
                    case 3:
                        kindString = "Io:";
                        break;
                    case 4:
                        kindString = "Configuration:";
                        break;
                    case 5:
                        kindString = "Data:";
                        break;
                    case 6:
                        kindString = "Quality Loss:";
                        break;
                    case 7:
                        kindString = "Standard:";
                        break;
                    case 8:
                        kindString = "Program:";
                        break;
                }

                // For example, kind 3 with msg "disk full" shows as "Io: disk full".
                item.Content = kindString + " " + msg;
                this.logListView.Items.Add(item);
            }
        }

        public void ClearItems()
        {
            this.logListView.Items.Clear();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            this.ClearItems();
        }
    }
}
