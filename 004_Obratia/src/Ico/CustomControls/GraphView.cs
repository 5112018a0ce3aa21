namespace Obratia.Ico.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Represents a control that divides a view of values into sections
    /// </summary>
    public class GraphView : ItemsControl
    {
        static GraphView()
        {
            // Looks up the default style by the GraphView type key, so a theme dictionary has to
            // supply that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphView), new FrameworkPropertyMetadata(typeof(GraphView)));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked 
        /// whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. 
        /// In simplest terms, this means the method is called just before a UI element displays in an application. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Adds nothing beyond the base behaviour.
            base.OnApplyTemplate();
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Passes item changes straight to ItemsControl.
            base.OnItemsChanged(e);
        }
    }
}
