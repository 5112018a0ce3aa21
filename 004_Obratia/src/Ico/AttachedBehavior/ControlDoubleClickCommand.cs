/*
 * Defines an attached bool property that, when set to true on a Control, makes a double-click on
 * it execute IcoCommands.OnDoubleClickCommand. The double-clicked control is passed as the first
 * argument and null as the second. Setting the property back to false removes the handler.
 */
namespace Obratia.Ico.AttachedBehavior {
    using System.Windows;
    using System.Windows.Controls;

    public static class ControlDoubleClickCommand {
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.RegisterAttached("DoubleClickCommand",
                typeof (bool),
                typeof (ControlDoubleClickCommand),
                new UIPropertyMetadata(false, OnDoubleClickChanged));

        public static bool GetDoubleClickCommand(DependencyObject obj) {
            return (bool) obj.GetValue(DoubleClickCommandProperty);
        }

        public static void SetDoubleClickCommand(DependencyObject obj, bool value) {
            obj.SetValue(DoubleClickCommandProperty, value);
        }

        private static void OnDoubleClickChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
            var owner = depObj as Control;
            // Objects that are not Controls have no MouseDoubleClick event, so the property is
            // ignored on them.
            if (owner == null) {
                return;
            }

            if ((e.NewValue as bool? == null) == true) {
                return;
            }

            // WPF calls this only when the value actually changes, so setting true twice does not
            // add the handler twice.
            if ((bool) e.NewValue) {
                owner.MouseDoubleClick += OnMouseDoubleClick;
            }
            else {
                owner.MouseDoubleClick -= OnMouseDoubleClick;
            }
        }

        private static void OnMouseDoubleClick(object sender, RoutedEventArgs e) {
            IcoCommands.OnDoubleClickCommand.Execute(sender, null);
        }
    }
}
