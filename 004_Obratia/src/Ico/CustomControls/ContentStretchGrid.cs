using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obratia.Ico.CustomControls
{   
    /// <summary>
    /// This control is to be contained inside of a ContentFader control.
    /// It tries to stretch upon the ContentFader so that it doesn't push it away.
    /// </summary>
    public class ContentStretchGrid : System.Windows.Controls.Grid
    {
        public ContentStretchGrid()
            : base()
        {
            this.SizeChanged += new SizeChangedEventHandler(ContentStretchGrid_SizeChanged);
        }

        // Get the stretch ratio, and use it to scale the wizard element. This was the only way (trans and scale) that I could find to make the objects
        // stretchy and scale at the same time.
        void ContentStretchGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the first child is scaled, so the grid must have at least one child when its
            // size changes.
            FrameworkElement element = this.Children[0] as FrameworkElement;

            if (element != null && !double.IsNaN(element.Width))
            {
                // This uses the child's set Width, not its actual width. A 600-wide grid with an
                // 800-wide child gives 0.75, and the cap at 1 means the child only ever shrinks.
                double stretchRatio = this.ActualWidth / element.Width;

                if (stretchRatio > 1)
                {
                    stretchRatio = 1;
                }

                element.LayoutTransform = new ScaleTransform(stretchRatio, stretchRatio);
            }
        }
    }

}
