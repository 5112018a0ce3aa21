/*
 * A WPF node in a tree-shaped graph editor: each GraphNode keeps lists of Parents and Children and
 * one Connection per child in ChildConnections, and places those connection lines on its
 * EditorCanvas. InsertChild and RemoveChild update both ends of a link together with its
 * connection, and Replace and Remove rebuild links around a node. Mouse handlers drive selection
 * and dragging. The template's MoveThumb starts a drag, mouse moves ask the canvas for a drop
 * target, and a button release hands the node to the canvas to drop. Moves can be animated with
 * storyboards from Styles.xaml, and the enumerator walks the subtree for the selection helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Input;
using System.IO;
using System.Reflection;

using System.Windows.Media.Animation;

namespace Obratia.Ico.Editor
{
    public class GraphNode : ItemsControl, IEnumerable<GraphNode>
    {
        #region Constructors and Destructors

        /// <summary>
        /// The storyboards come from the res dictionary, which its field initializer has already
        /// loaded before this body runs. Their animations are retargeted to this node. The
        /// connectors start at zero size and are placed into the template grids in OnApplyTemplate.
        /// </summary>
        public GraphNode()
        {
            Focusable = true;

            PreviewMouseLeftButtonUp += GraphNode_MouseUp;
            PreviewMouseLeftButtonDown += GraphNode_PreviewMouseDown;
            DragOver += GraphNode_DragOver;

            positionStoryBoard = (Storyboard)res["GraphNodeStoryboard"];
            positionStoryBoard.Completed += new EventHandler(positionStoryBoard_Completed);

            removeStoryboard = (Storyboard)res["removeStoryboard"];
            removeStoryboard.Completed += new EventHandler(removeStoryboard_Completed);

            LeftConnector = new Connector
            {
                Width = 0,
                Height = 0,
                VerticalAlignment = VerticalAlignment.Center
            };

            RightConnector = new Connector
            {
                Width = 0,
                Height = 0,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            Storyboard.SetTarget(removeStoryboard.Children[0], this);
            Storyboard.SetTarget(positionStoryBoard.Children[0], this);
            Storyboard.SetTarget(positionStoryBoard.Children[1], this);

            Content = new Grid();

            // copyCursor is static, so the cursor file is read once, by the first node
            // constructed, and is then shared by all nodes. It is looked up in a resources folder
            // beside the executing assembly.
            if (CopyCursor == null)
            {
                CopyCursor = new Cursor(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar + "resources\\copycursor.cur");
            }
        }

        /// <summary>
        /// Only nodes linked to a parent or child ask the canvas to update the tree when their size
        /// changes. EditorCanvas must be set on such nodes, because it is used here without a null
        /// check.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (this.IsInTree)
                this.EditorCanvas.UpdateTree();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This property is set to true if the node is a placeholder of a node in minimized mode
        /// </summary>
        public bool IsMinimizedPlaceholder
        {
            get { return (bool)GetValue(IsMinimizedPlaceholderProperty); }
            set { SetValue(IsMinimizedPlaceholderProperty, value); }
        }
        
        /// <summary>
        /// When IsMinimizedPlaceholder changes to false, the line of the connection from the first
        /// parent to this node is shown again; that parent stores the connection under this node as
        /// its key. A change to true does nothing here.
        /// </summary>
        private static void IsMinimizedPlaceholderPropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphNode source = d as GraphNode;
            bool newValue = (bool)e.NewValue;

            if (!newValue)
            {
                if (source.Parents.Count > 0)
                {
                    source.Parents[0].childConnections[source].ShowLine = true;
                }
            }
        }

        #endregion

        #region Public Static Properties

        /// <summary>
        /// Static backing field: every GraphNode reads and writes the same cursor through the
        /// instance property CopyCursor.
        /// </summary>
        private static Cursor copyCursor = null;
        public Cursor CopyCursor
        {
            get { return copyCursor; }
            set { copyCursor = value; }
        }

        #endregion

        #region Public Member Properties

        /// <summary>
        /// InsertChild adds a key here along with each new entry in Children, and RemoveChild
        /// removes it along with that entry.
        /// </summary>
        private Dictionary<GraphNode, Connection> childConnections = new Dictionary<GraphNode, Connection>();
        /// <summary>
        /// Dictionary with all the connections. The key is the child node of the connection.
        /// </summary>
        public Dictionary<GraphNode, Connection> ChildConnections
        {
            get { return childConnections; }
            set { childConnections = value; }
        }

        private List<GraphNode> children = new List<GraphNode>();
        public List<GraphNode> Children
        {
            get { return children; }
            set { children = value; }
        }

        /// <summary>
        /// The constructor sets this to a new Grid. Callers may replace it with an
        /// EditorNodeViewModel, which Replace checks before it accepts a node.
        /// </summary>
        public readonly static DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content", typeof(Object), typeof(GraphNode), new UIPropertyMetadata(null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private string description = "";
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private System.Object data = null;
        public System.Object Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Set to true by the first DragDelta of the template's MoveThumb. While it is true, mouse
        /// moves query the canvas for a drop target and a left-button release drops the node.
        /// </summary>
        public readonly static DependencyProperty DragHasStartedProperty = DependencyProperty.Register(
            "DragHasStarted", typeof(Boolean), typeof(GraphNode), new UIPropertyMetadata(false));

        public Boolean DragHasStarted
        {
            get { return (Boolean)GetValue(DragHasStartedProperty); }
            set { SetValue(DragHasStartedProperty, value); }
        }

        private EditorCanvas editorCanvas;
        public EditorCanvas EditorCanvas
        {
            get { return editorCanvas; }
            set
            {
                editorCanvas = value;
            }
        }

        private bool hasFolder = false;
        public bool HasFolder
        {
            get { return hasFolder; }
            set { hasFolder = value; }
        }

        /// <summary>
        /// Set to true whenever the node is inserted as a child, and set to false only when
        /// RemoveChild takes away its last parent.
        /// </summary>
        public readonly static DependencyProperty HasParentsProperty = DependencyProperty.Register(
            "HasParents", typeof(Boolean), typeof(GraphNode), new PropertyMetadata(false));

        public Boolean HasParents
        {
            get { return (Boolean)GetValue(HasParentsProperty); }
            set { SetValue(HasParentsProperty, value); }
        }

        public readonly static DependencyProperty IsActiveTargetProperty = DependencyProperty.Register(
            "IsActiveTarget", typeof(Boolean), typeof(GraphNode), new PropertyMetadata(false));

        public Boolean IsActiveTarget
        {
            get { return (Boolean)GetValue(IsActiveTargetProperty); }
            set { SetValue(IsActiveTargetProperty, value); }
        }

        /// <summary>
        /// True when the node has at least one child or parent. A lone node counts as outside the
        /// tree, so clicks on it do not select it and size changes do not refresh the tree.
        /// </summary>
        public Boolean IsInTree
        {
            get
            {
                if (Children.Count > 0 || Parents.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        public readonly static DependencyProperty IsPlaceholderProperty = DependencyProperty.Register(
            "IsPlaceholder", typeof(Boolean), typeof(GraphNode), new PropertyMetadata(false));

        public Boolean IsPlaceholder
        {
            get { return (Boolean)GetValue(IsPlaceholderProperty); }
            set { SetValue(IsPlaceholderProperty, value); }
        }

        /// <summary>
        /// Any change of IsRemoving, to true or to false, starts the remove storyboard.
        /// </summary>
        public readonly static DependencyProperty IsRemovingProperty = DependencyProperty.Register(
            "IsRemoving", typeof(Boolean), typeof(GraphNode), new PropertyMetadata(false, new PropertyChangedCallback(IsRemovingPropertyChanged)));

        public Boolean IsRemoving
        {
            get { return (Boolean)GetValue(IsRemovingProperty); }
            set { SetValue(IsRemovingProperty, value); }
        }

        /// <summary>
        /// When true, the node selects itself once its position animation completes and then clears
        /// the flag.
        /// </summary>
        private bool selectAfterAnimation = false;
        public bool SelectAfterAnimation
        {
            get { return selectAfterAnimation; }
            set
            {
                selectAfterAnimation = value;
            }
        }

        /// <summary>
        /// Every change, in either direction, runs IsSelectedPropertyChanged, which moves focus and
        /// runs the Properties command.
        /// </summary>
        public readonly static DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(Boolean), typeof(GraphNode), new UIPropertyMetadata(false, new PropertyChangedCallback(IsSelectedPropertyChanged)));

        public Boolean IsSelected
        {
            get { return (Boolean)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public readonly static DependencyProperty IsMinimizedPlaceholderProperty = DependencyProperty.Register(
            "IsMinimizedPlaceholder", typeof(Boolean), typeof(GraphNode), new UIPropertyMetadata(false, new PropertyChangedCallback(IsMinimizedPlaceholderPropertyChanged)));
        
        private Connector leftConnector;
        public Connector LeftConnector
        {
            get { return leftConnector; }
            set { leftConnector = value; }
        }

        private MoveThumb moveThumb;
        public MoveThumb MoveThumb
        {
            get { return moveThumb; }
            set { moveThumb = value; }
        }

        public enum ConnectorTypes
        {
            leftConnector,
            rightConnector
        }

        public enum NodeTypes
        {
            undefined,
            source,
            encoder,
            destination,
            error
        }

        private NodeTypes nodeType = NodeTypes.undefined;

        public NodeTypes NodeType
        {
            get { return nodeType; }
            set { nodeType = value; }
        }

        /// <summary>
        /// A node has several parents only when InsertChild is called with doRemoveOtherParents set
        /// to false. FindFirstRootNode and the IsMinimizedPlaceholder callback use only the first
        /// parent.
        /// </summary>
        private List<GraphNode> parents = new List<GraphNode>();
        public List<GraphNode> Parents
        {
            get { return parents; }
            set { parents = value; }
        }

        /// <summary>
        /// SetPosition writes the X target into the first animation of positionStoryBoard and the Y
        /// target into the second.
        /// </summary>
        private Storyboard positionStoryBoard;
        private Storyboard removeStoryboard;

        private Connector rightConnector;
        public Connector RightConnector
        {
            get { return rightConnector; }
            set { rightConnector = value; }
        }


        #endregion

        #region Public Member Functions

        /// <summary>
        /// Index -1 tells InsertChild to append the child, and any earlier parents are cleared from
        /// the child's Parents list.
        /// </summary>
        public void AddChild(GraphNode childNode)
        {
            InsertChild(-1, childNode);
        }

        /// <summary>
        /// Dictionary.Add throws if childNode already has a connection, so each parent/child pair
        /// gets one connection. The line goes on the canvas only if EditorCanvas is set. Its
        /// z-index of -10 is applied at ApplicationIdle priority, after pending work, which puts it
        /// below elements at the default z-index of 0.
        /// </summary>
        public void CreateConnection(GraphNode childNode)
        {
            Connection connection;
            connection = new Connection(this, childNode);
            childConnections.Add(childNode, connection);
            if (this.EditorCanvas != null)
            {
                this.EditorCanvas.Children.Add(connection);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                    new ThreadStart(() =>
                    {
                        Panel.SetZIndex(connection, -10);
                    }));
            }
        }

        /// <summary>
        /// Returns the first node starting from this node going backwards until it can
        /// go no further. Assumes provenance flow.
        /// </summary>
        /// <returns>The first root node.</returns>
        public GraphNode FindFirstRootNode()
        {
            // Follows the first parent at each step. For A -> B -> C, starting at C reaches B and
            // then A, which has no parents and is returned. A node without parents returns itself.
            GraphNode currentNode = this;
            while (currentNode.Parents.Count > 0)
            {
                currentNode = currentNode.Parents[0];
            }
            return currentNode;
        }

        /// <summary>
        /// Inserts the specified child node at the given index, and creates a connection
        /// line.  Use index = -1 to indicate appending.
        /// </summary>
        /// <param name="index">Child index.  Pass index greater than or equal to
        /// 0 for insertion at that index; otherwise pass a negative number
        /// for one argument to use "Append".</param>
        /// <param name="childNode">GraphNode for the inserted childNode.</param>
        public void InsertChild(int index, GraphNode childNode)
        {
            this.InsertChild(index, childNode, true);
        }

        /// <summary>
        /// With doRemoveOtherParents true, only the child's own Parents list is cleared. Index -1
        /// appends; any other value goes to List.Insert, which takes 0 through Count. For example,
        /// index 0 makes the child the first subtree the enumerator visits.
        /// </summary>
        public void InsertChild(int index, GraphNode childNode, bool doRemoveOtherParents)
        {
            if (doRemoveOtherParents)
            {
                childNode.Parents.Clear();
            }
            if (index == -1)
                Children.Add(childNode);
            else
                Children.Insert(index, childNode);
            childNode.Parents.Add(this);
            childNode.HasParents = true;

            this.CreateConnection(childNode);
        }

        /// <summary>
        /// The template must contain grids named leftConnectorGrid and contentGrid and a MoveThumb
        /// named moveThumb. Its DragDelta event starts the canvas-level drag of this node.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            (this.Template.FindName("leftConnectorGrid", this) as Grid).Children.Add(LeftConnector);
            (this.Template.FindName("contentGrid", this) as Grid).Children.Add(RightConnector);

            MoveThumb = (MoveThumb)this.Template.FindName("moveThumb", this);
            MoveThumb.DragDelta += MoveThumb_DragDelta;

            if (leftConnector == null)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Parents is copied first, because each RemoveChild call removes an entry from this same
        /// list while the loop runs.
        /// </summary>
        public void Remove()
        {
            GraphNode[] thisParents = Parents.ToArray();
            foreach (GraphNode parent in thisParents)
                parent.RemoveChild(this);
        }

        /// <summary>
        /// Undoes one link from both ends. It drops this node from the child's parents and clears
        /// HasParents when none remain, then drops the child from Children and removes its
        /// connection, which must exist.
        /// </summary>
        public void RemoveChild(GraphNode childNode)
        {
            childNode.Parents.Remove(this);

            if (childNode.Parents.Count == 0)
                childNode.HasParents = false;

            Children.Remove(childNode);
            this.RemoveConnection(childNode);
        }
        /// <summary>
        /// With doRecursively true, the child's own subtree is taken apart depth-first before the
        /// child is unlinked from this node. The array copy keeps each loop valid while RemoveChild
        /// shrinks the list.
        /// </summary>
        public void RemoveChild(GraphNode childNode, bool doRecursively)
        {
            if (doRecursively)
            {
                GraphNode[] children = childNode.Children.ToArray();
                foreach (GraphNode child in children)
                {
                    childNode.RemoveChild(child, true);
                }
            }
            this.RemoveChild(childNode);
        }
        /// <summary>
        /// The connection's bindings are removed before it leaves the canvas and the dictionary.
        /// The indexer throws KeyNotFoundException when childNode has no connection.
        /// </summary>
        public void RemoveConnection(GraphNode childNode)
        {
            childConnections[childNode].RemoveBindings();
            if (this.EditorCanvas != null)
            {
                this.EditorCanvas.Children.Remove(childConnections[childNode]);
            }
            childConnections.Remove(childNode);
        }

        /// <summary>
        /// Returns false and changes nothing if the new node's view model rejects its
        /// configuration. Otherwise each child is linked to newNode, since AddChild clears its old
        /// parents, and then unlinked from here. newNode is inserted at this node's index in each
        /// parent before Remove drops this node. For example, the children [A, this, B] become [A,
        /// newNode, this, B] and then [A, newNode, B].
        /// </summary>
        public bool Replace(GraphNode newNode)
        {
            if (newNode.Content is EditorNodeViewModel &&
                !(newNode.Content as EditorNodeViewModel).VerifyConfigurationBeforeDrop())
            {
                return false;
            }
            GraphNode[] thisChildren = Children.ToArray();
            foreach (GraphNode child in thisChildren)
            {
                newNode.AddChild(child);
                RemoveChild(child);
            }

            foreach (GraphNode parent in Parents)
            {
                parent.InsertChild(parent.Children.IndexOf(this), newNode);
            }

            this.Remove();

            return true;
        }

        /// <summary>
        /// The last position requested. The position animation's completion handler writes it
        /// directly as the final Canvas position.
        /// </summary>
        private Point targetPosition = new Point();

        public void SetPosition(double leftPosition, double topPosition)
        {
            SetPosition(leftPosition, topPosition, false);
        }

        /// <summary>
        /// Without animation, the Canvas attached properties are set at once. With animation, the
        /// targets go into the first key frame of each animation and the storyboard runs; its
        /// completion handler then sets the same values without animation.
        /// </summary>
        public void SetPosition(double leftPosition, double topPosition, bool doAnimation)
        {
            targetPosition = new Point(leftPosition, topPosition);
            if (doAnimation)
            {
                ((DoubleAnimationUsingKeyFrames)positionStoryBoard.Children[0]).KeyFrames[0].Value = targetPosition.X;
                ((DoubleAnimationUsingKeyFrames)positionStoryBoard.Children[1]).KeyFrames[0].Value = targetPosition.Y;
                positionStoryBoard.Begin();
            }
            else
            {
                Canvas.SetLeft(this, leftPosition);
                Canvas.SetTop(this, topPosition);
            }
        }

        #endregion

        #region Localized Methods

        /// <summary>
        /// While a drag is in progress, every mouse move asks the canvas to work out the current
        /// drop target.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (DragHasStarted && this.EditorCanvas != null)
                this.EditorCanvas.CalculateAndSetActiveTarget(this);
        }

        private void GraphNode_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Drops the node only after a drag has started and only while it is not being removed,
        /// registering undo first. The event stays unhandled, so other handlers still receive it.
        /// </summary>
        private void GraphNode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.EditorCanvas != null && DragHasStarted && !IsRemoving)
            {
                this.EditorCanvas.RegisterUndo();
                this.EditorCanvas.DropGraphNode(this);
            }

            e.Handled = false;
        }

        /// <summary>
        /// Only nodes in the tree on a canvas react. With Ctrl or Shift held, the click toggles
        /// this node alone and keeps other selections. A plain click deselects every other selected
        /// node and selects this one. Both selecting paths move focus here and run the Properties
        /// command.
        /// </summary>
        private void GraphNode_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.EditorCanvas != null && this.IsInTree)
            {
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
                {
                    if (this.IsSelected)
                    {
                        this.IsSelected = false;
                        return;
                    }
                    this.IsSelected = true;

                    Keyboard.Focus(sender as IInputElement);
                    FocusManager.SetFocusedElement((sender as GraphNode).EditorCanvas, sender as GraphNode);

                    ApplicationCommands.Properties.Execute(sender, null);

                    return;
                }

                foreach (GraphNode selectedNode in this.EditorCanvas.SelectedNodes)
                {
                    if (selectedNode != this)
                    {
                        selectedNode.IsSelected = false;
                    }
                }

                this.IsSelected = true;
                Keyboard.Focus(sender as IInputElement);
                FocusManager.SetFocusedElement((sender as GraphNode).EditorCanvas, sender as GraphNode);

                ApplicationCommands.Properties.Execute(sender, null);
            }
        }

        private static void IsRemovingPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            (source as GraphNode).removeStoryboard.Begin();
        }

        /// <summary>
        /// Runs on both select and deselect. EditorCanvas must be set, because it is used without a
        /// check. The canvas is told whether keyboard focus is inside it so that it can refresh its
        /// selection state.
        /// </summary>
        private static void IsSelectedPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            Keyboard.Focus(source as IInputElement);
            FocusManager.SetFocusedElement((source as GraphNode).EditorCanvas, source as GraphNode);

            var gn = source as GraphNode;
            gn.EditorCanvas.RefreshIsSelectionActive(gn.EditorCanvas.IsKeyboardFocusWithin);

            ApplicationCommands.Properties.Execute(source, null);
        }

        /// <summary>
        /// Only the first delta of a drag starts the drag on the canvas; later deltas find
        /// DragHasStarted already true.
        /// </summary>
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!DragHasStarted)
            {
                DragHasStarted = true;
                this.EditorCanvas.StartDragGraphNode(this);
            }
        }

        /// <summary>
        /// Loaded by a field initializer, which runs before the constructor body, so the
        /// constructor can take both storyboards from it.
        /// </summary>
        ResourceDictionary res = (ResourceDictionary)Application.LoadComponent(
                new Uri("Styles.xaml", UriKind.Relative));

        /// <summary>
        /// Stopping the storyboard ends the animation's hold on the position properties, so the
        /// target is written directly to keep the node there. A pending automatic selection is
        /// applied once and then cleared.
        /// </summary>
        private void positionStoryBoard_Completed(object sender, EventArgs e)
        {
            positionStoryBoard.Stop();
            SetPosition(targetPosition.X, targetPosition.Y, false);
            if (SelectAfterAnimation)
            {
                IsSelected = true;
                SelectAfterAnimation = false;
            }
        }
        /// <summary>
        /// Detaches both storyboard completion handlers and the drag handler, then takes the node
        /// off the canvas if it has one. Links in Parents, Children and ChildConnections are left
        /// as they are.
        /// </summary>
        private void removeStoryboard_Completed(object sender, EventArgs e)
        {
            positionStoryBoard.Completed -= positionStoryBoard_Completed;
            removeStoryboard.Completed -= removeStoryboard_Completed;

            this.PreviewMouseUp -= GraphNode_MouseUp;
            this.PreviewMouseDown -= GraphNode_PreviewMouseDown;
            this.DragOver -= GraphNode_DragOver;

            if (this.EditorCanvas != null)
                this.EditorCanvas.Children.Remove(this);
        }

        #endregion

        #region IEnumerable<GraphNode> Members
        /// <summary>
        /// Walks this node and its whole subtree and collects the nodes with IsSelected set. A node
        /// reachable along two paths appears once for each path.
        /// </summary>
        public List<GraphNode> SelectedNodes
        {
            get
            {
                var anSelectedNodes = from nodes in this
                                      where nodes.IsSelected == true
                                      select nodes;

                return anSelectedNodes.ToList();
            }
        }

        /// <summary>
        /// Clears SelectAfterAnimation across the subtree so that position animations still running
        /// do not select their nodes when they complete.
        /// </summary>
        public void SupressAutomaticSelection()
        {
            var anAutoSelectedNodes = from nodes in this
                                      where nodes.SelectAfterAnimation == true
                                      select nodes;


            List<GraphNode> nodes_to_unselect = anAutoSelectedNodes.ToList();

            foreach (GraphNode node in nodes_to_unselect)
            {
                node.SelectAfterAnimation = false;
            }
        }

        /// <summary>
        /// Deselects this node and every node below it; each change runs the IsSelected callback.
        /// </summary>
        public void ResetSelected()
        {
            foreach (GraphNode gn in this)
            {
                gn.IsSelected = false;
            }
        }

        /// <summary>
        /// Pre-order depth-first walk: this node first, then each child's subtree in Children
        /// order. For a root R with children A (which has child C) and B, it yields R, A, C, B.
        /// </summary>
        public IEnumerator<GraphNode> GetEnumerator()
        {
            /* Recursively walk the tree starting from current node and return all */
            yield return this;

            foreach (GraphNode child in Children)
                foreach (GraphNode subchild in child)
                    yield return subchild;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
