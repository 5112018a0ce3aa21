using System.Windows;
using Obratia.Ico.Inspector;

namespace Obratia.Ico.Editor
{
    /// <summary>
    /// Holds the workflow editor: the canvas in its scroll viewer and the zoom slider. The main
    /// window takes mainGrid out of it; mainGrid's DataContext is the editor's view model.
    /// </summary>
    public partial class WorkflowEditorWindow : Window
    {
        public WorkflowEditorWindow()
        {
            InitializeComponent();

            mainGrid.DataContext = new WorkflowEditorViewModel(editorCanvas);
            InspectorManager.Instance.DesignerCanvas = editorCanvas;
        }
    }
}
