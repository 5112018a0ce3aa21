/*
 * Inspector view model for a workflow graph shown in its own EditorCanvas. The graph comes either
 * from submission properties or from a ready root node with a given name, and both shorter
 * constructors forward to the main one.
 */
using Obratia.Ico.DataModel;
using Obratia.Ico.Editor;
using Obratia.Ico.FileBrowsing;
using Obratia.Outrun;

namespace Obratia.Ico.Inspector
{
	using Properties = Obratia.Outrun.Properties;
	public class WorkflowInspectorViewModel : InspectorViewModelBase
	{
		Properties properties;
		TreeViewItemGraphics graphics;

		private EditorCanvas editorCanvas;
		private UrlModel libraryItemUrl;
		public EditorCanvas EditorCanvas
		{
			get { return editorCanvas; }
			set { editorCanvas = value; }
		}

		public UrlModel LibraryItemUrl { get { return libraryItemUrl; } set { libraryItemUrl = value; } }

		private string name;
		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					SendPropertyChanged("Name");
				}
			}
		}

		public WorkflowInspectorViewModel(Properties properties, GraphNode rootNode, string submissionName, TreeViewItemGraphics graphics, UrlModel libraryItemUrl)
		{
			this.LibraryItemUrl = libraryItemUrl;
			this.properties = properties;
			this.graphics = graphics;

			EditorCanvas = new EditorCanvas();

			// With properties, the graph and name come from them, and Name stays unset if there is
			// no "submission" section. Otherwise rootNode and submissionName are used.
			if (properties != null)
			{
				NodeHelper.BuildGraphFromSubmission(EditorCanvas, properties);
				Properties submissionProperties = properties.getProperties("submission");
				if (submissionProperties != null)
				{
					Name = submissionProperties.getString("name", "Workflow Name");
				}
			}
			else
			{
				Name = submissionName;
				EditorCanvas.ReplaceGraph(rootNode);
			}

			// Runs after the graph is in place, on both paths.
			EditorCanvas.SupressAutomaticSelection();
		}

		/// <summary>
		/// For building from submission properties, where rootNode and submissionName are not used.
		/// </summary>
		public WorkflowInspectorViewModel(Properties properties, TreeViewItemGraphics graphics, UrlModel libraryItemUrl) : this(properties, null, null, graphics, libraryItemUrl)
		{
		}

		/// <summary>
		/// For an existing graph, with properties passed as null.
		/// </summary>
		public WorkflowInspectorViewModel(GraphNode rootNode, string submissionName, TreeViewItemGraphics graphics, UrlModel libraryItemUrl) : this(null, rootNode, submissionName, graphics, libraryItemUrl)
		{
		}

		public TreeViewItemGraphics Graphics
		{
			get { return graphics; }
			set { graphics = value; }
		}
	}
}
