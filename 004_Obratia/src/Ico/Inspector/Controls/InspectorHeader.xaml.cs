/*
 * Code-behind for a header user control whose constructor only loads the XAML layout; it declares
 * no fields, handlers or logic of its own.
 */
namespace Obratia.Ico.Inspector.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Obratia.Ico.DataModel;
    using Obratia.Ico.FileBrowsing;
    using Obratia.Outrun.Ico.ConfigurationLibrary;

    /// <summary>
    /// Interaction logic for InspectorHeader.xaml
    /// </summary>
    public partial class InspectorHeader : UserControl
    {
        public InspectorHeader()
        {
            InitializeComponent();
        }
    }
}
