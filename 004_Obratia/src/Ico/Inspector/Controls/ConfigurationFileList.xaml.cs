/*
 * Code-behind for a user control whose constructor only loads its XAML layout; it adds no fields,
 * handlers or logic of its own.
 */
namespace Obratia.Ico.Inspector.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;
    using Obratia.Outrun.Ico.ConfigurationLibrary;

    /// <summary>
    /// Interaction logic for ConfigurationFileList.xaml
    /// </summary>
    public partial class ConfigurationFileList : UserControl
    {
        public ConfigurationFileList()
        {
            InitializeComponent();
        }
    }
}
