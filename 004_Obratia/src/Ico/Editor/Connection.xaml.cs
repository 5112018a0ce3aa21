/*
 * Defines the WPF control for the link between a parent graph node and a child graph node. The
 * constructor binds the start point to the parent's right connector and the end point to the
 * child's left connector, so the line follows both nodes as they move. It also derives IsActive,
 * which is false while either node is a placeholder, and ShowLineHelper, which comes from the
 * nodes' minimized-placeholder and active-target flags. A change of ShowLineHelper queues a
 * dispatcher callback that sets ShowLine. RemoveBindings detaches the connection from both nodes.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace Obratia.Ico.Editor
{
    public class Connection : Control
    {
        public static readonly DependencyProperty EndPositionProperty;
        public static readonly DependencyProperty IsActiveProperty;
        public static readonly DependencyProperty StartPositionProperty;
        public static readonly DependencyProperty ShowLineHelperProperty;
		public static readonly DependencyProperty ShowLineProperty;
		
        private GraphNode childNode;
        private GraphNode parentNode;

        /// <summary>
        /// Registers the properties with their defaults: both endpoints at the origin, IsActive
        /// false, and ShowLineHelper and ShowLine true. Only IsActive and ShowLineHelper get
        /// callbacks.
        /// </summary>
        static Connection()
        {
            EndPositionProperty = DependencyProperty.Register("EndPosition", typeof(Point), typeof(Connection), new PropertyMetadata(new Point()));
            StartPositionProperty = DependencyProperty.Register("StartPosition", typeof(Point), typeof(Connection), new PropertyMetadata(new Point()));
            IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(Connection), new UIPropertyMetadata(false, OnIsActiveChanged, OnIsActiveCoerceValue));
            ShowLineHelperProperty = DependencyProperty.Register("ShowLineHelper", typeof(bool), typeof(Connection), new UIPropertyMetadata(true, ShowLineHelperPropertyChanged));
            ShowLineProperty = DependencyProperty.Register("ShowLine", typeof(bool), typeof(Connection), new UIPropertyMetadata(true));
        }
        
        /// <summary>
        /// Receives the show-line binding result. Its callback fires only when the value changes,
        /// so a first result of true, which equals the default, triggers nothing.
        /// </summary>
        public bool ShowLineHelper
        {
            get { return (bool)GetValue(ShowLineHelperProperty); }
            set 
            {
                SetValue(ShowLineHelperProperty, value);
            }
        }

        /// <summary>
        /// Runs when the bound placeholder flags change whether the line shows. The new value is
        /// not used; the node state is read again instead. The line stays shown unless the child
        /// is a minimized placeholder. A child that is the active target keeps its line as long
        /// as the parent is not minimized.
        /// </summary>
        private static void ShowLineHelperPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (Connection)d;
            var value = (bool)e.NewValue;
            
            if (!owner.ChildNode.IsMinimizedPlaceholder || (owner.ChildNode.IsActiveTarget && !owner.ParentNode.IsMinimizedPlaceholder))
            {
                owner.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (ThreadStart)(() =>
                    {
                        owner.ShowLine = true;
                    }));
            }
            else if(owner.ChildNode.IsMinimizedPlaceholder)
            {
                // Deferred at Loaded priority, so when the first computed result is false this
                // hide runs after the constructor has set ShowLine to true, and it wins. The flag
                // is read again when the callback runs, so a child restored in the meantime keeps
                // its line.
                owner.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (ThreadStart)(() =>
                    {
                        if (owner.childNode.IsMinimizedPlaceholder)
                        {
                            owner.ShowLine = false;
                        }
                    }));
            }
        }

        public bool ShowLine
        {
            get { return (bool)GetValue(ShowLineProperty); }
            set { SetValue(ShowLineProperty, value); }
        }

		/// <summary>
        /// Constructor for connection
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="childNode"></param>
        public Connection(GraphNode parentNode, GraphNode childNode)
        {
            // With itself as DataContext, bindings in the control's template or content that name
            // no source resolve against the connection's own properties.
            DataContext = this;
            // Both nodes are stored before any binding is set, because the IsActive coercion and
            // the ShowLineHelper callback read them as soon as values arrive.
            ParentNode = parentNode;
            ChildNode = childNode;
            

            // A child without a left connector is rejected with an exception. The parent's right
            // connector is bound without a check.
            if (childNode.LeftConnector != null)
            {
                Connector c = childNode.LeftConnector;
                Binding b = new Binding();
                b.Source = c;
                b.Path = new PropertyPath("Position");
                SetBinding(EndPositionProperty, b);

                c = parentNode.RightConnector;
                b = new Binding();
                b.Source = c;
                b.Path = new PropertyPath("Position");
                SetBinding(StartPositionProperty, b);

                // A second SetBinding on a property replaces the first, so the flags of both nodes
                // join in one binding for each property, which changes whenever its result does.
                MultiBinding isActive = new MultiBinding();
                // IsActive is true only when neither node is a placeholder. For example, parent
                // false and child true gives !(false || true) = false. The coercion below applies
                // the same rule again.
                isActive.Converter = new FlagsConverter(f => !(f[0] || f[1]));
                b = new Binding();
                b.Source = parentNode;
                b.Path = new PropertyPath("IsPlaceholder");
                isActive.Bindings.Add(b);

                b = new Binding();
                b.Source = childNode;
                b.Path = new PropertyPath("IsPlaceholder");
                isActive.Bindings.Add(b);
                SetBinding(IsActiveProperty, isActive);

                MultiBinding showLine = new MultiBinding();
                showLine.Mode = BindingMode.OneWay;
                // The flags come in binding order: parent minimized, child minimized, child active
                // target. For example, a minimized and active child with a parent that is not
                // minimized gives !true || (true && !false) = true, so the line stays. If the
                // parent is minimized too, the result is false.
                showLine.Converter = new FlagsConverter(f => !f[1] || (f[2] && !f[0]));
                b = new Binding();
                b.Mode = BindingMode.OneWay;
                b.Source = parentNode;
                b.Path = new PropertyPath("IsMinimizedPlaceholder");
                showLine.Bindings.Add(b);

                b = new Binding();
                b.Mode = BindingMode.OneWay;
                b.Source = childNode;
                b.Path = new PropertyPath("IsMinimizedPlaceholder");
                showLine.Bindings.Add(b);

                b = new Binding();
                b.Mode = BindingMode.OneWay;
                b.Source = childNode;
                b.Path = new PropertyPath("IsActiveTarget");
                showLine.Bindings.Add(b);
                // The result goes to ShowLineHelper rather than ShowLine, so every change passes
                // through the dispatched callback instead of writing ShowLine directly.
                SetBinding(ShowLineHelperProperty, showLine);
                                
            }
            else
            {
                throw new Exception();
            }

            this.ShowLine = true;
        }

        public GraphNode ChildNode
        {
            get { return childNode; }
            set { childNode = value; }
        }

        protected Point EndPosition
        {
            get { return (Point)GetValue(EndPositionProperty); }
            set { SetValue(EndPositionProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public GraphNode ParentNode
        {
            get { return parentNode; }
            set { parentNode = value; }
        }

        protected Point StartPosition
        {
            get { return (Point)GetValue(StartPositionProperty); }
            set { SetValue(StartPositionProperty, value); }
        }

        /// <summary>
        /// Clears every binding on this control, so the endpoints and flags stop following the
        /// nodes, and the endpoints fall back to the origin.
        /// </summary>
        public void RemoveBindings()
        {
            BindingOperations.ClearAllBindings(this);
        }

        static void OnIsActiveChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Ignores the incoming value and decides from the nodes alone: false if either node is a
        /// placeholder, otherwise true. A bound or local false therefore becomes true when neither
        /// node is a placeholder.
        /// </summary>
        static object OnIsActiveCoerceValue(DependencyObject obj, object baseValue)
        {
            if (((Connection)obj).ParentNode.IsPlaceholder || ((Connection)obj).ChildNode.IsPlaceholder)
            {
                return false;
            }

            return true;
        }

        static void OnIsVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            obj.CoerceValue(ShowLineProperty);
        }

        static object OnIsVisibleCoerceValue(DependencyObject obj, object baseValue)
        {
            if (!((Connection)obj).ChildNode.IsMinimizedPlaceholder || (((Connection)obj).ChildNode.IsActiveTarget && !((Connection)obj).ParentNode.IsMinimizedPlaceholder))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Joins the node flags that a property follows into the one value derived from them.
        /// </summary>
        private class FlagsConverter : IMultiValueConverter
        {
            private readonly Func<bool[], bool> rule;

            public FlagsConverter(Func<bool[], bool> rule)
            {
                this.rule = rule;
            }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // Any value that is not a bool, such as DependencyProperty.UnsetValue while a
                // source path is unresolved, counts as false before the rule sees the array.
                return rule(Array.ConvertAll(values, v => v is bool && (bool)v));
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                // Values flow only from the nodes to the connection, and a two-way use would end
                // here with an exception.
                throw new NotSupportedException();
            }
        }
		
		
    }
}
