using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obratia.Episode
{
	/// <summary>
	/// Custom ToolStrip control that adds the ability to remove the blue line drawn underneath the control when
	/// an Office toolstrip style is applied
	/// </summary>
	public class ToolStrip : System.Windows.Forms.ToolStrip
	{
		private bool drawLine = true;

		/// <summary>
		/// Adds a new option to decide to draw the blue line or not.
		/// </summary>
		[
		Browsable(true), 
		Description("Decides if this control should draw its line at the bottom or not."), 
		Category("Appearance")
		]
		public bool DrawLine
		{
			get { return drawLine; }
			set { drawLine = value; }
		}

		/// <summary>
		/// Override for the OnPaint event handler draws the override for the line.
		/// </summary>
		/// <param name="e">The events paint Event Argument.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The base paint runs first so the filled strip covers the line it draws along the
			// bottom edge.
			base.OnPaint (e);

			if (!drawLine)
			{
				// Paints the bottom two pixels with the back colour, hiding the line; the brush is
				// created on every paint.
				e.Graphics.FillRectangle(
					new SolidBrush(BackColor), 
					new Rectangle(0, Height - 2, Width, 2));
			}
		}
	}
}
