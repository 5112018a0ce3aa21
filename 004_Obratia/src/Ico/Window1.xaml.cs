/*
 * Loads the main window's layout through InitializeComponent and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Windows.Markup;
using System.Windows.Media.Animation;


namespace Obratia.Ico
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }
    }
}
