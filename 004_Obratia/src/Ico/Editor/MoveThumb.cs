/*
 * A Thumb that moves whatever Control is its DataContext across a Canvas by adding each drag delta
 * to that control's Canvas.Left and Canvas.Top. GraphNode also listens to DragDelta on its
 * template's thumb to start a canvas-level drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Obratia.Ico.Editor
{
    public class MoveThumb : Thumb
    {
        #region Constructors and Destructors

        public MoveThumb()
        {
            DragDelta += MoveThumb_DragDelta;
        }

        #endregion

        private bool isMoving = false;
        public bool IsMoving
        {
            get { return isMoving; }
            set { isMoving = value; }
        }

        #region Localized Methods

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Control DraggedControl = this.DataContext as Control;
            IsMoving = true;
            if (DraggedControl != null)
            {
                // If Left or Top was never set, Canvas.GetLeft or GetTop returns NaN, and adding
                // any change still gives NaN.
                double left = Canvas.GetLeft(DraggedControl);
                double top = Canvas.GetTop(DraggedControl);

                Canvas.SetLeft(DraggedControl, left + e.HorizontalChange);
                Canvas.SetTop(DraggedControl, top + e.VerticalChange);
            }
        }

        #endregion

        #region Local Variables

        public WorkflowEditorWindow window1;

        #endregion
    }
}
