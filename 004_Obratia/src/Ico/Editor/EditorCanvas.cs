/*
 * Provides a WPF canvas where a workflow is edited as a tree of graph nodes in three columns: one
 * source root, encoder children below it and deployment grandchildren below those. External files
 * or library items are turned into plugin configuration models and carried by a hidden dragged
 * node. While the node moves, the nearest compatible node becomes the active target; on drop,
 * DropGraphNode and its helper replace that target with the dragged node. After each structural
 * change, UpdateTree keeps a placeholder branch at the end of each level, sizes the canvas and
 * defers LayoutBranch to position every node. Undo and redo keep detached deep copies of the tree
 * in a linked list and rebuild the canvas from them, and a rubber-band rectangle selects nodes
 * whose canvas bounds it touches.
 */
namespace Obratia.Ico.Editor
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Markup;

    using Obratia.Ico.DataModel;
    using Obratia.Ico.Inspector;
    using Obratia.Ico.FileBrowsing;
    using Obratia.Outrun;
    using Obratia.Outrun.Ico.ConfigurationLibrary;
    using Obratia.Outrun.Utilities.Logging;
    using Obratia.Outrun.Utilities.FileManagement;

    using LinkedList = System.Collections.Generic.LinkedList<GraphNode>;

    using System.Threading;
    using System.Linq;

    /// <summary>
    /// Canvas for designing graph
    /// </summary>
    public class EditorCanvas : Canvas
    {
        #region Dummymyclass for deployment drop target

        /// <summary>
        /// Data context for placeholder drop zones, holding a localized name and tooltip chosen by
        /// node type. Node types other than source, encoder and destination keep the fixed default
        /// strings set in the field initializers.
        /// </summary>
        public class DummyDataContext
        {
            private string name = "NO DATA";
            private string tooltip = "NO TIPS FOR YOU!";

            public DummyDataContext(GraphNode.NodeTypes nodeType)
            {
                switch (nodeType)
                {
                    case GraphNode.NodeTypes.source:
                        name = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("SourceDropzoneName");
                        tooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.SourceDropzone");
                        break;
                    case GraphNode.NodeTypes.encoder:
                        name = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("EncoderDropzoneName");
                        tooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.EncoderDropzone");
                        break;
                    case GraphNode.NodeTypes.destination:
                        name = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("DeploymentDropzoneName");
                        tooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.DeploymentDropzone");
                        break;
                }
            }

            public string Name
            {
                get { return name; }
            }

            public string ToolTip
            {
                get { return tooltip; }
            }

        }

        #endregion

        #region private memebers

        /// <summary>
        /// LayoutBranch checks a node's left coordinate for this exact value to tell a node that
        /// has never been placed from one already on the canvas. It passes a different final flag
        /// to SetPosition in each case.
        /// </summary>
        private const double INITIAL_COORDINATE = -1000;  // Used so that an added graphnode can be repositioned

        /// <summary>
        /// Gap added under each leaf in LayoutBranch, above the centred node top, and per
        /// deployment row in GetTreeHeight and PlaceHolderCompensation.
        /// </summary>
        private const double VERTICAL_PADDING = 5;
        private const double PLACEHOLDER_HEIGHT = 70;
        /// <summary>
        /// Height given to the minimized placeholders that UpdateTree appends at the end of each
        /// level, so trailing drop zones take little vertical room.
        /// </summary>
        private const double PLACEHOLDER_LOWER_HEIGHT = 14;
        private const double NODE_HEIGHT = 70;
        private const double NODE_WIDTH = 140;

        /// <summary>
        /// Lower bound for MinHeight in UpdateTree: 70 + 70 = 140, before the fixed 30 of margin is
        /// added on top.
        /// </summary>
        private const double GRAPH_MINHEIGHT = NODE_HEIGHT + 70;

        private List<double> branchHeights = new List<double>();
        /// <summary>
        /// Left offset of each column from the graph origin, filled in SetupDesigner and read in
        /// LayoutBranch. A node whose type is not one of the three keys, such as undefined, makes
        /// the dictionary lookup throw, so every node that is laid out must have one of these
        /// types.
        /// </summary>
        private Dictionary<GraphNode.NodeTypes, double> columnPositions = new Dictionary<GraphNode.NodeTypes, double>();

        /// <summary>
        /// Node that the next drop replaces, shown through its IsActiveTarget flag. Only
        /// SetActiveTarget and ResetActiveTarget assign it.
        /// </summary>
        private GraphNode activeTarget;
        /// <summary>
        /// Smallest distance found so far by SetTargetNode. A node only becomes the target if its
        /// distance is at most this value, so it is reset to MaxValue before a fresh search.
        /// </summary>
        private double targetDistance = Double.MaxValue;

        /// <summary>
        /// Hidden node created on DragEnter for external data. DragOver moves it, Drop commits it
        /// and DragLeave removes it from Children; the last two also set it back to null.
        /// </summary>
        private GraphNode draggedNode;
        /// <summary>
        /// Tallest branch height recorded by LayoutBranch. UpdateTree resets it to zero before
        /// scheduling layout, and the drop hint is placed below the graph using it.
        /// </summary>
        private double graphHeight;


        // selection
        private bool canvasIsPressed = false;
        private Rectangle selectionRectangle;
        /// <summary>
        /// Canvas position where the left button went down; it stays one fixed corner of the
        /// selection rectangle while the mouse moves.
        /// </summary>
        private Point pressedPoint = new Point();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public EditorCanvas()
        {
            // WPF raises the drag and drop events wired below only when AllowDrop is true.
            this.AllowDrop = true;

            // Instance is a dependency property set to the canvas itself, so bindings on this
            // element can reach the editor through it.
            Instance = this;

            // DragEnter builds the hidden dragged node, DragOver moves it and picks the nearest
            // target, Drop commits it, and DragLeave discards it and clears the target.
            this.DragEnter += new DragEventHandler(EditorCanvas_DragEnter);
            this.Drop += new DragEventHandler(EditorCanvas_Drop);
            this.DragLeave += new DragEventHandler(EditorCanvas_DragLeave);
            this.DragOver += new DragEventHandler(EditorCanvas_DragOver);
            // selection
            this.PreviewMouseMove += new MouseEventHandler(EditorCanvas_PreviewMouseMove);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(EditorCanvas_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(EditorCanvas_MouseLeftButtonUp);
            
            this.Unloaded += new RoutedEventHandler(EditorCanvas_Unloaded);
            this.Loaded += new RoutedEventHandler(EditorCanvas_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(EditorCanvas_SizeChanged);


            // editor context menu
            this.MinWidth = 500;
            // Each menu item only carries a command. Whether an item is enabled and what it does
            // depend on the command bindings that handle IcoCommands and ApplicationCommands.
            this.ContextMenu = new ContextMenu();

            MenuItem menuItem;

            menuItem = new MenuItem();

            this.ContextMenu.Items.Add(new MenuItem() { Header = "New Encoder", Command = IcoCommands.NewEncoderCommand });
            this.ContextMenu.Items.Add(new MenuItem() { Header = "New File List", Command = IcoCommands.NewFileListCommand });
            this.ContextMenu.Items.Add(new MenuItem() { Header = "New Monitor", Command = IcoCommands.NewMonitorCommand });
            this.ContextMenu.Items.Add(new MenuItem() { Header = "New Image Sequence", Command = IcoCommands.NewIseqCommand });
            this.ContextMenu.Items.Add(new MenuItem() { Header = "New Desktop Deployment", Command = IcoCommands.NewDesktopDeploymentCommand });
            this.ContextMenu.Items.Add(new MenuItem() { Header = "New YouTube Deployment", Command = IcoCommands.NewYouTubeCommand });
            this.ContextMenu.Items.Add(new Separator());

            menuItem = new MenuItem();
            menuItem.Header = "Save Task As...";
            menuItem.Command = IcoCommands.SaveAsTaskCommand;
            this.ContextMenu.Items.Add(menuItem);
            
            menuItem = new MenuItem();
            menuItem.Header = "Save Workflow As...";

            menuItem.Command = IcoCommands.SaveAsWorkflowCommand;
            this.ContextMenu.Items.Add( menuItem );

            menuItem = new MenuItem();
            menuItem.Header = "Export Task";
            menuItem.Command = IcoCommands.ExportTaskCommand;
            this.ContextMenu.Items.Add(menuItem);
                        
            menuItem = new MenuItem();
            menuItem.Header = "Export Workflow";
            menuItem.Command = IcoCommands.ExportWorkspaceCommand;
            this.ContextMenu.Items.Add(menuItem);

            this.ContextMenu.Items.Add(new Separator());

            
            menuItem = new MenuItem();
            menuItem.Header = "Delete";

            menuItem.Command = ApplicationCommands.Delete;
            this.ContextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Select All";
            menuItem.Command = ApplicationCommands.SelectAll;
            this.ContextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Set as Deployment for All Encoders";
            menuItem.Command = IcoCommands.SetAsDeploymentForAllEncodersCommand ;
            this.ContextMenu.Items.Add(menuItem);

            this.ContextMenu.Items.Add(new Separator());


            menuItem = new MenuItem();
            menuItem.Header = "Preview";
            menuItem.Command = IcoCommands.ShowPreviewCommand ;
            this.ContextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Submit Workflow";
            menuItem.Command = IcoCommands.SubmitCommand;
            this.ContextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Submit As MBR";
            menuItem.Command = IcoCommands.SubmitMBRCommand;
            this.ContextMenu.Items.Add(menuItem);

            // The hint text is a canvas child so that SizeChanged and SetupDesigner can position
            // it with the Canvas Top and Left properties.
            this.Children.Add(dropHelpText);

            // selection
            SelectionRectangle = new Rectangle()
            {
                Stroke = Brushes.Black,
                Opacity = 0.1,
                Fill = Brushes.White,
            };

            Focusable = true;

            Children.Add (SelectionRectangle);

            // The z-index is set at Loaded priority, after construction finishes, so the selection
            // rectangle draws above nodes, which StartDragGraphNode sets to 0 or 1.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(delegate
            {
                Panel.SetZIndex(this.SelectionRectangle, 1001);                
            }));

            // Create source node, encoder node and destination node
            this.SetupDesigner();
        }

        /// <summary>
        /// Any left-button release on the canvas ends the rubber-band selection; nodes keep
        /// whatever IsSelected state the last mouse move gave them.
        /// </summary>
        private void EditorCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ResetSelection();
        }

        /// <summary>
        /// Collapses the rectangle to zero size rather than hiding it, and clears the pressed flag
        /// so PreviewMouseMove stops updating the selection.
        /// </summary>
        private void ResetSelection() {
            this.CanvasIsPressed = false;
            this.SelectionRectangle.Width = 0;
            this.SelectionRectangle.Height = 0;
        }

        /// <summary>
        /// selection
        /// </summary>
        public bool CanvasIsPressed {
            get { return canvasIsPressed; }
            set { canvasIsPressed = value; }
        }

        /// <summary>
        /// selection
        /// </summary>
        public Rectangle SelectionRectangle {
            get { return selectionRectangle; }
            set { selectionRectangle = value; }
        }

        /// <summary>
        /// Starts a rubber-band selection at the current mouse position and clears IsSelected on
        /// every node that SourceNode enumerates, so each new press begins from an empty selection.
        /// </summary>
        private void EditorCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            CanvasIsPressed = true;
            this.pressedPoint = Mouse.GetPosition(this);

            // Reset all.
            foreach (GraphNode node in SourceNode){
               node.IsSelected = false;
            }

        }

        private void EditorCanvas_PreviewMouseMove(object sender, MouseEventArgs e) {
            
            // A release outside the canvas sends no MouseLeftButtonUp here, so a move with the
            // flag still set but the button up ends the selection at this point.
            if (CanvasIsPressed && Mouse.LeftButton != MouseButtonState.Pressed) {
                ResetSelection();
                return;
            }

            if (CanvasIsPressed) {

                Point p = Mouse.GetPosition(this);
                Vector vec = this.pressedPoint - p;

                // The rectangle's top-left corner takes the smaller coordinate on each axis and
                // its size the absolute difference, so dragging up or left also works. E.g. press
                // at (100,80) with the mouse at (40,120) gives left 40, top 80, width 60 and
                // height 40.
                double minX = (p.X < pressedPoint.X) ? p.X : pressedPoint.X;
                double minY = (p.Y < pressedPoint.Y) ? p.Y : pressedPoint.Y;

                SetLeft(this.SelectionRectangle, minX);
                SetTop(this.SelectionRectangle, minY);

                this.SelectionRectangle.Width = Math.Abs(vec.X);
                this.SelectionRectangle.Height = Math.Abs(vec.Y);

                // check selected rectangle for intersection with other nodes.
                

                double left = Canvas.GetLeft(this.SelectionRectangle);
                double top = Canvas.GetTop(this.SelectionRectangle);
                double width = this.SelectionRectangle.Width;
                double height = this.SelectionRectangle.Height;

                

                // The selection bounds are read back from the rectangle's attached Left and Top
                // values just written, so they are in canvas coordinates like the node bounds.
                Rect rec = new Rect(left, top, width, height);
                
                List<GraphNode> nodes = new List<GraphNode>();
                // Placeholders can never be selected by the rectangle. Each real node whose canvas
                // rectangle, built from its actual size, intersects the selection is collected.
                foreach (GraphNode node in SourceNode) {
                    if (!node.IsPlaceholder) {
                        Rect recNode = new Rect(Canvas.GetLeft(node), Canvas.GetTop(node), node.ActualWidth, node.ActualHeight);
                        if (rec.IntersectsWith(recNode)) {
                            nodes.Add(node);
                        }
                    }
                 }
                // This second pass sets the selection to exactly the collected set, so nodes that
                // fall out of the rectangle while dragging become unselected again.
                foreach (GraphNode node in SourceNode) {
                    if (nodes.Contains(node)) {
                        node.IsSelected = true;
                    } else {
                        node.IsSelected = false;
                    }
                }
            } 
        }

        /// <summary>
        /// Layout is rerun on every resize. The hint is centred horizontally using its measured
        /// width, and its top is 55 below the vertical middle plus the current graphHeight.
        /// </summary>
        private void EditorCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateTree();
            dropHelpText.SetValue(Canvas.TopProperty, ActualHeight / 2 + graphHeight + 55);
            dropHelpText.SetValue(Canvas.LeftProperty, ActualWidth / 2 - dropHelpText.DesiredSize.Width / 2);

        }
        private void EditorCanvas_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void EditorCanvas_Unloaded(object sender, RoutedEventArgs e){ }
        #endregion

        #region public properties
        /// <summary>
        /// Selection is tracked by the root node's tree, not by the canvas.
        /// </summary>
        public List<GraphNode> SelectedNodes {
            get { return SourceNode.SelectedNodes; }
        }

        public EditorCanvas Instance
        {
            get { return (EditorCanvas)this.GetValue(InstanceProperty); }
            set { this.SetValue(InstanceProperty, value); }
        }
        #endregion

        public void SupressAutomaticSelection() {
            SourceNode.SupressAutomaticSelection();
        }

        public GraphNode SourceNode
        {
            get
            {
                return (GraphNode)this.GetValue(SourceNodeProperty);
            }

            set
            {
                this.SetValue(SourceNodeProperty, value);
            }
        }

        /// <summary>
        /// Counts canvas children that are graph nodes but not PlaceholderNode instances. A canvas
        /// holding only placeholders, the hint and the selection rectangle is reported as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                var nodes = this.Children.OfType<GraphNode>().Where(node => !(node is PlaceholderNode)).ToList();
                return nodes.Count == 0;
            }
        }
        #region public static methods

        /// <summary>
        /// Reads the attached read-only flag; a null node reports false.
        /// </summary>
        public static bool GetIsSelectionActive(GraphNode node)
        {
            bool result = false;
            if (node != null)
            {
               result = (bool)node.GetValue(IsSelectionActiveProperty);
            }
            return result;
        }

        /// <summary>
        /// Writes through the private key, so only this class can change the flag; a null node is
        /// ignored.
        /// </summary>
        static void SetIsSelectionActive(GraphNode node, bool value)
        {
            if (node != null)
            {
               node.SetValue(IsSelectionActivePropertyKey, value);
            }
        }

        /// <summary>
        /// True only for a source configuration whose selected file is a directory. Monitor and
        /// image-sequence models, and sources without a selected file, give false.
        /// </summary>
        static bool IsConfigurtionAFolder (PluginConfigurationModel pluginConfigurationModel) {           
            return ( pluginConfigurationModel is SourcePluginConfigurationModel &&
                    (pluginConfigurationModel as SourcePluginConfigurationModel).SelectedFile != null &&
                     (pluginConfigurationModel as SourcePluginConfigurationModel).SelectedFile.UrlModel.FileType == UrlModel.FileTypes.Directory);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Shorthand used for placeholders: builds a DummyDataContext for the type, so the node
        /// gets the drop-zone tooltip, and adds the node to the canvas.
        /// </summary>
        public GraphNode CreateGraphNode(GraphNode.NodeTypes nodeType, bool isPlaceholder)
        {
            return CreateGraphNode(nodeType, isPlaceholder, new DummyDataContext(nodeType ));
        }

        /// <summary>
        /// The new node is dropped onto the current activeTarget, so callers set a target first;
        /// with none set, DropGraphNodeHelper searches from SourceNode.
        /// </summary>
        public void CreateAndDropGraphNode(GraphNode.NodeTypes nodeType, bool isPlaceholder, object dataContextObject)
        {
            GraphNode graphNode = CreateGraphNode(nodeType, isPlaceholder, dataContextObject);
            this.DropGraphNode(graphNode);
        }

        public GraphNode CreateGraphNode(GraphNode.NodeTypes nodeType, bool isPlaceholder, object dataContextObject)
        {
            return CreateGraphNode(nodeType, isPlaceholder, dataContextObject, true);
        }


        /// <summary>
        /// Builds a node of the given type, gives it a fixed width and height and then, from the
        /// runtime type of the data model, a view model as Content, a background brush and a
        /// tooltip. It optionally adds the node to Children, parks it at INITIAL_COORDINATE so the
        /// next layout pass places it without animation, and sets DataContext last.
        /// </summary>
        public GraphNode CreateGraphNode(GraphNode.NodeTypes nodeType, bool isPlaceholder, object dataContextObject, bool addToCanvas)
        {
            // Initialize object
            GraphNode newGraphNode = null;
            if (isPlaceholder)
            {
                newGraphNode = new PlaceholderNode();
            }
            else
            {
                newGraphNode = new GraphNode();
            }


            newGraphNode.EditorCanvas = this;
            newGraphNode.NodeType = nodeType;

            var label = new Label();
            // The label text capitalizes the first letter of the enum name, e.g. encoder becomes
            // Encoder, and destination is shown as Deployment.
            label.Content = nodeType.ToString().Substring(0, 1).ToUpper() + nodeType.ToString().Substring(1);
            if ((label.Content as string) == "Destination") {
                label.Content = "Deployment";
            }
            label.Foreground = Brushes.Gray;
            label.Margin = new Thickness(10);
            label.IsHitTestVisible = false;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Center;

            newGraphNode.Width = NODE_WIDTH;

            // The height must always be fixed for placeholders
            newGraphNode.Height = NODE_HEIGHT;

            // Placeholders take PLACEHOLDER_HEIGHT; both constants are 70, so this only changes
            // the result if they differ.
            if (isPlaceholder)
            {
                newGraphNode.Height = PLACEHOLDER_HEIGHT;
            }

                // The type checks run in order and stop at the first match, so a model type
                // derived from one tested earlier takes the earlier branch.
                if (dataContextObject is SourcePluginConfigurationModel) {

                    // A NaN height lets a source node grow with its content, such as a long file
                    // list, while MinHeight keeps it at least placeholder height.
                    newGraphNode.Height = Double.NaN;

                    newGraphNode.MinHeight = PLACEHOLDER_HEIGHT;

                    newGraphNode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#36C"));
                    newGraphNode.Content = new SourceNodeViewModel((SourcePluginConfigurationModel)dataContextObject);
                    newGraphNode.ToolTip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.SourceDropzone");

                    if ((newGraphNode.Content as SourceNodeViewModel).SourcePluginConfigurationModel.FileList.Count > 0) {
                    }
                } else if (dataContextObject is MonitorPluginConfigurationModel) {
                    newGraphNode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#36C"));
                    newGraphNode.Content = new MonitorNodeViewModel((MonitorPluginConfigurationModel)dataContextObject);
                    newGraphNode.ToolTip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.SourceDropzone");
                } else if (dataContextObject is EncoderPluginConfigurationModel) {                    
                    newGraphNode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666"));

                    newGraphNode.Content = new EncoderNodeViewModel((EncoderPluginConfigurationModel)dataContextObject);
                    newGraphNode.ToolTip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.EncoderDropzone");
                } else if (dataContextObject is DestinationPluginConfigurationModel) {
                    newGraphNode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BB0")); 

                    newGraphNode.Content = new DestinationNodeViewModel((DestinationPluginConfigurationModel)dataContextObject);
                    newGraphNode.ToolTip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.DeploymentDropzone");
                } 
                else if (dataContextObject is ImageSequenceSourcePluginConfigurationModel ) {

                    newGraphNode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#36C"));
                    newGraphNode.Content = new ImageSequenceNodeViewModel((ImageSequenceSourcePluginConfigurationModel)dataContextObject);
                    newGraphNode.ToolTip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.SourceDropzone");
                 } else if (dataContextObject is DummyDataContext) {
                     newGraphNode.ToolTip = (dataContextObject as DummyDataContext).ToolTip;
                 }
           
            // CFD-1731

            newGraphNode.IsPlaceholder = isPlaceholder;

            // Passing false keeps the node off the visual tree, which CreateGraphCopy uses for
            // undo snapshots held only in memory.
            if (addToCanvas)
            {
                this.Children.Add(newGraphNode);
            }
            
            // Position the graph outside of wiev
            newGraphNode.SetPosition(INITIAL_COORDINATE, INITIAL_COORDINATE);

            newGraphNode.DataContext = dataContextObject;

            return newGraphNode;
        }

        /// <summary>
        /// A node whose Data lists several configurations acts only as a carrier. The entries are
        /// sorted by plugin type, and one node is created and dropped per entry against a target
        /// chosen by kind; the carrier is then flagged as removing. A node with null Data or a
        /// single entry goes straight to DropGraphNodeHelper.
        /// </summary>
        public void DropGraphNode(GraphNode graphNode)
            {
            // Data is cast with as, so a non-null value that is not a
            // List<PluginConfigurationModel> fails at Count with a NullReferenceException.
            if (graphNode.Data != null && (graphNode.Data as List<PluginConfigurationModel>).Count > 1) {
                (graphNode.Data as List<PluginConfigurationModel>).Sort(delegate(PluginConfigurationModel p1, PluginConfigurationModel p2) {
                    // Sorting by the PluginType enum value drops entries of the same kind
                    // together, in the enum's order.
                    return p1.PluginType.CompareTo(p2.PluginType);
                });

                foreach (PluginConfigurationModel p in (graphNode.Data as List<PluginConfigurationModel>)) {
    
                    GraphNode destination = null;
                    GraphNode.NodeTypes nodeType = GraphNode.NodeTypes.undefined;

                    //Intelligently drop each entry in data list into nodes
                    if (p is SourcePluginConfigurationModel || p is MonitorPluginConfigurationModel) {

                        // A folder source gets no preset target, so the target search is left to
                        // DropGraphNodeHelper; other sources target the root node.
                        if (IsConfigurtionAFolder(p)) {
                            destination = null;
                        } else {
                            destination = SourceNode;
                        }

                        nodeType = GraphNode.NodeTypes.source;
                    } else if (p is ImageSequenceSourcePluginConfigurationModel) {
                        destination = SourceNode;
                        nodeType = GraphNode.NodeTypes.source;
                    } else if (p is EncoderPluginConfigurationModel) {
                        // Encoders target the root's last child. After an earlier drop, UpdateTree
                        // has made that the trailing placeholder branch.
                        destination = SourceNode.Children.Last();
                        nodeType = GraphNode.NodeTypes.encoder;
                    } else if (p is DestinationPluginConfigurationModel) {
                        // Destinations target the last child of the root's last child, which is
                        // the trailing placeholder deployment of the last branch.
                        destination = (SourceNode.Children.Last().Children.Last());                        
                        nodeType = GraphNode.NodeTypes.destination;
                    }
                    
                    // Destinations are created and dropped through the canvas held by
                    // InspectorManager, against whatever target is active there, rather than
                    // through the local target and create path.
                    if (nodeType == GraphNode.NodeTypes.destination && (graphNode.Data as List<PluginConfigurationModel>).Count > 1) {
                        InspectorManager.Instance.DesignerCanvas.CreateAndDropGraphNode(GraphNode.NodeTypes.destination, false, (object)p);
                    } else {
                        if (destination != null)
                            SetActiveTarget(destination);


                        GraphNode newNode = CreateGraphNode(nodeType, false, p);
                        
                        DropGraphNodeHelper(newNode);
                    }
                }

                // The carrier node has no place in the tree; once all entries are dropped it is
                // only flagged as removing, and the method returns before the single-node path.
                RemoveGraphNode(graphNode, false);
                return;
            }            
            DropGraphNodeHelper(graphNode);
        }

        /// <summary>
        /// Commits one node. A submission file rebuilds the whole graph, a monitor aimed outside
        /// the source column is rejected, a folder source becomes a monitor or a destination,
        /// unsupported plugin kinds show a warning, and anything else replaces the active target.
        /// The wait cursor is shown for the whole call and restored in finally.
        /// </summary>
        private void DropGraphNodeHelper(GraphNode graphNode) {
            if (graphNode == null)
                return;

            // Without a preset target, the nearest compatible node under SourceNode becomes the
            // target.
            if (activeTarget == null) {
                SetTargetNode(graphNode, SourceNode);
            }

            MainApplicationWindowViewModel.Instance.ShowWaitCursor();

            try {
                // A source whose first file path contains .episubmission is never added as a node.
                // The submission is loaded into Properties, the node is hidden and flagged as
                // removing, NodeHelper rebuilds the graph from it, and the view model then
                // refreshes its visible controls. The image-sequence branch below repeats this.
                if (graphNode.DataContext is SourcePluginConfigurationModel && (graphNode.DataContext as SourcePluginConfigurationModel).FileList.Count > 0 && (graphNode.DataContext as SourcePluginConfigurationModel).FileList[0].UrlModel.Url.Contains(".episubmission")) {
                    Properties p;
                    AppHelperDataProvider.Instance.LoadSubmission((graphNode.DataContext as SourcePluginConfigurationModel).FileList[0].UrlModel.Url, out p);
                    graphNode.Visibility = System.Windows.Visibility.Collapsed;
                    RemoveGraphNode(graphNode, false);
                    NodeHelper.BuildGraphFromSubmission(this, p);
                    (DataContext as WorkflowEditorViewModel).UpdateVisibleControlValues(p);
                } else if (graphNode.DataContext is ImageSequenceSourcePluginConfigurationModel && (graphNode.DataContext as ImageSequenceSourcePluginConfigurationModel).FileList.Count > 0 && (graphNode.DataContext as ImageSequenceSourcePluginConfigurationModel).FileList[0].UrlModel.Url.Contains(".episubmission")) {
                    Properties p;
                    AppHelperDataProvider.Instance.LoadSubmission((graphNode.DataContext as ImageSequenceSourcePluginConfigurationModel).FileList[0].UrlModel.Url, out p);
                    graphNode.Visibility = System.Windows.Visibility.Collapsed;
                    RemoveGraphNode(graphNode, false);
                    NodeHelper.BuildGraphFromSubmission(this, p);
                    (DataContext as WorkflowEditorViewModel).UpdateVisibleControlValues(p);
                } else if (graphNode.DataContext is MonitorPluginConfigurationModel && activeTarget.NodeType != GraphNode.NodeTypes.source) {
                    // Workaround to make sure that a monitor folder must be dropped on the source container
                    UpdateTree();
                    // Nothing is placed: the target, command state and selection are reset and the
                    // method returns before the shared tail below. The node, its flags and its
                    // place in Children are left as they were.
                    ResetActiveTarget();
                    CommandManager.InvalidateRequerySuggested();
                    SourceNode.ResetSelected();
                    graphNode.SelectAfterAnimation = true;
                    return;
                } else {
                    // Source-typed nodes with a file, monitor or image-sequence model take the
                    // folder-aware path. Other combinations go to the plugin-kind checks in the
                    // outer else.
                    if (graphNode.NodeType == GraphNode.NodeTypes.source &&
                        (graphNode.DataContext is SourcePluginConfigurationModel ||
                         graphNode.DataContext is MonitorPluginConfigurationModel ||
                         graphNode.DataContext is ImageSequenceSourcePluginConfigurationModel)) {
                         
                            // A dropped directory becomes a monitor when the active target is in
                            // the source column, and a destination otherwise. Plain files set
                            // neither flag.
                            bool handleSourceFolder = false;
                            bool handleDestinationFolder = false;

                            UrlViewModel droppedFile = null;

                            if (graphNode.DataContext is SourcePluginConfigurationModel)
                                droppedFile = (graphNode.DataContext as SourcePluginConfigurationModel).SelectedFile;
                            else if (graphNode.DataContext is ImageSequenceSourcePluginConfigurationModel)
                                droppedFile = (graphNode.DataContext as ImageSequenceSourcePluginConfigurationModel).SelectedFile;

                            if (graphNode.DataContext is SourcePluginConfigurationModel || graphNode.DataContext is ImageSequenceSourcePluginConfigurationModel) {
                                if (droppedFile != null &&
                                    droppedFile.UrlModel.FileType == UrlModel.FileTypes.Directory) {

                                        if (activeTarget.NodeType == GraphNode.NodeTypes.source) {
                                            handleSourceFolder = true;
                                        } else {
                                            handleDestinationFolder = true;
                                        }
                                }
                            }

                            // The node is converted in place: its DataContext and Content become a
                            // monitor built for the folder URL, the height is fixed at
                            // NODE_HEIGHT, and the monitor's url option is set. For ftp URLs the
                            // SSL mode is copied into the monitor too.
                            if (handleSourceFolder) {
                                UrlModel usel = droppedFile.UrlModel;
                                MonitorPluginConfigurationModel monitor = AppHelperDataProvider.Instance.GetMonitorFromUrl(usel.Url);

                                graphNode.DataContext = monitor;
                                graphNode.Content = new MonitorNodeViewModel(monitor);
                                graphNode.Height = NODE_HEIGHT;

                                ((Configuration)(graphNode.DataContext as MonitorPluginConfigurationModel).Configuration).GetOptionById("manager-configuration{url}").SetValue(usel.Url);

                                //FTP Settings
                                if (UrlModel.UrlScheme(usel.Url) == "ftp")
                                    ((Configuration)(graphNode.DataContext as MonitorPluginConfigurationModel).Configuration).GetOptionById("plugin-configuration{ftp-ssl-mode}").SetValue(usel.SslMode);


                            } else if (handleDestinationFolder) {
                                // The dropped node is flagged as removing and a new destination
                                // node is created for the folder URL. The local variable now
                                // refers to that node, so the Replace and every step that follows
                                // act on it.
                                DestinationPluginConfigurationModel destination = AppHelperDataProvider.Instance.GetDestinationFromUrl(droppedFile.UrlModel.Url);
                                RemoveGraphNode(graphNode, false);
                                graphNode = CreateGraphNode(GraphNode.NodeTypes.destination, false);
                                graphNode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BB0"));
                                graphNode.Content = new DestinationNodeViewModel(destination);
                                graphNode.DataContext = destination;

                                ((Configuration)(graphNode.DataContext as DestinationPluginConfigurationModel).Configuration).GetOptionById("ftp-ssl-mode").SetValue(droppedFile.UrlModel.SslMode);
                            } else {
                                // CFD-5524
                                // Drop a list to the workflow
                                if (SourceNode.DataContext is SourcePluginConfigurationModel && graphNode.DataContext is SourcePluginConfigurationModel) {
                                    // When a file source replaces a root that is also a file
                                    // source, the root's files are appended to the dropped model,
                                    // so dropping more files grows the list rather than replacing
                                    // it. The image-sequence check below does the same.
                                    foreach (UrlViewModel file in (SourceNode.DataContext as SourcePluginConfigurationModel).FileList) {
                                        (graphNode.DataContext as SourcePluginConfigurationModel).FileList.Add(file);
                                    }
                                }

                                if (SourceNode.DataContext is ImageSequenceSourcePluginConfigurationModel && graphNode.DataContext is ImageSequenceSourcePluginConfigurationModel) {
                                    foreach (UrlViewModel file in (SourceNode.DataContext as ImageSequenceSourcePluginConfigurationModel).FileList) {
                                        (graphNode.DataContext as ImageSequenceSourcePluginConfigurationModel).FileList.Add(file);
                                    }
                                }

                            }

                            // Replace reports whether the target was swapped for the dropped node.
                            // If it was, the old target is flagged as removing; if not, the
                            // dropped node is.
                            bool hasReplaced = activeTarget.Replace(graphNode);
                            graphNode.DragHasStarted = false;

                            if (hasReplaced) {
                                RemoveGraphNode(activeTarget, false);
                            } else {
                                RemoveGraphNode(graphNode, false);
                            }

                    } else {

                        // EDL sources, mail, execute and MBR encoder configurations are refused.
                        // The node is hidden, flagged as removing and set to undefined, and a
                        // localized warning is shown; the undefined type keeps it from becoming
                        // the root below.
                        if ( graphNode.DataContext is EdlSourcePluginConfigurationModel ) {
                            graphNode.Visibility = Visibility.Collapsed;
                            RemoveGraphNode(graphNode, false);
                            graphNode.NodeType = GraphNode.NodeTypes.undefined;
                            MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadSourceConfigurationErrorEDL"), TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadErrorCaption"), MessageBoxButton.OK, MessageBoxImage.Warning);


                        } else if ( graphNode.DataContext is MailPluginConfigurationModel) {
                            graphNode.Visibility = Visibility.Collapsed;
                            RemoveGraphNode(graphNode, false);
                            graphNode.NodeType = GraphNode.NodeTypes.undefined;
                            MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadTaskConfigurationErrorMail"), TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadErrorCaption"), MessageBoxButton.OK, MessageBoxImage.Warning);

                        }else if (graphNode.DataContext is ExecutePluginConfigurationModel) {
                            graphNode.Visibility = Visibility.Collapsed;
                            RemoveGraphNode(graphNode, false);
                            graphNode.NodeType = GraphNode.NodeTypes.undefined;
                            MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadTaskConfigurationErrorExecute"), TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadErrorCaption"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        }else if (graphNode.DataContext is MBREncoderPluginConfigurationModel) {
                            graphNode.Visibility = Visibility.Collapsed;
                            RemoveGraphNode(graphNode, false);
                            graphNode.NodeType = GraphNode.NodeTypes.undefined;
                            MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadTaskConfigurationErrorMBR"), TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadErrorCaption"), MessageBoxButton.OK, MessageBoxImage.Warning);

                        } else {

                            // Non-source nodes, or source-typed nodes with other models, replace
                            // the target directly, with the same rule for which node is flagged as
                            // removing.
                            bool hasReplaced = activeTarget.Replace(graphNode);
                            graphNode.DragHasStarted = false;

                            if (hasReplaced) {
                                RemoveGraphNode(activeTarget, false);
                            } else {
                                RemoveGraphNode(graphNode, false);
                            }
                        }
                    }


                    // A source that took the root's place becomes the new root. After the
                    // destination-folder branch, graphNode is the newly created destination, so
                    // that case is skipped.
                    if (graphNode.NodeType == GraphNode.NodeTypes.source) {
                        SourceNode = graphNode;
                    }


                    // Shared tail for every outcome that does not return early: relayout, clear
                    // target highlights, let commands re-query CanExecute, clear the selection,
                    // and have the dropped node select itself once its animation ends.
                    UpdateTree();
                    
                    ResetActiveTarget();
                    CommandManager.InvalidateRequerySuggested();

                    SourceNode.ResetSelected();
                    graphNode.SelectAfterAnimation = true;
                }
            } catch (Exception ex) {
                throw ex;
            } finally {
                // Runs on every exit path, including the early return and any rethrown exception.
                MainApplicationWindowViewModel.Instance.RestoreCursor();
            }
        }

        /// <summary>
        /// True only when the node and every descendant are placeholders; the recursion stops at
        /// the first real node. E.g. a placeholder encoder with a real deployment child gives
        /// false.
        /// </summary>
        public bool IsPlaceholderBranch(GraphNode graphNode)
        {
            // Verify that the node is placeholder
            if (!graphNode.IsPlaceholder)
            {
                return false;
            }

            // Recursive check all children
            foreach (GraphNode child in graphNode.Children)
            {
                if (!this.IsPlaceholderBranch(child))
                {
                    return false;
                }
            }            

            // If all children are placeholders return true
            return true;
        }

        /// <summary>
        /// Layout free graph node
        /// </summary>
        /// <param name="graphNode"></param>
        /// <param name="leftPos"></param>
        /// <param name="topPos"></param>
        public void LayoutFreeGraphNode(GraphNode graphNode, double leftPos, double topPos)
        {
            // Passes false as the final SetPosition flag, the same value LayoutBranch uses for
            // nodes still at INITIAL_COORDINATE.
            graphNode.SetPosition(leftPos, topPos, false);
        }

        /// <summary>
        /// Marks the node through IsRemoving, and with doRemoveChildren marks its whole subtree.
        /// This method does not itself detach the node from its parent or from Children.
        /// </summary>
        public void RemoveGraphNode(GraphNode graphNode, bool doRemoveChildren)
        {
            // Flag removing
            graphNode.IsRemoving = true;

            if (doRemoveChildren)
            {
                // Recursive traverse tree to find removing node
                foreach (GraphNode child in graphNode.Children)
                {
                    this.RemoveGraphNode(child, true);
                }
            }
        }

        /// <summary>
        /// Primitive measure distance algorithm
        /// sets best target fit
        /// </summary>
        /// <param name="graphNode"></param>
        public void CalculateAndSetActiveTarget( GraphNode graphNode )
        {
            // Resetting the best distance first makes the search independent of earlier ones, so
            // the closest node in the current tree always wins.
            targetDistance = Double.MaxValue;

            // Determine if we are close to anything
            this.SetTargetNode(graphNode, this.SourceNode);
        }

        /// <summary>
        /// Sets the column offsets, builds the initial placeholder chain of source, encoder and
        /// deployment, styles and centres the hint, lays out, and records the first undo snapshot.
        /// The column lefts 10, 175 and 340 are 165 apart, which is 25 more than NODE_WIDTH.
        /// </summary>
        public void SetupDesigner()
        {
            this.columnPositions.Clear();
            this.columnPositions.Add(GraphNode.NodeTypes.source, 10);
            this.columnPositions.Add(GraphNode.NodeTypes.encoder, 175);
            this.columnPositions.Add(GraphNode.NodeTypes.destination, 340);

            // Initialize graph
            this.SourceNode = CreateGraphNode(GraphNode.NodeTypes.source, true);
            GraphNode encoder = CreateGraphNode(GraphNode.NodeTypes.encoder, true);
            GraphNode mastering = CreateGraphNode(GraphNode.NodeTypes.destination, true);

            this.SourceNode.AddChild(encoder);
            encoder.AddChild(mastering);

            this.dropHelpText.FontSize = 18;
            this.dropHelpText.Foreground = Brushes.LightGray;

            this.dropHelpText.Text = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Editor.DropHelpText");
            // Measuring with unbounded size makes DesiredSize.Width valid for centring before any
            // layout pass has run.
            this.dropHelpText.Measure(new Size(Double.MaxValue, Double.MaxValue));
            this.dropHelpText.SetValue(Canvas.TopProperty, ActualHeight / 2 + graphHeight + 55);
            this.dropHelpText.SetValue(Canvas.LeftProperty, ActualWidth / 2 - dropHelpText.DesiredSize.Width / 2);


            this.UpdateTree();

            // The empty placeholder graph becomes the first entry in the undo list, so Undo can go
            // back to it.
            RegisterUndo();
            
        }
        /// <summary>
        /// Removed graphnode and replaces it with placeholder, stores a copy
        /// </summary>
        /// <param name="graphNode"></param>
        public void RemoveAndReplaceWithPlaceholder(GraphNode graphNode)
        {
            // Create placeholder object
            this.ReplaceWithPlaceholder(graphNode);

            // Remove object from view
            // Object must remain in memory for reference copy
            this.RemoveGraphNode(graphNode, false);            
        }

        /// <summary>
        /// Creates a placeholder of the same type, swaps it into the node's place in the tree, and
        /// gives it the old canvas position so it does not start off-view. When the old node was
        /// the root, the placeholder becomes the root.
        /// </summary>
        private void ReplaceWithPlaceholder(GraphNode graphNode)
        {
            // Create placeholder of the same type
            GraphNode newGraphNode = CreateGraphNode(graphNode.NodeType, true);

            // Replace existing node with placeholder node
            graphNode.Replace(newGraphNode);

            newGraphNode.SetPosition(Canvas.GetLeft(graphNode), Canvas.GetTop(graphNode));
            // Check root
            if (graphNode.Equals(SourceNode))
            {
                SourceNode = newGraphNode;
            }
        }

        /// <summary>
        /// Clears all nodes in the graph structure
        /// replaces each node with a placeholder node
        /// </summary>
        public void RemoveAll()
        {
            // RemoveRecursion handles children before their parent, so each node is replaced only
            // after its whole subtree is already placeholders.
            this.RemoveRecursion(this.SourceNode);
            this.UpdateTree();
        }

        /// <summary>
        /// Recurse down and remove children and parents nodes
        /// </summary>
        /// <param name="graphNode"></param>
        private void RemoveRecursion(GraphNode graphNode)
        {
            // Call remove recursive for all childrens children
            foreach (GraphNode child in graphNode.Children.ToArray())
            {
                // ToArray copies the children first, so the loop is unaffected when the
                // replacement below changes the Children list.
                this.RemoveRecursion(child);                        
            }
            
            // Remove node and set to placeholder
            this.RemoveAndReplaceWithPlaceholder(graphNode);            
        }

        /// <summary>
        /// Copies Children into an array before removing graph nodes and connections, because
        /// removing from the live UIElementCollection while enumerating it would throw.
        /// </summary>
        private void RemoveAllNodes()
        {
            UIElement[] graphElements = new UIElement[this.Children.Count];
            this.Children.CopyTo(graphElements, 0);

            foreach (UIElement element in graphElements)
            {
                if (element is GraphNode || element is Connection)
                {
                    this.Children.Remove(element);
                }
            }
        }

        public GraphNode CreateNodeCopy(GraphNode graphNode)
        {
            return this.CreateNodeCopy(graphNode, true);
        }

        /// <summary>
        /// Copies the configuration with CreateCopy and builds a node of the same type and
        /// placeholder state. Nodes whose context is not a PluginConfigurationModel, such as
        /// placeholders with dummy data, get a null context. Children are not copied here;
        /// CreateGraphCopy recurses for them.
        /// </summary>
        public GraphNode CreateNodeCopy(GraphNode graphNode, bool addToCanvas)
        {
            PluginConfigurationModel pluginConfigurationModel = null;
            if (graphNode.DataContext is PluginConfigurationModel)
            {
                pluginConfigurationModel = (graphNode.DataContext as PluginConfigurationModel).CreateCopy();
            }

            GraphNode newGraphNode = this.CreateGraphNode(graphNode.NodeType, graphNode.IsPlaceholder, pluginConfigurationModel, addToCanvas);
            newGraphNode.IsMinimizedPlaceholder = graphNode.IsMinimizedPlaceholder;
            return newGraphNode;
        }
        #endregion

        #region undo / redo
        /// <summary>
        /// Snapshots of the tree from oldest to newest. currentUndoObject points at the snapshot
        /// matching the state the pointer represents, and LinkedList.Find locates it by equality.
        /// </summary>
        LinkedList undoList = new LinkedList();
        GraphNode currentUndoObject;

        public LinkedList<GraphNode> UndoList {
            get { return undoList; }
            set { undoList = value; }
        }

        /// <summary>
        /// Undo is possible only when the current snapshot is found in the list and has an earlier
        /// entry.
        /// </summary>
        public bool CanUndo() {

            var element = UndoList.Find(currentUndoObject);
   
            if (element != null && element.Previous != null) {
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// When the current snapshot is the newest, the live tree is first appended so Redo can
        /// return to it. The graph is then rebuilt from a copy of the current snapshot and the
        /// pointer moves back one. E.g. list [A,B] with the pointer at B and live state L: the list
        /// becomes [A,B,L], the graph is rebuilt from B, and the pointer moves to A.
        /// </summary>
        public void Undo() {
            var element = UndoList.Find(currentUndoObject);

            if (element != null && element.Previous != null) { 
                if (element.Next == null) {
                    // store changes, if any
                    UndoList.AddLast(CreateGraphCopy(SourceNode));
                }

                this.ReplaceGraph(CreateGraphCopy(currentUndoObject));
                currentUndoObject = element.Previous.Value;
                
            }
        }

        /// <summary>
        /// Redo is offered when one later entry exists, but Redo itself acts only when two exist.
        /// </summary>
        public bool CanRedo() {
            var element = UndoList.Find(currentUndoObject);

            if (element != null && element.Next != null) {
                return true;
            }            
            return false;
        }

        /// <summary>
        /// Rebuilds from the snapshot two steps ahead and leaves the pointer one step ahead,
        /// matching Undo's convention. E.g. [A,B,L] with the pointer at A rebuilds from L and moves
        /// the pointer to B.
        /// </summary>
        public void Redo() {
           
            var element = UndoList.Find(currentUndoObject);

            if (element != null && element.Next != null && element.Next.Next != null) {
                currentUndoObject = element.Next.Next.Value;
                this.ReplaceGraph(CreateGraphCopy(currentUndoObject));

                // move index
                currentUndoObject = element.Next.Value;
            }
        }

        /// <summary>
        /// Drops every snapshot after the current one, so redo history is lost, then appends a copy
        /// of the live tree and makes it current. If copying throws, the error is logged and the
        /// pointer stays on the previous snapshot, with the list already cut.
        /// </summary>
        public void RegisterUndo() {
            GraphNode currentGraphNode = SourceNode;

            // Check if a change has been registered before
            if (currentUndoObject != null) {
                // Get node in list
                var element = UndoList.Find(currentUndoObject);
                // remove rest of list
                while (element != null && element.Next != null) {
                     UndoList.Remove(element.Next);
                }
            }

            
            try {
                currentUndoObject = CreateGraphCopy(currentGraphNode);
                UndoList.AddLast(currentUndoObject);
            } catch (Exception er) {
                Logger.Log(Logger.LogLevel.ERROR, this, "Register undo failed: " + er);
            }
            
        }

        /// <summary>
        /// Deep-copies nodes depth-first without adding them to the canvas, so snapshots stay
        /// outside the visual tree and do not change when the live nodes change.
        /// </summary>
        public GraphNode CreateGraphCopy(GraphNode rootNode) {
            GraphNode rootCopy = this.CreateNodeCopy(rootNode, false);

            foreach (GraphNode child in rootNode.Children) {
                rootCopy.AddChild(this.CreateGraphCopy(child));
            }

            return rootCopy;
        }

        /// <summary>
        /// Turns the live tree into placeholders, then drops the snapshot's nodes onto them,
        /// starting from the current root.
        /// </summary>
        public void ReplaceGraph(GraphNode sourceNode)
        {
            // Remove all nodes
            this.RemoveAll();
            // Add all new nodes
            this.AddToCanvas(sourceNode, SourceNode);

            this.UpdateTree();
        }

        /// <summary>
        /// Detaches the snapshot node's children first, so DropGraphNode sees a node with no
        /// children. A real node is dropped onto target, and each saved child is then added
        /// recursively onto the last child of whichever node now stands at that position. A
        /// placeholder is not dropped; its children go under the target's last child instead.
        /// </summary>
        private void AddToCanvas(GraphNode graphNode, GraphNode target)
        {
            GraphNode[] children = graphNode.Children.ToArray();
            foreach(GraphNode child in children)
            {
                graphNode.RemoveChild(child);
            }

            GraphNode currentTarget = target;
            // Ignore placeholders
            if (!graphNode.IsPlaceholder)
            {
                // Setting the target explicitly makes DropGraphNodeHelper skip its distance
                // search.
                SetActiveTarget(target);
                
                // Add to canvas
                this.Children.Add(graphNode);
                // Drop node
                this.DropGraphNode(graphNode);
                // Later children attach under the dropped node, whose last child after the drop is
                // the trailing placeholder that UpdateTree appended.
                currentTarget = graphNode;
            }

            int index = 0;
            foreach (GraphNode child in children)
            {
                this.AddToCanvas(child, currentTarget.Children.Last());
                index++;
            }
        }

        /// <summary>
        /// For a node already in the tree, a Ctrl-drag leaves a copy in its place while the
        /// original is dragged, and a plain drag leaves a placeholder of the same type. The nearest
        /// target is then computed, and at Loaded priority the dragged node's z-index is raised
        /// above every other node.
        /// </summary>
        public void StartDragGraphNode(GraphNode graphNode)
        {
            if (graphNode.IsInTree)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    // The copy takes over the node's canvas position and, when the node is a
                    // source, the root role.
                    GraphNode copyNode = this.CreateNodeCopy(graphNode);
                    graphNode.Replace(copyNode);
                    copyNode.SetPosition(Canvas.GetLeft(graphNode), Canvas.GetTop(graphNode));

                    if (graphNode.NodeType == GraphNode.NodeTypes.source)
                    {
                        SourceNode = copyNode;
                    }
                }
                else
                {

                    // Create placeholder object
                        this.ReplaceWithPlaceholder(graphNode);
                }
                graphNode.IsSelected = false;
                
                UpdateTree();
            }

            CalculateAndSetActiveTarget(graphNode);

            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(delegate
            {
                foreach (UIElement element in this.Children)
                {
                    if (element != graphNode && element is GraphNode)
                    {
                        element.SetValue(Canvas.ZIndexProperty, 0);    
                    }
                }
                graphNode.SetValue(Canvas.ZIndexProperty, 1);
            }));
        }

        /// <summary>
        /// Turns hit testing on or off for real nodes, recursively; placeholders keep their
        /// setting.
        /// </summary>
        private void ChangeHitTestInGraph(GraphNode graphNode, bool doEnable)
        {
            if (!graphNode.IsPlaceholder)
            {
                graphNode.IsHitTestVisible = doEnable;
            }

            foreach (GraphNode child in graphNode.Children)
            {
                this.ChangeHitTestInGraph(child, doEnable);
            }
        }

        /// <summary>
        /// Create Configuration for each of the urls in the URL List
        /// </summary>
        /// <param name="urls"></param>
        /// <returns></returns>
        public List<PluginConfigurationModel> CreateConfigurationFromUrlList(List<UrlModel> urls)
        {
            // The folder model from the private overload is discarded here.
            PluginConfigurationModel tmp = null;
            return CreateConfigurationFromUrlList(urls, out tmp);
        }

        /// <summary>
        /// Create Configuration for each of the urls in the URL List. If dragfolder is set then it will contain a whole pre-constructed IRP model for handling a folder drop.
        /// </summary>
        /// <param name="urls"></param>
        /// <param name="dragFolder"></param>
        /// <returns></returns>
        private List<PluginConfigurationModel> CreateConfigurationFromUrlList(List<UrlModel> urls, out PluginConfigurationModel dragFolder) {
            // Turns URLs into models. Each directory yields its own folder source from the bundled
            // template; task, setting and source files are loaded as configurations; image files
            // are gathered into one image-sequence source and all other files into one file
            // source. dragFolder ends as the last folder model, or else the first model in the
            // result.
            SourcePluginConfigurationModel p = null;
            ImageSequenceSourcePluginConfigurationModel pIseq = null;

            List<PluginConfigurationModel> ret = new List<PluginConfigurationModel>();
            PluginConfigurationModel pluginConfigurationModel = null;

            dragFolder = null;

            
            foreach (UrlModel usel in urls) {
                pluginConfigurationModel = null;
                if (usel.FileType == UrlModel.FileTypes.Directory) {
                    // The template path is built next to the executing assembly's location. The
                    // template's file list is cleared and the directory becomes the selected file,
                    // which IsConfigurtionAFolder later recognizes.
                    pluginConfigurationModel = AppHelperDataProvider.Instance.GetFileSourceFromUrl(UrlModel.FileUrlFromPath(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar + @"Resources\templates\tasks\sources\File List.epitask"));
                    
                    //Add the only hardcoded part of a folder...
                    (pluginConfigurationModel as SourcePluginConfigurationModel).FileList.Clear();
                    (pluginConfigurationModel as SourcePluginConfigurationModel).SelectedFile = new UrlViewModel(usel);
                    dragFolder = pluginConfigurationModel;

                    ret.Add(pluginConfigurationModel);
                } else if (usel.Url.ToLower().EndsWith(".epitask") || usel.Url.ToLower().EndsWith(".setting") || usel.Url.ToLower().EndsWith(".episource")) {
                    // This extension check lowercases the URL first, unlike the image check below.
                    pluginConfigurationModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(usel);
                    ret.Add(pluginConfigurationModel);
                } else {
                    
                    bool isImageSequence = false;                    
                    
                    // Suffixes are matched exactly as written, e.g. frame0001.dpx counts as an
                    // image but FRAME0001.DPX goes to the file source.
                    isImageSequence = 
                        usel.Url.EndsWith(".tga")
                        || usel.Url.EndsWith(".dpx")
                        || usel.Url.EndsWith(".tif")
                        || usel.Url.EndsWith(".tiff")
                        || usel.Url.EndsWith(".jpeg")
                        || usel.Url.EndsWith(".jpg")
                    ;
                    
                    if (isImageSequence) {
                        // The first image file creates the sequence model from its own URL and
                        // adds it to the result; later images are only appended. E.g. a.jpg,
                        // b.mov, c.jpg gives [image sequence {a, c}, file source {b}].
                        if (pIseq == null) {
                            pIseq = AppHelperDataProvider.Instance.GetIseqSourceFromUrl(usel.Url);
                            pIseq.FileList.Clear();
                            ret.Add(pIseq);
                        }

                        pIseq.FileList.Add(new UrlViewModel() { UrlModel = usel });
                    } else {
                        if (p == null) {
                            p = AppHelperDataProvider.Instance.GetFileSourceFromUrl(usel.Url);
                            p.FileList.Clear();
                            ret.Add(p);
                        }

                        p.FileList.Add(new UrlViewModel() { UrlModel = usel });
                    }
                }
            }

            // With no folder, the first model stands for the drag. An empty URL list leaves ret
            // empty, so ret[0] throws ArgumentOutOfRangeException.
            if (dragFolder == null)
                dragFolder = ret[0];
            return ret;
        }

        /// <summary>
        /// Turns hit testing off on real nodes and converts shell file drops or file browser items
        /// into UrlModels. It builds configurations and a hidden dragged node that carries all of
        /// them in Data, then starts the drag as for an internal node. Any other data format
        /// returns early, with hit testing still off.
        /// </summary>
        private void EditorCanvas_DragEnter(object sender, DragEventArgs e)
        {
            this.ChangeHitTestInGraph(this.SourceNode, false);
            
            List<UrlModel> urls = new List<UrlModel>();

            Logger.DebugLog("dragenter");

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Array a = (Array)e.Data.GetData(DataFormats.FileDrop);
                foreach (string s in a)
                {
                    UrlModel usel = new UrlModel();
                    usel.LocalPath = s;
                    // Local paths without a known type are classified by asking the file system
                    // whether they are folders.
                    if (usel.FileType == UrlModel.FileTypes.Unknown)
                    {
                        usel.FileType = FileUtilities.Instance.IsFolder(usel.LocalPath) ? UrlModel.FileTypes.Directory : UrlModel.FileTypes.File;
                    }

                    urls.Add(usel);
                }
            }
            else if (e.Data.GetDataPresent(typeof(FileBrowserItemCollection)))
            {
                FileBrowserItemCollection a = (FileBrowserItemCollection)e.Data.GetData(typeof(FileBrowserItemCollection));
                foreach (UrlModel usel in a.Items)
                {
                    if (usel.FileType == UrlModel.FileTypes.Unknown)
                    {
                        // File browser items without a type are classified by extension: an empty
                        // extension counts as a directory, so a file without one is treated as a
                        // folder.
                        usel.FileType = System.IO.Path.GetExtension(usel.Url) == string.Empty ? UrlModel.FileTypes.Directory : UrlModel.FileTypes.File;
                    }

                    urls.Add(usel);
                }
            }
            else
            {
                return;
            }

            PluginConfigurationModel dragFolder = null;
            List<PluginConfigurationModel> plugins = CreateConfigurationFromUrlList(urls, out dragFolder);

            // The node's type and view come from dragFolder; HasFolder lets SetTargetNode also
            // offer destination nodes as targets.
            draggedNode = this.CreateNodeFromPluginConfiguration(dragFolder);
            draggedNode.HasFolder = IsConfigurtionAFolder(dragFolder);
            draggedNode.Data = plugins;
            draggedNode.DragHasStarted = true;
            draggedNode.IsHitTestVisible = false;
            // The node stays hidden until Drop makes it visible; DragOver still moves it, so
            // target distances use its position.
            draggedNode.Visibility = System.Windows.Visibility.Hidden;

            e.Effects = DragDropEffects.Move;
            this.StartDragGraphNode(draggedNode);
           
        }

        /// <summary>
        /// Maps the plugin type to a column: the three source kinds map to source, both encoder
        /// kinds to encoder, destination to destination, and anything else stays undefined.
        /// </summary>
        public GraphNode CreateNodeFromPluginConfiguration(PluginConfigurationModel pluginConfigurationModel)
        {
            GraphNode.NodeTypes nodeType = GraphNode.NodeTypes.undefined;

            switch (pluginConfigurationModel.PluginType)
            {
                case PluginTypes.filesource:
                case PluginTypes.monitorsource:
                case PluginTypes.iseqsource:
                    nodeType = GraphNode.NodeTypes.source;
                    break;
                case PluginTypes.encoder:
                case PluginTypes.mbrencoder:
                    nodeType = GraphNode.NodeTypes.encoder;
                    break;
                case PluginTypes.destination:
                    nodeType = GraphNode.NodeTypes.destination;
                    break;
            }

            return this.CreateGraphNode(nodeType, false, pluginConfigurationModel);
        }

        /// <summary>
        /// Picks the target by column: the root for sources, the root's last child for encoders,
        /// and the last child of the first encoder branch for destinations. It then drops the node,
        /// so no distance search runs.
        /// </summary>
        public void AddNodeFromPluginConfiguration(PluginConfigurationModel pluginConfigurationModel)
        {
            GraphNode snode = this.CreateNodeFromPluginConfiguration(pluginConfigurationModel);

            switch (snode.NodeType)
            {
                case GraphNode.NodeTypes.source:  
                    SetActiveTarget(this.SourceNode);
                    break;
                case GraphNode.NodeTypes.encoder:                
                    this.SetActiveTarget(this.SourceNode.Children.Last());
                    break;
                case GraphNode.NodeTypes.destination:
                    this.SetActiveTarget(this.SourceNode.Children[0].Children.Last());
                    break;
            }

            this.DropGraphNode(snode);    
        }

        /// <summary>
        /// Removes the hidden node from Children, turns hit testing back on and clears every target
        /// highlight.
        /// </summary>
        private void EditorCanvas_DragLeave(object sender, DragEventArgs e)
        {
            this.RemoveDraggedNode();
            this.ChangeHitTestInGraph(this.SourceNode, true);
            this.ResetActiveTarget();
        }

        private void RemoveDraggedNode()
        {
            if (draggedNode != null)
            {
                this.Children.Remove(draggedNode);
                draggedNode = null;
            }
        }

        /// <summary>
        /// Centres the node on the pointer using its measured size and recomputes the nearest
        /// target on every move. E.g. the pointer at (300,200) with a desired size of 140x70 gives
        /// left 230 and top 165.
        /// </summary>
        private void EditorCanvas_DragOver(object sender, DragEventArgs e)
        {
            if (draggedNode != null)
            {
                Point startPoint = e.GetPosition(this);

                draggedNode.Measure(new Size(Double.MaxValue, Double.MaxValue));
                draggedNode.SetPosition(startPoint.X - draggedNode.DesiredSize.Width / 2,
                    startPoint.Y - draggedNode.DesiredSize.Height / 2, false);

                this.CalculateAndSetActiveTarget(draggedNode);
            }
        }

        /// <summary>
        /// The drop is committed unless the data contains LibraryItems from an element other than
        /// the canvas; when sender equals Source, any data is accepted. Undo is registered before
        /// the drop except for submission files, and hit testing is restored on every path.
        /// </summary>
        private void EditorCanvas_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("LibraryItems") || sender == e.Source) {
                if (draggedNode != null)
                {
                    e.Effects = DragDropEffects.None;
                    draggedNode.Visibility = System.Windows.Visibility.Visible;

                    if (!(draggedNode.DataContext is SourcePluginConfigurationModel) ||
                        (draggedNode.DataContext as SourcePluginConfigurationModel).FileList.Count <= 0 ||
                        !(draggedNode.DataContext as SourcePluginConfigurationModel).FileList[0].UrlModel.Url.Contains(".episubmission")) {
                        //CFD-737
                        RegisterUndo();
                    }

                    this.DropGraphNode(draggedNode);
                    draggedNode = null;
                }
            }
            this.ChangeHitTestInGraph(this.SourceNode, true);
        }


        /// <summary>
        /// Sums the measured height plus VERTICAL_PADDING of every grandchild of the root, i.e. the
        /// deployment rows; the root and its direct children add nothing. E.g. deployments of 70,
        /// 70 and 14 give 75 + 75 + 19 = 169.
        /// </summary>
        private double GetTreeHeight(GraphNode rootNode)
        {
            double height = 0;
            
            foreach (GraphNode child in rootNode.Children)
            {
               foreach (GraphNode child2 in child.Children)
               {
                   child2.Measure(new Size(Double.MaxValue, Double.MaxValue));
                   double childHeight = child2.DesiredSize.Height;
                   double headerheight = childHeight;
                   double totalheight = headerheight + VERTICAL_PADDING;
                   height += totalheight;
                   
               }
                
                
            }

            return height;
        }

        /// <summary>
        /// Recursive layout child branches
        /// Returns height of the branch
        /// </summary>
        /// <param name="graphNode"></param>
        /// <param name="branchIndex">Current branch</param>
        /// <returns></returns>
        private double LayoutBranch(GraphNode graphNode, int branchIndex, double startHeight)
        {
            // A leaf's branch height is its measured height plus padding. An inner node's is the
            // sum of its children's branch heights, each child starting where the previous one
            // ended. The node's top is start + height/2 + padding - ownHeight/2 - compensation/2.
            // E.g. a 70-high leaf starting at 100 has height 75 and top 100 + 37.5 + 5 - 35 =
            // 107.5.
            double height = 0;


            graphNode.Measure(new Size(Double.MaxValue, Double.MaxValue));
            double graphNodeHeight = graphNode.DesiredSize.Height;

            if (graphNode.Children.Count > 0)
            {
                // Measure all children
                foreach (GraphNode child in graphNode.Children)
                {
                    height += this.LayoutBranch(child, branchIndex, startHeight + height);
                }
            }
            else
            {
                height = graphNodeHeight + VERTICAL_PADDING;
            }

            double top = startHeight + (height / 2 + VERTICAL_PADDING) - graphNodeHeight / 2 - (this.PlaceHolderCompensation(graphNode)) / 2;
                   

            // The graph origin is 250 left of the canvas centre, clamped at 0, and each column
            // adds its offset. E.g. a width of 1000 puts the origin at 250 and encoders at 425.
            double left = (ActualWidth / 2 - 250) > 0 ? (ActualWidth / 2 - 250) : 0;

            if (Canvas.GetLeft(graphNode) == INITIAL_COORDINATE)
            {
                graphNode.SetPosition(left + this.columnPositions[graphNode.NodeType], top, false);
            }
            else
            {             
                // Set new position
                graphNode.SetPosition(left + this.columnPositions[graphNode.NodeType], top, true);
            }
            
            // Only the tallest branch seen in this pass is kept, which is the root's total because
            // it contains all the others.
            if (height > this.graphHeight)
            {
                graphHeight = height;
            }
        

            return height;
        }

        /// <summary>
        /// Zero for leaves and for nodes whose first child is an all-placeholder branch. Otherwise
        /// it is the sum of the children's values plus padding and the last child's measured
        /// height, and it shifts the node up by half that amount. It relies on LayoutBranch having
        /// measured the children before calling it.
        /// </summary>
        private double PlaceHolderCompensation(GraphNode graphNode)
        {
            double height = 0;

            GraphNode FirstNodeInColumn = graphNode;

            if (FirstNodeInColumn.Children.Count > 0 && IsPlaceholderBranch(FirstNodeInColumn.Children[0]))
            {
                return 0;
            }
            if (FirstNodeInColumn.Children.Count == 0)
            {
                return 0;
            }

            // wind down the tree in a non placeholder node, otherwise assume the whole branch is placeholders.
            foreach (GraphNode child in FirstNodeInColumn.Children)
            {
                height += this.PlaceHolderCompensation(child);
            }

            height += VERTICAL_PADDING + FirstNodeInColumn.Children.Last().DesiredSize.Height;

            return height;
        }

        /// <summary>
        /// Climbs through first parents to the top, then walks down last children; true when
        /// graphNode is met as a last child on that path.
        /// </summary>
        private bool IsLastInColumn(GraphNode graphNode)
        {
            GraphNode FirstNodeInColumn = graphNode;
            while (FirstNodeInColumn.Parents.Count > 0)
            {
                FirstNodeInColumn = FirstNodeInColumn.Parents[0];
            }

            while (FirstNodeInColumn.Children.Count > 0)
            {
                if (FirstNodeInColumn.Children.Last() == graphNode)
                {
                    return true;
                }

                FirstNodeInColumn = FirstNodeInColumn.Children.Last();
            }

            return false;
        }

        /// <summary>
        /// Clears the stored target and its distance, then clears the highlight on every node in
        /// the tree, which also covers highlights set by SetEntireTreeToActiveTarget.
        /// </summary>
        private void ResetActiveTarget()
        {
            if (activeTarget != null)
            {
                targetDistance = Double.MaxValue;
                // Reset old active target
                activeTarget.IsActiveTarget = false;
                activeTarget = null;
            }
            // Reset entire tree active target
            this.ResetEntireTreeActiveTarget(this.SourceNode);
        }

        /// <summary>
        /// The root becomes the stored active target, and every node except minimized placeholders
        /// is highlighted.
        /// </summary>
        private void SetEntireTreeToActiveTarget(GraphNode rootNode)
        {
            if (rootNode == this.SourceNode)
            {
                SetActiveTarget(rootNode);
            }

            if (!rootNode.IsMinimizedPlaceholder)
            {
                rootNode.IsActiveTarget = true;
            }

            foreach (GraphNode node in rootNode.Children)
            {
                SetEntireTreeToActiveTarget(node);
            }
        }

        private void ResetEntireTreeActiveTarget(GraphNode rootNode)
        {
            rootNode.IsActiveTarget = false;
            
            foreach (GraphNode node in rootNode.Children)
            {
                ResetEntireTreeActiveTarget(node);
            }
        }

        /// <summary>
        /// Walks the subtree depth-first and keeps the node with the smallest sum of horizontal and
        /// vertical gaps between top-left corners. Candidates are nodes of the dragged node's type,
        /// plus destinations when it carries a folder. Ties go to the later node because of &lt;=.
        /// E.g. free at (180,150), candidates at (175,90) and (175,200): distances 65 and 55, so
        /// the second wins.
        /// </summary>
        private void SetTargetNode(GraphNode freeNode, GraphNode targetNode)
        {

            if (freeNode.DataContext is SourcePluginConfigurationModel) {
                SourcePluginConfigurationModel s = freeNode.DataContext as SourcePluginConfigurationModel;

                // A single submission file highlights the whole tree instead of one node, since
                // dropping it rebuilds the graph.
                if (s.FileList.Count == 1 && s.FileList[0].UrlModel.Url.ToLower().EndsWith(".episubmission")) {
                    SetEntireTreeToActiveTarget(SourceNode);
                    return;
                }

            }

            if (freeNode.DataContext is ImageSequenceSourcePluginConfigurationModel) {
                ImageSequenceSourcePluginConfigurationModel s = freeNode.DataContext as ImageSequenceSourcePluginConfigurationModel;

                if (s.FileList.Count == 1 && s.FileList[0].UrlModel.Url.ToLower().EndsWith(".episubmission")) {
                    SetEntireTreeToActiveTarget(SourceNode);
                    return;
                }

            }                
            double freeTop = Canvas.GetTop(freeNode);
            double freeLeft = Canvas.GetLeft(freeNode);
            
            // The dragged node is never its own target, which matters when it still sits in the
            // tree.
            if (targetNode != freeNode)
            {
                if (targetNode.NodeType == freeNode.NodeType ||
                    (freeNode.HasFolder && targetNode.NodeType == GraphNode.NodeTypes.destination))
                {
                    double targetTop = Canvas.GetTop(targetNode);
                    double targetLeft = Canvas.GetLeft(targetNode);

                    double distance = Math.Abs(freeTop - targetTop) + Math.Abs(freeLeft - targetLeft);

                    if (distance <= targetDistance)
                    {
                        targetDistance = distance;
                        SetActiveTarget(targetNode);
                    }
                }
            }
            
            foreach (GraphNode childNode in targetNode.Children)
            {
                this.SetTargetNode(freeNode, childNode);
            }
        }


        /// <summary>
        /// Moves the highlight from the old target to the new one; passing null clears both the
        /// highlight and the stored target.
        /// </summary>
        public void SetActiveTarget(GraphNode targetNode)
        {
            if (activeTarget != null)
            {
                activeTarget.IsActiveTarget = false;
            }

            activeTarget = targetNode;
            if (activeTarget != null)
            {
                activeTarget.IsActiveTarget = true;
            }
        }
        #endregion




        /// <summary>
        /// Hint shown only while the root, its first child and that child's first child are all
        /// placeholders.
        /// </summary>
        private TextBlock dropHelpText = new TextBlock();

        /// <summary>
        /// Normalizes the tree, then sizes the canvas and schedules layout. Under each root child,
        /// placeholder-only grandchild branches that are not last are removed, and a minimized
        /// placeholder deployment is appended when the last one is real. The same is done one level
        /// up with a minimized encoder and deployment pair.
        /// </summary>
        public void UpdateTree() {

            if (this.SourceNode != null) {
                // Go through all sources
                for (int a = 0; a < this.SourceNode.Children.Count; a++) {
                    // Go through all encoders
                    for (int e = 0; e < this.SourceNode.Children[a].Children.Count; e++) {
                        GraphNode encoderNode = this.SourceNode.Children[a].Children[e];

                        // Last child
                        if (e == this.SourceNode.Children[a].Children.Count - 1) {

                            //if all encoders AND their placeholder children then a new column is in order.
                            // avoid branches already having placeholder as last child

                            if (IsPlaceholderBranch(encoderNode)) {
                                // The trailing placeholder already exists; since this is the last
                                // index, continue ends the inner loop.
                                continue;
                            }

                            // Create new placeholder child
                            GraphNode dummyDistributionNode = this.CreateGraphNode(GraphNode.NodeTypes.destination, true);

                            // CFD-1731
                            dummyDistributionNode.Height = PLACEHOLDER_LOWER_HEIGHT;
                            // The new trailing placeholder is minimized to
                            // PLACEHOLDER_LOWER_HEIGHT and parked off-view, and break stops the
                            // loop before it would visit the added node.
                            dummyDistributionNode.IsMinimizedPlaceholder = true;


                            dummyDistributionNode.SetPosition(INITIAL_COORDINATE, INITIAL_COORDINATE);
                            this.SourceNode.Children[a].AddChild(dummyDistributionNode);
                            break;
                        } else {
                            // Remove branch
                            if (IsPlaceholderBranch(encoderNode)) {
                                // A placeholder branch that is not last is flagged as removing and
                                // detached, and the index steps back so the sibling that moved
                                // into its slot is checked. E.g. grandchildren [P,R,R]: P is
                                // removed, e returns to 0 and the first R is checked.
                                this.RemoveGraphNode(encoderNode, true);
                                this.SourceNode.Children[a].RemoveChild(encoderNode, true);
                                e--;
                            }
                        }
                    }
                    // Last child
                    if (a == this.SourceNode.Children.Count - 1) {
                        // A trailing all-placeholder branch is already present at this level.
                        if (IsPlaceholderBranch(this.SourceNode.Children[a])) {
                            continue;
                        }

                        // A minimized encoder placeholder with a minimized deployment child is
                        // appended as the new trailing branch.
                        GraphNode dummyEncoderNode = this.CreateGraphNode(GraphNode.NodeTypes.encoder, true);

                        // CFD-1731
                        dummyEncoderNode.Height = PLACEHOLDER_LOWER_HEIGHT;
                        dummyEncoderNode.IsMinimizedPlaceholder = true;


                        dummyEncoderNode.SetPosition(INITIAL_COORDINATE, INITIAL_COORDINATE);

                        GraphNode dummyDistributionNode = this.CreateGraphNode(GraphNode.NodeTypes.destination, true);
                        dummyDistributionNode.Height = PLACEHOLDER_LOWER_HEIGHT;
                        dummyDistributionNode.IsMinimizedPlaceholder = true;
                        dummyDistributionNode.SetPosition(INITIAL_COORDINATE, INITIAL_COORDINATE);

                        dummyEncoderNode.AddChild(dummyDistributionNode);

                        this.SourceNode.AddChild(dummyEncoderNode);
                        break;
                    } else {
                        // Remove branch
                        if (IsPlaceholderBranch(this.SourceNode.Children[a])) {
                            // Same rule one level up: a non-last placeholder branch is removed and
                            // the index steps back.
                            this.RemoveGraphNode(this.SourceNode.Children[a], true);
                            this.SourceNode.RemoveChild(SourceNode.Children[a], true);
                            a--;
                        }
                    }
                }

                // CFD-1731
                if (SourceNode.Children[0].IsPlaceholder) {
                    // The root's first child is shown at full size when it is a placeholder, so an
                    // empty graph keeps a full encoder drop zone. This reads Children[0], so the
                    // root must have a child.
                    SourceNode.Children[0].Height = NODE_HEIGHT;
                    GraphNode item = SourceNode.Children[0];
                    item.IsMinimizedPlaceholder = false;
                }


                foreach (var child in SourceNode.Children) {
                    // Per root child: a placeholder first child is shown at full size unless the
                    // branch itself is minimized, and a placeholder branch whose first child is
                    // real is restored to full size. Each root child must have at least one child.
                    if (child.Children[0].IsPlaceholder && !child.IsMinimizedPlaceholder) {
                        child.Children[0].Height = NODE_HEIGHT;
                        GraphNode item = child.Children[0];
                        item.IsMinimizedPlaceholder = false;
                    }
                    if (child.IsPlaceholder && !child.Children[0].IsPlaceholder) {
                        child.Height = NODE_HEIGHT;
                        child.IsMinimizedPlaceholder = false;
                    }
                }

                // graphHeight is rebuilt by the deferred LayoutBranch.
                this.graphHeight = 0;
                // MinHeight is at least 140, and centreHeight splits the leftover vertical space
                // evenly above and below the rows. E.g. an actual height of 600 and a tree height
                // of 169 give MinHeight 169 and a centre of (600 - 169) / 2 = 215.5.
                double treeheight = this.GetTreeHeight(this.SourceNode);
                if (treeheight < GRAPH_MINHEIGHT) {
                    MinHeight = GRAPH_MINHEIGHT;
                } else {
                    MinHeight = treeheight;
                }


                double centerHeight = ((MinHeight > ActualHeight ? MinHeight : ActualHeight) - treeheight) / 2;

                SourceNode.Measure(new Size(Double.MaxValue, Double.MaxValue));
                // When the root's own content, such as a long file list, is taller than the rows,
                // the canvas grows to fit it and the layout moves 20 down.
                if (SourceNode.DesiredSize.Height > treeheight) {
                    centerHeight += 20;
                    MinHeight = SourceNode.DesiredSize.Height;
                }

                // 30 pixels of margin are added after all the height rules above.
                MinHeight += 30;
                centerHeight += 0;
                // Layout runs at ApplicationIdle, after pending work on the dispatcher, so newly
                // added nodes can be measured; it uses the centreHeight captured now.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate {
                    LayoutBranch(this.SourceNode, 0, centerHeight);
                }));


                if (this.SourceNode.IsPlaceholder && this.SourceNode.Children[0].IsPlaceholder && this.SourceNode.Children[0].Children[0].IsPlaceholder) {
                    this.dropHelpText.Visibility = Visibility.Visible;
                } else {
                    this.dropHelpText.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Prints one line per node, indented three spaces per depth level, with its type,
        /// placeholder flag and minimized flag.
        /// </summary>
        public void WriteTreeToConsole(GraphNode rootNode, int indent)
        {
            String s = "";

            for (int x = 0; x < indent; x += 1) { s += "   "; }

            Console.WriteLine(s + rootNode.NodeType + ", PH: " + rootNode.IsPlaceholder + ", MPH: " + rootNode.IsMinimizedPlaceholder);

            foreach (GraphNode child in rootNode.Children)
            {
                this.WriteTreeToConsole(child, indent + 1);
            }
        }

        /// <summary>
        /// Adding a real node re-applies the selection-active flag, so selected nodes match the
        /// current keyboard focus.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // CFD-592

            if (visualAdded != null && visualAdded is GraphNode && !(visualAdded is PlaceholderNode))
            {
                this.RefreshIsSelectionActive(this.IsKeyboardFocusWithin);
            }

            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        /// <summary>
        /// Sets IsSelectionActive on each selected node that is not a PlaceholderNode.
        /// </summary>
        internal void RefreshIsSelectionActive(bool isActive)
        {
            // CFD-592
            // In .NET framework 3.5 this loop could crash, due to an enumerator bug in pulling from childrens when the colleciton is actually changed...
            foreach (GraphNode node in this.SelectedNodes)
            {
                if (node is PlaceholderNode) {
                    continue;
                }
                SetIsSelectionActive(node, isActive);
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // Selected nodes are shown as active only while keyboard focus is inside the canvas.
            this.RefreshIsSelectionActive((bool)e.NewValue);
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        public static readonly DependencyProperty InstanceProperty =
            DependencyProperty.Register("Instance", typeof(EditorCanvas), typeof(EditorCanvas));

        /// <summary>
        /// Registered read-only, so only the private key used in SetIsSelectionActive can write the
        /// flag.
        /// </summary>
        private static readonly DependencyPropertyKey IsSelectionActivePropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("IsSelectionActive", typeof(bool), typeof(EditorCanvas), new PropertyMetadata(false));

        public static readonly DependencyProperty IsSelectionActiveProperty = IsSelectionActivePropertyKey.DependencyProperty;
        
        /// <summary>
        /// Root of the node tree; every traversal, layout and undo snapshot starts here.
        /// </summary>
        public static readonly DependencyProperty SourceNodeProperty =
          DependencyProperty.Register("SourceNode", typeof(GraphNode), typeof(EditorCanvas), new UIPropertyMetadata(null));

        #region IRP Import Support


        /// <summary>
        /// From a drop with multiple files, add them to each encoder if encoder node is dropped.
        /// </summary>
        /// <param name="p"></param>
        public static void AddDestinationToAllEncoders(PluginConfigurationModel p, GraphNode.NodeTypes type) {
            // Overload that excludes no branch.
            AddDestinationToAllEncoders(p, type , null);
        }
        /// <summary>
        /// From a drop with multiple files, add them to each encoder if encoder node is dropped.
        /// </summary>
        /// <param name="p"></param>
        public static void AddDestinationToAllEncoders(PluginConfigurationModel p, GraphNode.NodeTypes type, GraphNode excludeEncoder) {

            // if there is only an encoder, it must be an MBR encoder - we can't add destinations just nothing.
            if ( InspectorManager.Instance.DesignerCanvas.SourceNode.Children.Count == 1 ) {
                // With a single root child, only its first grandchild becomes the target and one
                // node is dropped there.
                InspectorManager.Instance.DesignerCanvas.SetActiveTarget(InspectorManager.Instance.DesignerCanvas.SourceNode.Children[0].Children[0]);
                InspectorManager.Instance.DesignerCanvas.CreateAndDropGraphNode(type, false, p);
                return;
            }


            // Otherwise each real root child except excludeEncoder gets a node dropped onto its
            // first placeholder deployment. The same configuration object p is passed for every
            // drop, so all created nodes share it.
            foreach (GraphNode n in InspectorManager.Instance.DesignerCanvas.SourceNode.Children) {

                if (n.IsPlaceholder)
                    continue;

                //Exclude MBR encoders from receiving new nodes when dragging...
                if (n == excludeEncoder)
                    continue;

                foreach (GraphNode dstChild in n.Children) {
                    if (dstChild.IsPlaceholder && dstChild.NodeType == GraphNode.NodeTypes.destination) {
                        InspectorManager.Instance.DesignerCanvas.SetActiveTarget(dstChild);
                        InspectorManager.Instance.DesignerCanvas.CreateAndDropGraphNode(type, false, p);
                        // Only the first placeholder deployment in each branch receives a node.
                        break;
                    }
                }

            }


        }

        #endregion 
    }
}
