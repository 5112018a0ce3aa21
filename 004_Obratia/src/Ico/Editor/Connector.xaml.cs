/*
 * Publishes a point on the enclosing GraphNode, measured from the node's Canvas.Left and
 * Canvas.Top. On load it binds PositionX and PositionY one-way to those two node properties. Each
 * change of either value reruns UpdatePosition, which adds the connector's vertical middle,
 * translated into node coordinates, to the node's offset and stores the sum in Position.
 * Connection binds its line ends to Position, so a moved node drags its lines along.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obratia.Ico.Editor
{
    public class Connector : Control
    {
        public static readonly DependencyProperty PositionProperty;
        public static readonly DependencyProperty PositionXProperty;
        public static readonly DependencyProperty PositionYProperty;

        static Connector()
        {
            PositionProperty = DependencyProperty.Register("Position", typeof(Point), typeof(Connector), new PropertyMetadata(new Point(0.0, 0.0)));
            PositionXProperty = DependencyProperty.Register("PositionX", typeof(double), typeof(Connector), new UIPropertyMetadata(0.0, PositionChanged));
            PositionYProperty = DependencyProperty.Register("PositionY", typeof(double), typeof(Connector), new UIPropertyMetadata(0.0, PositionChanged));
        }

        public Connector()
        {
            // Bindings to the node wait for Loaded, when the connector sits inside the node's
            // visual tree.
            this.Loaded += new RoutedEventHandler(Connector_Loaded);
        }

		/// <summary>
        /// Get/Set the position of the connector
        /// </summary>
        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set
            {
                SetValue(PositionProperty, value);
            }
        }

        public double PositionX
        {
            get { return (double)GetValue(PositionXProperty); }
            set { SetValue(PositionXProperty, value); }
        }

        public double PositionY
        {
            get { return (double)GetValue(PositionYProperty); }
            set { SetValue(PositionYProperty, value); }
        }

        void Connector_Loaded(object sender, RoutedEventArgs e)
        {
            GraphNode g = HelperMethods.FindAnchestor<GraphNode>(this);
            Binding b = new Binding();
            b.Path = new PropertyPath(Canvas.LeftProperty);
            b.Source = g;
            b.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, Connector.PositionXProperty, b);

            b = new Binding();
            b.Path = new PropertyPath(Canvas.TopProperty);
            b.Source = g;
            b.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, Connector.PositionYProperty, b);
        }

        /// <summary>
        /// Runs for changes of PositionX or PositionY. Nothing here recomputes Position for a
        /// layout change inside the node alone.
        /// </summary>
        static void PositionChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as Connector).UpdatePosition();
        }

        void UpdatePosition()
        {
            GraphNode g = HelperMethods.FindAnchestor<GraphNode>(this);
            // Takes the connector's left edge at half its height, in the node's coordinates, and
            // adds the node's offset. For example, a node at (100, 50) with the connector's middle
            // at (0, 40) inside it gives Position (100, 90).
            Point offset = TranslatePoint(new Point(0.0, (Height / 2.0)), g);
            Position = new Point(PositionX + offset.X, PositionY + offset.Y);
        }
    }
}
