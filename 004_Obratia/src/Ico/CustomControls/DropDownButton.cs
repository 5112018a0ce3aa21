/*
 * A toggle button that opens an assigned ContextMenu below itself when clicked, with its checked
 * state mirroring whether that menu is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace Obratia.Ico.CustomControls
{
    public class DropDownButton : ToggleButton
    {
        public DropDownButton()
        {
            // The path runs through DropDown, so IsChecked follows the IsOpen of whichever menu is
            // assigned later, and it clears again when the menu closes on its own.
            Binding binding = new Binding("DropDown.IsOpen");
            binding.Source = this;
            SetBinding(IsCheckedProperty, binding);
        }

        // A dependency property so that you can bind a context menu to this button.
        public static readonly DependencyProperty DropDownProperty = DependencyProperty.Register("DropDown", typeof(ContextMenu), typeof(DropDownButton), new UIPropertyMetadata(null));

        public ContextMenu DropDown
        {
            get
            {
                return (ContextMenu)GetValue(DropDownProperty);
            }

            set
            {
                SetValue(DropDownProperty, value);
            }
        }

        /// <summary>
        /// Base OnClick is not called, so the button never toggles itself and raises no Click
        /// event; with no DropDown set, a click does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (DropDown != null)
            {
                DropDown.PlacementTarget = this;
                DropDown.Placement = PlacementMode.Bottom;
                DropDown.IsOpen = true;
            }
        }
    }
}
