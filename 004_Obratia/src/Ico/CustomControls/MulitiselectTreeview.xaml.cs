/*
 * Code-behind for a user control; the constructor only loads the control's XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obratia.Ico.CustomControls
{
    public partial class MulitiselectTreeview : System.Windows.Controls.UserControl
    {
        #region Constructor(s)
        // Constructor
        public MulitiselectTreeview()
        {
            InitializeComponent();
        }
        #endregion // Constructor
    }
}
