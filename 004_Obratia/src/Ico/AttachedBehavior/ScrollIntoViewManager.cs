namespace Obratia.Ico.AttachedBehavior {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Code that selects an item and wants it shown sets DoScrollIntoView first: the list, grid or
    /// tree item that becomes selected next brings itself into view, and the flag is cleared.
    /// </summary>
    public static class ScrollIntoViewManager {
        private static bool doScrollIntoView;

        static ScrollIntoViewManager() {
            EventManager.RegisterClassHandler(typeof(ListBoxItem), Selector.SelectedEvent, new RoutedEventHandler(OnSelected));
            EventManager.RegisterClassHandler(typeof(DataGridRow), Selector.SelectedEvent, new RoutedEventHandler(OnSelected));
            EventManager.RegisterClassHandler(typeof(TreeViewItem), TreeViewItem.SelectedEvent, new RoutedEventHandler(OnSelected));
        }

        public static bool DoScrollIntoView {
            get { return doScrollIntoView; }
            set { doScrollIntoView = value; }
        }

        private static void OnSelected(object sender, RoutedEventArgs e) {
            if (!doScrollIntoView) {
                return;
            }
            doScrollIntoView = false;
            (sender as FrameworkElement).BringIntoView();
        }
    }
}
