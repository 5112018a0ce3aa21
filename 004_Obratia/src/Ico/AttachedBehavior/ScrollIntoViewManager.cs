namespace Obratia.Ico.AttachedBehavior {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Code that selects an item and wants it shown sets DoScrollIntoView first; an item container
    /// with ScrollIntoViewManager.Enabled set brings itself into view when it becomes selected while
    /// the flag is set, and clears the flag.
    /// </summary>
    public static class ScrollIntoViewManager {
        public static bool DoScrollIntoView;

        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled",
                typeof (bool),
                typeof (ScrollIntoViewManager),
                new UIPropertyMetadata(false, OnEnabledChanged));

        public static bool GetEnabled(DependencyObject obj) {
            return (bool) obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value) {
            obj.SetValue(EnabledProperty, value);
        }

        private static void OnEnabledChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
            var owner = depObj as FrameworkElement;
            if (owner == null) {
                return;
            }
            if ((bool) e.NewValue) {
                owner.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnSelected));
            }
            else {
                owner.RemoveHandler(Selector.SelectedEvent, new RoutedEventHandler(OnSelected));
            }
        }

        private static void OnSelected(object sender, RoutedEventArgs e) {
            if (!DoScrollIntoView) {
                return;
            }
            DoScrollIntoView = false;
            (sender as FrameworkElement).BringIntoView();
        }
    }
}
