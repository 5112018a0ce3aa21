/*
 * Replaces the expander's instant open and close with an animation of its own Height. On first
 * load it finds the template's expand and header sites and works out a header height that becomes
 * MinHeight and the collapse target. It then hooks the Expanded and Collapsed events. Each toggle
 * measures the content at unlimited size and animates Height by the content's height, with
 * collapse taking half the ExpandSpeed time. A shared isAnimationRunning flag, cleared when a
 * storyboard completes, makes an expand that arrives mid-animation be dropped and a collapse that
 * arrives mid-animation jump straight to the hidden state.
 */
namespace Obratia.Ico.CustomControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;

    public class AnimatedExpander : Expander
    {
        /// <summary>
        /// Duration in milliseconds of the expand animation; collapse uses half of it. With the
        /// default of 300, expanding takes 300 ms and collapsing 150 ms.
        /// </summary>
        public static readonly DependencyProperty ExpandSpeedProperty = DependencyProperty.Register("ExpandSpeed", typeof(double), typeof(AnimatedExpander), new UIPropertyMetadata((double)300));
        /// <summary>
        /// Both storyboards are reused; each run clears their children and adds a fresh animation.
        /// </summary>
        private Storyboard collapseStoryboard = new Storyboard();
        private Storyboard expandStoryboard = new Storyboard();
        /// <summary>
        /// Stays null until Initialize runs, and the Loaded handler tests it so that initialization
        /// happens once.
        /// </summary>
        private ContentPresenter expanderContent;
        private bool isAnimationRunning;
        /// <summary>
        /// The header's height plus its margins and this control's border and margins, computed
        /// once in Initialize.
        /// </summary>
        private double headerHeight;

        public double ExpandSpeed
        {
            get { return (double)this.GetValue(ExpandSpeedProperty); }
            set { this.SetValue(ExpandSpeedProperty, value); }
        }

        public AnimatedExpander()
            : base()
        {
            this.Loaded += new RoutedEventHandler(this.GridCellExpander_Loaded);
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree; the null check keeps
        /// Initialize, and so the event subscriptions, from running twice.
        /// </summary>
        private void GridCellExpander_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.expanderContent != null)
            {
                return;
            }

            this.Initialize();
        }

        private void Initialize()
        {
            // Requires the template to contain a ContentPresenter named ExpandSite and a
            // ToggleButton named HeaderSite; otherwise the casts give null and the next use
            // throws.
            this.expanderContent = this.GetTemplateChild("ExpandSite") as ContentPresenter;
            this.expanderContent.Visibility = Visibility.Visible;

            // The header used for sizing is the Header content when it is a ToggleButton, replaced
            // by the template's header site when there is none or the template's Height is larger.
            FrameworkElement holdheader = null;
            if (this.Header is FrameworkElement)
            {
                holdheader = this.Header as ToggleButton;
            }

            FrameworkElement templateHeader = this.GetTemplateChild("HeaderSite") as ToggleButton;
            if ((holdheader == null) || (templateHeader.Height > holdheader.Height))
            {
                holdheader = templateHeader;
            }

            // Example: header ActualHeight 20, header margins 2 and 2, border 1 and 1, and control
            // margins 0 and 0 give 26.
            this.headerHeight = holdheader.ActualHeight + holdheader.Margin.Top + holdheader.Margin.Bottom
                + this.BorderThickness.Top + this.BorderThickness.Bottom + this.Margin.Top + this.Margin.Bottom;

            // MinHeight keeps the control from shrinking below the header, and the header's own
            // Height is pinned to the same value.
            this.MinHeight = this.headerHeight;
            holdheader.Height = this.headerHeight;

            // A control that starts collapsed hides its content at once without animating.
            if (!this.IsExpanded)
            {
                this.CollapseCompleted();
            }

            this.Expanded += new RoutedEventHandler(this.GridCellExpander_Expanded);
            this.Collapsed += new RoutedEventHandler(this.GridCellExpander_Collapsed);

            this.expandStoryboard.Completed += new EventHandler(this.expandStoryboard_Completed);
            this.collapseStoryboard.Completed += new EventHandler(this.collapseStoryboard_Completed);
        }

        private void collapseStoryboard_Completed(object sender, EventArgs e)
        {
            this.CollapseCompleted();
        }

        /// <summary>
        /// Also used to cut a running animation short: stopping the storyboards drops the animated
        /// Height, and the content is then hidden.
        /// </summary>
        private void CollapseCompleted()
        {
            this.StopAnimations();
            this.expanderContent.Visibility = Visibility.Hidden;

            this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            this.isAnimationRunning = false;
        }

        /// <summary>
        /// With FillBehavior.Stop the final animated value is not kept, so once stopped Height
        /// falls back to its local value.
        /// </summary>
        private void expandStoryboard_Completed(object sender, EventArgs e)
        {
            this.StopAnimations();
            this.isAnimationRunning = false;
        }

        /// <summary>
        /// Storyboard.Stop removes the values the storyboard applied, so Height returns to its
        /// non-animated value.
        /// </summary>
        private void StopAnimations()
        {
            this.collapseStoryboard.Stop();
            this.expandStoryboard.Stop();
        }

        private void Collapse()
        {
            // A collapse requested while either animation is running stops it and hides the
            // content at once.
            if (this.isAnimationRunning)
            {
                this.CollapseCompleted();
                return;
            }

            this.isAnimationRunning = true;

            // Measuring at infinite size yields the content's natural height regardless of the
            // current layout.
            DoubleAnimation collapseAnimation = new DoubleAnimation();
            (this.expanderContent.Content as FrameworkElement).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            // Example: a headerHeight of 26 and a content desired height of 100 animate Height
            // from 126 down to 26.
            double collapsedHeight = this.headerHeight + (this.expanderContent.Content as FrameworkElement).DesiredSize.Height;

            collapseAnimation.From = collapsedHeight;
            collapseAnimation.To = this.headerHeight;
            collapseAnimation.FillBehavior = FillBehavior.Stop;
            // Half of ExpandSpeed, so collapsing runs twice as fast as expanding.
            collapseAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(this.ExpandSpeed / 2));

            this.collapseStoryboard.Children.Clear();
            this.collapseStoryboard.Children.Add(collapseAnimation);
            Storyboard.SetTarget(this.collapseStoryboard.Children[0], this);
            Storyboard.SetTargetProperty(collapseAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            
            // The storyboard is started by a queued dispatcher call instead of inside the event
            // handler, and the alignment is set to Top right after it begins.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    this.collapseStoryboard.Begin();
                    this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                }));
        }

        /// <summary>
        /// Marking the event handled keeps it from bubbling to ancestor handlers, such as an
        /// enclosing expander's.
        /// </summary>
        private void GridCellExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.Collapse();
            e.Handled = true;
        }

        private void GridCellExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // Handled is set first so that an expand which is ignored still does not bubble.
            e.Handled = true;

            if (this.isAnimationRunning)
            {
                return;
            }

            this.isAnimationRunning = true;

            // Content is made visible before it is measured and animated, so it shows while the
            // height grows.
            this.expanderContent.Visibility = Visibility.Visible;

            DoubleAnimation expandAnimation = new DoubleAnimation();
            // Starts from the current height, so expanding from a collapsed 26 with 100 of content
            // animates 26 to 126 over ExpandSpeed milliseconds.
            expandAnimation.From = this.ActualHeight;
            (this.expanderContent.Content as FrameworkElement).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            double expandedHeight = this.ActualHeight + (this.expanderContent.Content as FrameworkElement).DesiredSize.Height;

            expandAnimation.To = expandedHeight;
            expandAnimation.FillBehavior = FillBehavior.Stop;
            expandAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(this.ExpandSpeed));

            this.expandStoryboard.Children.Clear();
            this.expandStoryboard.Children.Add(expandAnimation);
            Storyboard.SetTarget(this.expandStoryboard.Children[0], this);
            Storyboard.SetTargetProperty(expandAnimation, new PropertyPath(FrameworkElement.HeightProperty));

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                this.expandStoryboard.Begin();
            }));
        }
    }
}
