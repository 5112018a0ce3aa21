/*
 * Moves keyboard focus to the element stored in BoundUIElement, and keeps the owning
 * ConfigurationTokenList given at construction so the base class can report text changes to it.
 */
using System.Windows;
using System.Windows.Input;

namespace Obratia.Ico.Inspector.Controls
{
    public class FreeTextToken : TokenListToken
    {
        public static readonly DependencyProperty BoundUIElementProperty = DependencyProperty.Register(
            "BoundUIElement", typeof(UIElement), typeof(TokenListToken),
            new UIPropertyMetadata(null, UIElementChanged)
            );

        public UIElement BoundUIElement
        {
            get { return (UIElement)GetValue(BoundUIElementProperty); }
            set { SetValue(BoundUIElementProperty, value); }
        }

        /// <summary>
        /// WPF invokes this only when the value changes, so assigning the same element again does
        /// not refocus.
        /// </summary>
        static void UIElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Keyboard.Focus((d as FreeTextToken).BoundUIElement);
        }

        public FreeTextToken( ConfigurationTokenList configurationTokenList)
        {
            this.ConfigurationTokenList = configurationTokenList;
        }
    }
}
