/*
 * User control whose code only builds the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obratia.Ico.Inspector
{
	public partial class WaitAnimation : UserControl
	{
		public WaitAnimation()
		{
			InitializeComponent();
		}
	}
}
