/*
 * Makes a set of toolbar buttons behave like radio buttons: clicking any added button checks it
 * and unchecks the rest. Disabling the group remembers the checked button, and re-enabling the
 * group checks it again.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Obratia.Episode
{
    public class ButtonGroup
    {
        private List<ToolStripButton> buttons;
        private ToolStripButton disableChecked;
        private bool enabled = true;

        public ButtonGroup()
        {
            buttons = new List<ToolStripButton>();
        }

        public bool Enabled
        {
            set
            {
                enabled = value;
                if (!value)
                {
					foreach (ToolStripButton button in buttons)
					{
						if (button.Checked)
						{
							// If several buttons are checked, the last one in list order is
							// remembered. A second disable finds none checked and keeps the
							// earlier choice.
							disableChecked = button;
							button.Checked = false;
						}
						button.Enabled = false;
					}
                }
                else
                {
                    foreach (ToolStripButton button in buttons)
                    {
                        button.Enabled = true;
                    }
                    // Select ignores null and any button not in the group. Re-enabling with
                    // nothing remembered therefore leaves every button unchecked.
                    Select(disableChecked);
                    disableChecked = null;
                }
            }

            get { return enabled; }
        }

        public void Add(ToolStripButton b)
        {
            // Subscribing before storing the button means a null argument throws here, so the list
            // never holds null.
            b.Click += new EventHandler(b_Click);
            buttons.Add(b);
        }

        public void Select(ToolStripButton b)
        {
            if (!Contains(b))
                return;

            foreach (ToolStripButton theB in buttons)
                theB.Checked = false;

            b.Checked = true;
        }

        void b_Click(object sender, EventArgs e)
        {
            Select((ToolStripButton)sender);
        }

        private bool Contains(ToolStripButton b)
        {
            return buttons.Contains(b);
        }
    }
}
