/*
 * WPF value converter that turns the license panel's current action into ready-made content: a
 * horizontal, centred panel holding a shrunken wait animation followed by a text describing the
 * action. For None, or any value not matched by the switch, the panel comes back empty, so the
 * bound area shows nothing. Only one-way conversion is supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obratia.Ico.Inspector;

namespace Obratia.Ico.License
{
    public class ActionToContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding target must be a property of type Object, such as a content property;
            // any other target type throws.
            if (targetType != typeof(object))
            {
                throw new Exception("targetType must be an instance of Object");
            }
            StackPanel panel = new StackPanel() {Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center};
            WaitAnimation waitAnimation = new WaitAnimation();
            panel.Children.Add(waitAnimation);
            // Scaled to 30% in both directions during layout so the animation sits beside a single
            // line of text.
            waitAnimation.LayoutTransform = new ScaleTransform(0.3, 0.3);
            waitAnimation.VerticalAlignment = VerticalAlignment.Center;
            TextBlock textBlock = null;
            switch ((LicensePanelViewModel.Action)value)
            {
                case LicensePanelViewModel.Action.ActivatingLicense:
                    textBlock = new TextBlock();
                    textBlock.Text = "Activating a license...";
                    break;
                case LicensePanelViewModel.Action.DeactivatingLicense:
                    textBlock = new TextBlock();
                    textBlock.Text = "Deactivating a license...";
                    break;
                case LicensePanelViewModel.Action.RemovingLicense:
                    textBlock = new TextBlock();
                    textBlock.Text = "Removing a license from the system...";
                    break;
                case LicensePanelViewModel.Action.AddingLicense:
                    textBlock = new TextBlock();
                    textBlock.Text = "Adding and activating a license to the system...";
                    break;
                case LicensePanelViewModel.Action.None:
                    break;
            }

            if (textBlock != null)
            {
                // The left margin of 8 separates the text from the animation.
                textBlock.Margin = new Thickness(8, 5, 0, 0);
                textBlock.Focusable = false;
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                panel.Children.Add(textBlock);
            }
            else
            {
                // Without a message the animation is removed as well, leaving an empty panel
                // rather than a spinner on its own.
                panel.Children.Clear();
            }
            return panel;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
