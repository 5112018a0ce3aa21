/*
 * Hides a context menu on opening when none of its items is visible, so a menu with no items or
 * only hidden items does not show. Every item must be a UIElement.
 */
namespace Obratia.Ico.CustomControls
{
    using System;
    using System.Windows.Controls;
    using System.Windows;

    public class EnhancedContextMenu : ContextMenu
    {
        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);

            foreach (Object obj in this.Items)
            {
                if ((obj as UIElement).Visibility == Visibility.Visible)
                {
                    this.Visibility = Visibility.Visible;
                    return;
                }
            }

            this.Visibility = Visibility.Hidden;
        }
    }
}
