using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

namespace Obratia.Ico.CustomControls
{
    public class RatingsControl : RangeBase
    {
        private readonly VisualCollection ratingsItems;

        private readonly MouseEventHandler ratingControlMouseEnterHandler;
        private readonly MouseEventHandler ratingControlMouseLeaveHandler;
        private readonly MouseButtonEventHandler ratingControlMouseLeftButtonDownHandler;

        static RatingsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RatingsControl),
                new FrameworkPropertyMetadata(typeof(RatingsControl)));

            // override the range dp's with our own defaults and coercion
            MinimumProperty.OverrideMetadata(typeof(RatingsControl),
                new FrameworkPropertyMetadata(1.0, OnMaximumPropertyChanged, OnCoerceMinimumValue));
            // Coercion truncates and clamps every value, so the default 3.0 stays within the
            // default range of 1 to 5.
            ValueProperty.OverrideMetadata(typeof(RatingsControl),
                new FrameworkPropertyMetadata(3.0, null, OnCoerceValue));
            MaximumProperty.OverrideMetadata(typeof(RatingsControl),
                new FrameworkPropertyMetadata(5.0, OnMaximumPropertyChanged, OnCoerceMaximumValue));
        }

        public RatingsControl()
        {
            ratingsItems = new VisualCollection(this);
            ratingControlMouseEnterHandler = new MouseEventHandler(OnRatingControlMouseEnter);
            ratingControlMouseLeaveHandler = new MouseEventHandler(OnRatingControlMouseLeave);
            ratingControlMouseLeftButtonDownHandler = new MouseButtonEventHandler(OnRatingControlMouseLeftButtonDown);

            SetupRatingsItems();
            // The constructor builds the items itself, since property-changed callbacks do not run
            // for default values.
            RefreshRatingsItems((int)CoerceDouble(this.Value));
        }

        protected override int VisualChildrenCount
        {
            get { return ratingsItems.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return ratingsItems[index];
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            // The highlight is redrawn before the base raises ValueChanged, so listeners see
            // matching visuals.
            RefreshRatingsItems((int)CoerceDouble(newValue));
            base.OnValueChanged(oldValue, newValue);
        }

        protected override System.Windows.Size MeasureOverride(Size viewport)
        {
            Size desired = new Size(0.0, 0.0);

            // measure each of the ratings items; the items are laid out side by side,
            // so the desired width is the sum of their widths
            foreach (RatingControl rating in ratingsItems)
            {
                // Each item must be measured before its DesiredSize is read below.
                rating.Measure(viewport);
                // overall height is the height of the tallest item
                desired.Width = desired.Width + rating.DesiredSize.Width;
                desired.Height = Math.Max(desired.Height, rating.DesiredSize.Height);
            }

            // an unbounded width falls back to the width of the items
            if (double.IsInfinity(viewport.Width))
            {
                // An infinite viewport would make the result infinite, which layout rejects, so
                // the items' own size is used instead.
                viewport.Width = desired.Width;
            }

            // the same principle applies to the height
            if (double.IsInfinity(viewport.Height))
            {
                viewport.Height = desired.Height;
            }

            // take up at least the available space and at least the space of the items
            desired.Width = Math.Max(viewport.Width, desired.Width);
            desired.Height = Math.Max(viewport.Height, desired.Height);

            return desired;
        }

        protected override System.Windows.Size ArrangeOverride(Size arrangeBounds)
        {
            // arrange each item of the visual collection left to right:
            // x becomes the cumulative width of the items arranged so far and y
            // is always zero.
            // upper left corner is 0,0 relative to the parent control
            Point location = new Point(0.0, 0.0);

            foreach (UIElement item in ratingsItems)
            {
                // arrange its location
                item.Arrange(new Rect(location, item.DesiredSize));
                // make sure to update our cumulative width which is in the X direction
                location.Offset(item.DesiredSize.Width, 0.0);
            }

            // The full bounds are claimed even when the items are narrower, leaving the extra
            // space to the right.
            return arrangeBounds;
        }

        private void SetupRatingsItems()
        {
            // get rid of our old handlers
            this.RemoveHandler(MouseEnterEvent, ratingControlMouseEnterHandler);
            this.RemoveHandler(MouseMoveEvent, ratingControlMouseEnterHandler);
            this.RemoveHandler(MouseLeaveEvent, ratingControlMouseLeaveHandler);
            this.RemoveHandler(MouseLeftButtonDownEvent, ratingControlMouseLeftButtonDownHandler);

            // Clearing also removes the old items from the visual tree, since the collection is
            // owned by this control.
            ratingsItems.Clear();

            // One item per whole number, e.g. Minimum 1 and Maximum 5 give five items valued 1 to
            // 5; fractional bounds are truncated first.
            for (int i = (int)Minimum; i <= (int)Maximum; i++)
            {
                // create our rating item
                RatingControl ratingItem = new RatingControl();
                ratingItem.Value = i;
                ratingsItems.Add(ratingItem);
            }

            // re-add the handlers
            this.AddHandler(MouseEnterEvent, ratingControlMouseEnterHandler);
            this.AddHandler(MouseMoveEvent, ratingControlMouseEnterHandler);
            this.AddHandler(MouseLeaveEvent, ratingControlMouseLeaveHandler);
            this.AddHandler(MouseLeftButtonDownEvent, ratingControlMouseLeftButtonDownHandler);
        }

        private void RefreshRatingsItems(int valueToHighlight)
        {
            foreach (RatingControl rating in ratingsItems)
            {
                // Items at or below the value are lit, e.g. a value of 3 lights items 1 to 3 and
                // unlights 4 and 5.
                if (rating.Value <= valueToHighlight)
                {
                    rating.IsHighlighted = true;
                }
                else
                {
                    rating.IsHighlighted = false;
                }
            }
        }

        // since this is a ratings control, the value should always be a whole number
        private double CoerceDouble(double value)
        {
            // The int cast truncates toward zero, e.g. 3.7 becomes 3 and -1.5 becomes -1.
            int wholeNumberValue = (int)value;

            return (double)wholeNumberValue;
        }

        private double EnsureValueBetweenMinAndMax(double value)
        {
            double newValue = value;
            if (value < this.Minimum)
            {
                newValue = this.Minimum;
            }

            else if (value > this.Maximum)
            {
                newValue = this.Maximum;
            }

            return newValue;
        }

        private void OnMaximumChanged()
        {
            SetupRatingsItems();

            // Clamping happens in OnCoerceValue; this call's result is discarded, so Value itself
            // is not changed here.
            EnsureValueBetweenMinAndMax(this.Value);

            // refresh the highlighting of the newly created ratings items
            RefreshRatingsItems((int)CoerceDouble(this.Value));
        }

        private void OnRatingControlMouseEnter(object sender, MouseEventArgs args)
        {
            // MouseEnter is raised for the whole control, so the hovered item is found through
            // IsMouseOver; the first match wins.
            foreach (RatingControl item in ratingsItems)
            {
                // if we find the item that is actually being moused over
                if (item.IsMouseOver)
                {
                    int val = item.Value;
                    RefreshRatingsItems(val);
                    return;
                }
            }
        }

        // on mouse leave of the whole control, reset all the items based on what the value is
        private void OnRatingControlMouseLeave(object sender, MouseEventArgs args)
        {
            RefreshRatingsItems((int)CoerceDouble(this.Value));
        }

        // if we actually click, make the value of the whole control the value of the item we are 
        // clicking
        private void OnRatingControlMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            foreach (RatingControl item in ratingsItems)
            {
                // A click between items or outside any item matches nothing and leaves Value
                // unchanged.
                if (item.IsMouseOver)
                {
                    // Setting Value passes through OnCoerceValue, which then triggers
                    // OnValueChanged and the highlight refresh.
                    this.Value = item.Value;
                    return;
                }
            }
        }

        private static void OnMaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RatingsControl ratingsItem = obj as RatingsControl;
            if (ratingsItem != null)
            {
                ratingsItem.OnMaximumChanged();
            }
        }

        private static object OnCoerceMinimumValue(DependencyObject d, object baseValue)
        {
            // Every requested Minimum is replaced by 1.0, so the row always starts at 1.
            return 1.0;
        }

        private static object OnCoerceValue(DependencyObject obj, object baseValue)
        {
            double doubleVal = (double)baseValue;
            
            // only if the control is given
            RatingsControl ratingsItem = obj as RatingsControl;
            if (ratingsItem != null)
            {
                // Truncation comes before clamping, so 0.5 becomes 0 and is then raised to
                // Minimum.
                doubleVal = ratingsItem.CoerceDouble((double)baseValue);
                doubleVal = ratingsItem.EnsureValueBetweenMinAndMax(doubleVal);
            }

            return doubleVal;
        }

        private static object OnCoerceMaximumValue(DependencyObject obj, object baseValue)
        {
            double doubleVal = (double)baseValue;

            // only if the control is given
            RatingsControl ratingsItem = obj as RatingsControl;
            if (ratingsItem != null)
            {
                // Maximum is only truncated, not checked against Minimum.
                doubleVal = ratingsItem.CoerceDouble((double)baseValue);
            }

            return doubleVal;
        }
    }
}
