/*
 * Horizontal scroll bar whose visibility follows its Enabled state: it hides when disabled and
 * reappears when enabled.
 */
using System;
using System.Windows.Forms;

namespace Obratia.Episode
{
    public class HScrollBar: System.Windows.Forms.HScrollBar
    {
        public HScrollBar()
        {

        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.Visible = this.Enabled;
        }
    }
}
