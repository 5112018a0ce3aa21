/*
 * Defines a single rating item as a WPF control with an integer Value that defaults to 1 and a
 * boolean IsHighlighted that defaults to false, both backed by dependency properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obratia.Ico.CustomControls
{
    public class RatingControl : Control
    {
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty IsHighlightedProperty;

        static RatingControl()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(int),
                typeof(RatingControl), new UIPropertyMetadata(1));

            IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool),
                typeof(RatingControl), new UIPropertyMetadata(false));

            // This makes the control look up a default style keyed on RatingControl rather than on
            // its base type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RatingControl),
                new FrameworkPropertyMetadata(typeof(RatingControl)));
        }

        public int Value
        {
            // The cast holds because registration fixes this property to int.
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

    }
}
