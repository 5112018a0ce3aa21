/*
 * Code-behind that only loads the XAML for this window; all content and behaviour come from the
 * markup.
 */
using System.Windows;
using Obratia.Ico.DataModel;
using Obratia.Ico.Properties;

namespace Obratia.Ico
{
    /// <summary>
    /// Interaction logic for ConnectionLostWindow.xaml
    /// </summary>
    public partial class ConnectionLostWindow : Window
    {
        public ConnectionLostWindow()
        {
            InitializeComponent();
        }
    }
}
