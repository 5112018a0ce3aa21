/*
 * Extends the WinForms button with image swapping and an optional two-state (checkbox) mode. A
 * mouse-down shows PushedImage when one is set. The click handler then either restores NormalImage
 * (Normal type) or toggles the pushed flag and shows the image for the new state (CheckBox type).
 * Arrow keys are claimed as input keys. The Pushed property lets code set the state directly, but
 * only in CheckBox mode.
 */
using System;
using System.Drawing;

namespace Obratia.Episode
{
    public class Button: System.Windows.Forms.Button
    {
        private System.Drawing.Image normalImage = null;
        private System.Drawing.Image pushedImage = null;
        private System.Drawing.Image hoverImage = null;

        private ButtonType type = ButtonType.Normal;
        /// <summary>
        /// Only changed by CheckBox clicks in OnClick and by the Pushed setter when the type is
        /// CheckBox.
        /// </summary>
        private bool pushed = false;
        
        public enum ButtonType
        {
            Normal,
            CheckBox
        }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Sets the type of the button."),
        System.ComponentModel.Category("Behavior")]
        public ButtonType Type
        {
            set
            {
                type = value;
            }
            get
            {
                return type;
            }
        }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Desided wether the button is pushed or not."),
        System.ComponentModel.Category("Appearance")]
        public bool Pushed
        {
            set 
            {
                // Normal buttons ignore the assignment and leave the pushed flag as it was.
                if (type == ButtonType.Normal)
                    return;

                pushed = value; 
                if (value)
                {
                    // Unlike OnClick, this assigns without a null check, so a null PushedImage
                    // clears the button's picture.
                    Image = PushedImage;
                }
                else
                { 
                    Image = NormalImage; 
                }
            }
            get { return pushed; }
        }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("The image displayed when the button is in normal state."),
        System.ComponentModel.Category("Appearance")]
        public Image NormalImage
        {
            set { normalImage = value; }
            get { return normalImage; }
        }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("The image displayed when the button is in pushed state."),
        System.ComponentModel.Category("Appearance")]
        public Image PushedImage
        {
            set { pushedImage = value; }
            get { return pushedImage; }
        }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("The image displayed when the button is in hover state."),
        System.ComponentModel.Category("Appearance")]
        public Image HoverImage
        {
            set { hoverImage = value; }
            get { return hoverImage; }
        }

        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            // Reporting arrow keys as input keys lets them reach the button's key events instead
            // of being used for focus navigation between controls.
            if (keyData == System.Windows.Forms.Keys.Right
                || keyData == System.Windows.Forms.Keys.Up
                || keyData == System.Windows.Forms.Keys.Down
                || keyData == System.Windows.Forms.Keys.Left)
                return true;

            return base.IsInputKey(keyData);
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);

            // This applies to both types; for a Normal button OnClick switches back to the normal
            // image, so the pushed image shows only while the button is pressed.
            if (pushedImage != null)
                Image = pushedImage;
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
        }

        /// <summary>
        /// The base handler is not called, so this control does not raise MouseHover.
        /// </summary>
        protected override void OnMouseHover(EventArgs e)
        {
        }

        protected override void OnClick(EventArgs e)
        {
            switch (type)
            {
                case ButtonType.Normal:
                    if (normalImage != null)
                        Image = normalImage;
                    break;
                case ButtonType.CheckBox:
                    // Writing the field rather than Pushed skips the setter's type check, which
                    // this case already guarantees. Example: an unpushed CheckBox shows
                    // PushedImage on mouse-down, becomes pushed here and keeps that image; the
                    // next click unpushes it and NormalImage is restored.
                    pushed = !pushed;

                    if (!pushed && normalImage != null)
                        Image = normalImage;
                    else if (pushed && pushedImage != null)
                        Image = pushedImage;
                    break;
            }

            // The base handler is called after the state change, so Click subscribers read the new
            // Pushed value.
            base.OnClick(e);
        }
    }
}
