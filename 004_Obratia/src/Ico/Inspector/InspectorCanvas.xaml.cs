/*
 * Code-behind for the inspector canvas user control, which starts out showing a text-only view
 * model with the translated "NothingToInspect" string.
 */
using Obratia.Ico.TranslationMarkupExtension;
using System.Windows;
using System.Windows.Controls;

namespace Obratia.Ico.Inspector
{
    /// <summary>
    /// Interaction logic for InspectorCanvas.xaml
    /// </summary>
    public partial class InspectorCanvas : UserControl
    {
        public InspectorCanvas()
        {
            InitializeComponent();

            // ContentHolder is created by InitializeComponent, so this assignment must come after
            // that call.
            ContentHolder.Content = new TextOnlyInspectorViewModel()
                {
                    Text = TranslationManager.Instance.GetStringResource("NothingToInspect")
                };
        }
    }
}
