// Stands in for Telerik UI for WPF's RadComboBox, ComboBoxListBox, Label and Button (Telerik.Windows.Controls,
// a commercial library no registry serves), and maps its XAML namespace: WPF's own controls with the members
// ManualJoinSubmitToCluster.xaml names.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.TreeListView")]

namespace Telerik.Windows.Controls
{
    public class Label : System.Windows.Controls.Label
    {
    }

    public class Button : System.Windows.Controls.Button
    {
    }

    /// <summary>The list inside a RadComboBox's drop-down.</summary>
    public class ComboBoxListBox : ListBox
    {
    }

    /// <summary>A ComboBox with the extra properties a RadComboBox template binds to.</summary>
    public class RadComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(RadComboBox), new PropertyMetadata(SelectionMode.Single));
        public static readonly DependencyProperty ComboBoxElementProperty =
            DependencyProperty.Register("ComboBoxElement", typeof(UIElement), typeof(RadComboBox));
        public static readonly DependencyProperty LoadingContentProperty =
            DependencyProperty.Register("LoadingContent", typeof(object), typeof(RadComboBox));
        public static readonly DependencyProperty LoadingContentTemplateProperty =
            DependencyProperty.Register("LoadingContentTemplate", typeof(DataTemplate), typeof(RadComboBox));

        /// <summary>Places the drop-down below the box, left-aligned.</summary>
        public static readonly CustomPopupPlacementCallback CustomPopupPlacementCallback =
            (popupSize, targetSize, offset) => new[] { new CustomPopupPlacement(new Point(0, targetSize.Height), PopupPrimaryAxis.Horizontal) };

        public RadComboBox()
        {
            // Editable from the start in this stub; Telerik's RadComboBox, like WPF's ComboBox, is
            // not editable unless IsEditable is set.
            this.IsEditable = true;
            this.ComboBoxElement = this;
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public UIElement ComboBoxElement
        {
            get { return (UIElement)GetValue(ComboBoxElementProperty); }
            set { SetValue(ComboBoxElementProperty, value); }
        }

        public object LoadingContent
        {
            get { return GetValue(LoadingContentProperty); }
            set { SetValue(LoadingContentProperty, value); }
        }

        public DataTemplate LoadingContentTemplate
        {
            get { return (DataTemplate)GetValue(LoadingContentTemplateProperty); }
            set { SetValue(LoadingContentTemplateProperty, value); }
        }
    }
}
