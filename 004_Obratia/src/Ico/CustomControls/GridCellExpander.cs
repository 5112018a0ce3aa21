using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;


namespace Obratia.Ico.CustomControls
{
    /// <summary>
    /// An expander that works inside a grid row: it animates the row height
    /// when expanding or collapsing, and adds a splitter for rows that are
    /// not auto-sized.
    /// </summary>
	public class GridCellExpander : Expander
	{
		/// <summary>
		/// Both storyboards are reused. Each collapse or expand clears and refills its single child
		/// animation.
		/// </summary>
		Storyboard collapseStoryboard = new Storyboard();
		Storyboard expandStoryboard = new Storyboard();
        /// <summary>
        /// This is the row height that expanding restores. It is captured in Initialize and again
        /// in Collapse whenever the row is not Auto.
        /// </summary>
        GridLength cellSize;
        double rowCollapseHeight;
        double rowExpandedMinHeight;
        GridSplitter splitter;
        ContentPresenter expanderContent;
		bool isAnimationRunning = false;
		Grid grid;
		int rowNumber;
		double headerHeight;

		public GridCellExpander() : base()
		{
			this.Loaded += new RoutedEventHandler(GridCellExpander_Loaded);
		}

		// cheat - have to delay initialization until the first loaded event.
		// ideally, we would initialize as soon as we've been put into the visual tree,
		// The first Loaded event is a bit late, but good enough
		private void GridCellExpander_Loaded(object sender, RoutedEventArgs e)
        {
            if (grid != null)
                return;
            Initialize();
        }

        private void Initialize() 
        {
            // With neither parent set, nothing is initialized and no Expanded or Collapsed
            // handlers are attached, so the control acts as a plain Expander.
            if (this.Parent != null || this.TemplatedParent != null) 
            {
                if (this.Parent != null)
                {
                    grid = this.Parent as Grid;
                }
                else 
                {
                   grid = ((this.TemplatedParent as FrameworkElement).TemplatedParent as FrameworkElement).Parent as Grid;
						
                     throw new Exception("Expander currently does not support templating");
                }

                // Outside a Grid the control stays a plain Expander.
                if (grid == null)
                    return;
                // Grid.Row is used as an index into RowDefinitions, so the grid must define that
                // row.
                rowNumber = (int) this.GetValue(Grid.RowProperty);
                cellSize = grid.RowDefinitions[rowNumber].Height;

                // for the animations (we forcibly supply a value later)
                expanderContent = this.GetTemplateChild("ExpandSite") as ContentPresenter;
                expanderContent.Visibility = Visibility.Visible;

                // Auto rows already size to their content, so only pixel and star rows get a
                // splitter.
                if (cellSize != GridLength.Auto) 
                {
                    splitter = new GridSplitter();
                    splitter.SetValue(Grid.RowProperty, rowNumber);
                    splitter.VerticalAlignment = VerticalAlignment.Bottom;
                    splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    splitter.Background = Brushes.Transparent;
                    // This is a 4 pixel transparent strip along the bottom edge of this row.
                    splitter.Height = 4.0;
                    grid.Children.Add(splitter);
                }

                FrameworkElement header = null;
                if (this.Header is FrameworkElement)
                    header = this.Header as ToggleButton;
                FrameworkElement headerSite = this.GetTemplateChild("HeaderSite") as ToggleButton;

                // Confussing: if there's a custom header attached, it may not be the one
                // in the template (particularly when the line spacing is large).
                // Assume we can get the correct header by picking whichever one
                // has the largest height.
                if (header == null || headerSite.Height > header.Height)
                    header = headerSite;

                // This is the collapsed height: header, its margins, the border and this control's
                // margins. For example, 22 + 0 + 0 + 1 + 1 + 2 + 2 gives 28.
                headerHeight =  header.ActualHeight + header.Margin.Top + header.Margin.Bottom +
										 this.BorderThickness.Top + this.BorderThickness.Bottom +
										 this.Margin.Top + this.Margin.Bottom;

                // The row's MinHeight is kept at least the header height, so dragging the splitter
                // can never hide the header.
                if (!IsExpanded || Double.IsNaN(grid.RowDefinitions[rowNumber].MinHeight) ||
								grid.RowDefinitions[rowNumber].MinHeight < headerHeight)
                {
					grid.RowDefinitions[rowNumber].MinHeight = headerHeight;
				}

                // This MinHeight is restored on expand. rowCollapseHeight becomes the MinHeight
                // while collapsing.
                rowExpandedMinHeight = grid.RowDefinitions[rowNumber].MinHeight;
                rowCollapseHeight = headerHeight;

                // When the control starts collapsed, the animation is skipped. Height is read
                // before CollapseCompleted switches the row to Auto, so a later expand restores
                // the original size.
                if (!IsExpanded) {
                    cellSize = grid.RowDefinitions[rowNumber].Height;
                    CollapseCompleted();
   				}

                Expanded += GridCellExpander_Expanded;
                Collapsed += GridCellExpander_Collapsed;
                expandStoryboard.Completed += expandStoryboard_Completed;
                collapseStoryboard.Completed += collapseStoryboard_Completed;
            }
        }

		void collapseStoryboard_Completed(object sender, EventArgs e)
		{
			CollapseCompleted();
		}

		// cleanup after collapse finishes/is skipped
		private void CollapseCompleted()
        {
            // The animations use FillBehavior.Stop, so stopping them drops the animated Height.
            // The local value set next then holds the size.
            StopAnimations();
            
			Height = headerHeight;
			
			expanderContent.Visibility = Visibility.Hidden;
			VerticalAlignment = VerticalAlignment.Top;
			grid.RowDefinitions[rowNumber].Height = GridLength.Auto;
			grid.RowDefinitions[rowNumber].MaxHeight = headerHeight;
			isAnimationRunning = false;
		}

		/// <summary>
		/// Restores the saved row height and removes the cap. A NaN Height lets the control stretch
		/// to fill the row again.
		/// </summary>
		void expandStoryboard_Completed(object sender, EventArgs e)
		{
			StopAnimations();
			
			grid.RowDefinitions[rowNumber].Height = cellSize;
			grid.RowDefinitions[rowNumber].MaxHeight= Double.PositiveInfinity;
			Height = Double.NaN;
			VerticalAlignment = VerticalAlignment.Stretch;
			isAnimationRunning = false;
		}

		private void StopAnimations()
		{
			collapseStoryboard.Stop();
			expandStoryboard.Stop();
		}



		private void Collapse()
		{
			// A collapse requested while the expand animation is running stops it and collapses at
			// once.
			if (isAnimationRunning)
			{
				grid.RowDefinitions[rowNumber].MinHeight = rowCollapseHeight;
				if (splitter != null)
					splitter.IsHitTestVisible = false;
				CollapseCompleted();
				return;
			}
            // MinHeight is lowered first so the row is able to shrink down to the header.
            grid.RowDefinitions[rowNumber].MinHeight = rowCollapseHeight;
			isAnimationRunning = true;

            // Keeps the last non-Auto height, including any size set by dragging the splitter, so
            // that expanding returns to it.
            if (grid.RowDefinitions[rowNumber].Height != GridLength.Auto)
                cellSize = grid.RowDefinitions[rowNumber].Height;
            
			grid.RowDefinitions[rowNumber].Height = GridLength.Auto;
			// The splitter cannot be dragged while the row is collapsed.
			if (splitter != null)
				splitter.IsHitTestVisible = false;
			DoubleAnimation collapseAnimation = new DoubleAnimation();
			collapseAnimation.From = grid.RowDefinitions[rowNumber].ActualHeight;
			collapseAnimation.To = headerHeight;
			collapseAnimation.FillBehavior = FillBehavior.Stop;
			collapseAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(150));

			collapseStoryboard.Children.Clear();
			collapseStoryboard.Children.Add(collapseAnimation);
			Storyboard.SetTarget(collapseStoryboard.Children[0], this);
			Storyboard.SetTargetProperty(collapseAnimation, new PropertyPath(FrameworkElement.HeightProperty));

			// fire the animation after the collapse is done, this fixes a bug with animations
            // being slightly jerky (from measuring while calculating dock size)
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(()=> 
			{
				collapseStoryboard.Begin();
			}));
		}

		private void GridCellExpander_Collapsed(object sender, RoutedEventArgs e)
		{
			Collapse();
			// Handled stops Collapsed from bubbling on to ancestors.
			e.Handled = true;
		}

		private void GridCellExpander_Expanded(object sender, RoutedEventArgs e)
		{
			if (isAnimationRunning) return;
			isAnimationRunning = true;

            expanderContent.Visibility = Visibility.Visible;
            if (splitter != null)
                splitter.IsHitTestVisible = true;



			// For pixel rows this is the target height. Star and Auto rows replace it below.
			double toHeight = cellSize.Value;
            

            // The pixel size of a star row is estimated. Example: with a 600 grid and 200 of
            // non-star rows, including this Auto row at 30, there are 400 left. With one other 1*
            // row and this row at 1*, the total is 2, tmp is 430, and the target is 215.
            if (cellSize.IsStar)
            {
                // the only way to measure the height of a star (?) seems to be by trial... remove fixed rows
                toHeight = grid.ActualHeight;
                List<GridLength> stars=new List<GridLength>();
                foreach (RowDefinition gridCell in grid.RowDefinitions)
                {
                    if (!gridCell.Height.IsStar)
                        toHeight -= gridCell.ActualHeight;
                    else
                        stars.Add(gridCell.Height);
                }

                // normalised height
                double totalHeight = 0.0;
                foreach (GridLength length in stars)
                {
                    totalHeight += length.Value;
                }
                // While collapsed this row is Auto, so its star value is not in the list.
                totalHeight += cellSize.Value; // it's not in the list at the moment
                double tmp = toHeight + ActualHeight;
                toHeight = (cellSize.Value) / totalHeight * tmp;
                // When the share would be under the header height, the row is given a fifth of the
                // other stars' total. For example, other stars of 10 give this row 2*.
                if (toHeight < headerHeight)
                {
                    totalHeight -= cellSize.Value;
                    cellSize = new GridLength(totalHeight / 5.0, GridUnitType.Star);
                    toHeight = (cellSize.Value) / totalHeight * tmp;
                }

            }

			// The row stays Auto during the animation so it follows the animated Height.
			// expandStoryboard_Completed then restores cellSize.
			grid.RowDefinitions[rowNumber].Height = GridLength.Auto;
            grid.RowDefinitions[rowNumber].MinHeight = rowExpandedMinHeight;

            DoubleAnimation expandAnimation = new DoubleAnimation();
            expandAnimation.From = ActualHeight;

            // For Auto rows the target is the current header height plus the content's desired
            // height when measured without limits.
            if (cellSize.IsAuto)
            {
                // measure the content height: snap it back to Double.Infinity so we know how much is really needed
                FrameworkElement measured = (expanderContent.Content as FrameworkElement) ?? expanderContent;
                measured.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                toHeight = ActualHeight + measured.DesiredSize.Height;
            }

            expandAnimation.To = toHeight;
            expandAnimation.FillBehavior = FillBehavior.Stop;
            // Expanding takes 300 ms and collapsing takes 150 ms.
            expandAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(300));

            expandStoryboard.Children.Clear();
            expandStoryboard.Children.Add(expandAnimation);
            Storyboard.SetTarget(expandStoryboard.Children[0], this);
            Storyboard.SetTargetProperty(expandAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            

            // fire the animation after all the layout mess has been cleaned up...
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(()=> 
			{
				expandStoryboard.Begin();
			}));
		}

	}
}
