namespace Obratia.Ico.Editor
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The scroll viewer around the editor canvas. While something is dragged over it near an
    /// edge, it scrolls that way so a node can be dropped on a slot out of view. Undo and redo
    /// are bound to this class (see WorkflowEditorViewModel).
    /// </summary>
    public class DragDropScrollViewer : ScrollViewer
    {
        private const double EdgeSize = 20;
        private const double ScrollStep = 10;

        public DragDropScrollViewer()
        {
            this.AllowDrop = true;
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);

            Point position = e.GetPosition(this);
            if (position.Y < EdgeSize)
            {
                ScrollToVerticalOffset(VerticalOffset - ScrollStep);
            }
            else if (position.Y > ActualHeight - EdgeSize)
            {
                ScrollToVerticalOffset(VerticalOffset + ScrollStep);
            }
            if (position.X < EdgeSize)
            {
                ScrollToHorizontalOffset(HorizontalOffset - ScrollStep);
            }
            else if (position.X > ActualWidth - EdgeSize)
            {
                ScrollToHorizontalOffset(HorizontalOffset + ScrollStep);
            }
        }
    }
}
