/*
 * Restores and stores the pixel sizes of the main window's grid columns and rows through the
 * application settings. Load checks each saved size against the column's or row's
 * MinWidth/MinHeight. A size below the minimum is replaced by the size the grid currently has.
 * Load then applies the sizes as fixed pixel lengths and asks the window to cache them and refresh
 * its pane menu items. Save records the rendered ActualWidth/ActualHeight values.
 */
using System.Windows.Controls;
using System.Windows;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    public class MainWindowSplittersState : UIState<MainApplicationWindow>
    {
        public MainWindowSplittersState(MainApplicationWindow window) : base(window) {}

        public override void Load()
        {
            Settings settings = Settings.Default;
            double mediaBrowserColumnWidth = settings.MediaBrowserColumnWidth;
            double inspectorColumnWidth = settings.InspectorColumnWidth;
            double libraryRowHeight = settings.LibraryRowHeight;
            double workflowEditorRowHeight = settings.WorkflowEditorRowHeight;
            // The two side columns are validated as a pair: if either saved width is under its
            // minimum, both fall back to their current widths. For example, with an inspector
            // MinWidth of 150 and a saved width of 100, neither column's saved width is used.
            if (mediaBrowserColumnWidth < Element.MediaBrowserColumn.MinWidth || inspectorColumnWidth < Element.InspectorColumn.MinWidth)
            {
                mediaBrowserColumnWidth = Element.MediaBrowserColumn.Width.Value;
                inspectorColumnWidth = Element.InspectorColumn.Width.Value;
            }

            if(libraryRowHeight < Element.TaskLibraryRow.MinHeight) {
                libraryRowHeight = Element.TaskLibraryRow.Height.Value;
            }

            Element.MediaBrowserColumn.Width = new GridLength(mediaBrowserColumnWidth, GridUnitType.Pixel);
            Element.InspectorColumn.Width = new GridLength(inspectorColumnWidth, GridUnitType.Pixel);
            Element.TaskLibraryRow.Height = new GridLength(libraryRowHeight, GridUnitType.Pixel);
            // Runs after the new widths and heights are assigned, so the window caches the
            // restored sizes rather than the ones the layout had before.
            Element.CacheColumAndRowSizes();
            Element.RefreshShowOrHidePaneMenuItems();
        }

        public override void Save()
        {
            Settings settings = Settings.Default;
            settings.MediaBrowserColumnWidth = Element.MediaBrowserColumn.ActualWidth;
            settings.WorkflowEditorColumnWidth = Element.WorkflowEditorColumn.ActualWidth;
            settings.InspectorColumnWidth = Element.InspectorColumn.ActualWidth;
            settings.LibraryRowHeight = Element.TaskLibraryRow.ActualHeight;
            settings.WorkflowEditorRowHeight = Element.EditorRow.ActualHeight;
        }
    }
}
