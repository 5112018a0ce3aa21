/*
 * A TreeView whose GetSelection wraps the single SelectedItem, which may be null, in a one-element
 * array.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Obratia.Ico.CustomControls
{
    public class MultiselectTreeView : TreeView
    {
        public MultiselectTreeView()
        {
        }

        public object[] GetSelection()
        {
            return new object[] { this.SelectedItem };
        }
    }
}
