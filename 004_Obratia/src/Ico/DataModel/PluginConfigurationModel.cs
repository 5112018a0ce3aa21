using Obratia.Ico.FileBrowsing;
using Obratia.Ico.Inspector;
using Obratia.Outrun;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OutrunGui;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    /// <summary>
    /// Base Data model for all plugin types.  It will store the name, version, ID, graphics for a plugin task etc
    /// </summary>
    public class PluginConfigurationModel : DataModelBase
	{
		#region Private Variables

		private string name = "No Name";
		private TreeViewItemGraphics graphics;
		private bool isWriteProtected;
		private Outrun.Ico.ConfigurationLibrary.PluginConfiguration configuration;
		private string configurationFilePath;
		private Properties configurationProperty;
		private PluginTypes pluginType;
		private string taskID;
		private Properties valuesProperty;

		#endregion

		#region Public Properties

		/// <summary>
		/// Indicates whether this plugin belongs to a configuration that is write protected.
		/// </summary>
		public bool IsWriteProtected
		{
			get { return isWriteProtected; }
			set
			{
				if (isWriteProtected != value)
				{
					isWriteProtected = value;
					SendPropertyChanged("IsWriteProtected");
				}
			}
		}

		/// <summary>
		/// Get the Name of the plugin type.
		/// </summary>
		public string PluginTypeName
		{
			get
			{
				switch (pluginType)
				{
					case PluginTypes.filesource:
						return "File List";
					case PluginTypes.iseqsource:
						return "Image Sequence";
					case PluginTypes.monitorsource:
						return "Watch Folder";
					case PluginTypes.encoder:
						return "Encoder";
					case PluginTypes.destination:
						return "Deployment";
					default:
						return "Undefined Type";
				}
			}
		}

		#endregion

		/// <summary>
		/// Gets the plugin ID from the first entry of the task values properties.
		/// </summary>
		public static string GetPluginIDFromTaskValuesProperties(Properties valuesProperties)
		{
			// Throws if valuesProperties is empty or its first entry is not a Properties; returns
			// "no id" when that entry has no "plugin-id".
			var firstEntry = valuesProperties.GetKeyAndPropertyAt(0).Value as Properties;
			return firstEntry.getString("plugin-id", "no id");
		}

		#region Constructors and Destructors

		public PluginConfigurationModel()
		{
		}

		#endregion

		#region Getters and Setters

		/// <summary>
		/// Get or Set the PluginManager Configuration
		/// </summary>
		public Outrun.Ico.ConfigurationLibrary.PluginConfiguration Configuration
		{
			get { return configuration; }
			set { configuration = value; }
		}

		/// <summary>
		/// Get the file path to the configuration file that created this plugin
		/// </summary>
		public string ConfigurationFilePath
		{
			get { return configurationFilePath; }
			private set
			{
				if (configurationFilePath != value)
				{
					configurationFilePath = value;
					SendPropertyChanged("ConfigurationFilePath");
				}
			}
		}

		/// <summary>
		/// Get or Set the Configuration Property for this plugin
		/// </summary>
		public Properties ConfigurationProperty
		{
			get { return configurationProperty; }
			set
			{
				if (!ReferenceEquals(configurationProperty, value))
				{
					configurationProperty = value;
					SendPropertyChanged("ConfigurationProperty");
				}
			}
		}

		/// <summary>
		/// Get the Name of the configuration.
		/// </summary>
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

		/// <summary>
		/// Indicates whether a user can edit the name of the configuration and plugin.
		/// </summary>
		public bool CanEditName
		{
			// Derived from IsWriteProtected, but no change notification is raised for CanEditName
			// when that flag changes.
			get { return !IsWriteProtected; }
		}

		/// <summary>
		/// Get the type of this plugin.
		/// </summary>
		public PluginTypes PluginType
		{
			get { return pluginType; }
			set
			{
				if (pluginType != value)
				{
					pluginType = value;
					SendPropertyChanged("PluginType");
				}				
			}
		}

		/// <summary>
		/// Get the Task ID for this plugin
		/// </summary>
		public string TaskID
		{
			get { return taskID; }
			private set
			{
				if (taskID != value)
				{
					taskID = value;
					SendPropertyChanged("TaskID");
				}
			}
		}

		/// <summary>
		/// Get the Task Values Property for this plugin
		/// </summary>
		public Properties ValuesProperty
		{
			get { return valuesProperty; }
			set
			{
				if (!ReferenceEquals(valuesProperty, value))
				{
					valuesProperty = value;
					SendPropertyChanged("ValuesProperty");
				}
			}
		}

		public TreeViewItemGraphics Graphics
		{
			get { return graphics; }
			set { graphics = value; }
		}

		#endregion

		/// <summary>
		/// Creates a copy of this PluginConfigurationModel and all of it's internal Properties.
		/// This is needed if you wish to edit a copy of the configuration,
		/// then replace the item in the data model with the edited copy.
		/// </summary>
		/// <returns>A copy of this PluginConfigurationModel.</returns>
		public virtual PluginConfigurationModel CreateCopy()
		{
			// MemberwiseClone shares Configuration and Graphics with the original; only the two
			// Properties are deep-cloned below.
			var copy = MemberwiseClone() as PluginConfigurationModel;
			// Deep clones keep edits to the copy from reaching the original's Properties; both
			// must be non-null here.
			copy.ConfigurationProperty = copy.ConfigurationProperty.DeepClone();
			copy.ValuesProperty = copy.ValuesProperty.DeepClone();

			// Rebuilds Configuration from the cloned Properties so the copy's editor is bound to
			// its own values.
			copy.Initialize();

			return copy;
		}

		/// <summary>
		/// Initializes the PluginManager Model using the Configuration and Values Properties.  Sets the State of the model.
		/// </summary>
		public virtual void Initialize()
		{
			// A values set holding "error" leaves the model's State unchanged and Configuration
			// untouched.
			var error = ValuesProperty.getString("error", null);
			if (error != null)
			{
				Logger.Log(Logger.LogLevel.Error, this, "Error (LoadConfigurationCallback): " + error);
				return;
			}

			// Without "info" or with an empty "gui-xml" path, no editor layout is loaded and
			// Configuration keeps its prior value, yet State still becomes Valid.
			if (ConfigurationProperty.hasProperty("info"))
			{
				var gui_xml_path = ConfigurationProperty.getProperties("info").getString("gui-xml", "");
				if (gui_xml_path.Length > 0)
				{
					guis guis = OutrunGuiConfigurationManager.Instance.LoadGuiXml(gui_xml_path);
					var loadedConfigs = OutrunGuiConfigurationFactory.Instance.GenerateConfigurationsFromGui(InspectorFactory.Instance.OutrunConfigurationManager, guis, ConfigurationProperty, ValuesProperty);



					// Runs after generation so the shared configuration manager can finish setting
					// up the configurations just created.
					InspectorFactory.Instance.OutrunConfigurationManager.PerformPostInitialization();
					// Only the first generated configuration is kept; it becomes null if that
					// entry is not a PluginConfiguration.
					this.Configuration = loadedConfigs[0] as Outrun.Ico.ConfigurationLibrary.PluginConfiguration;
				}
			}

			State = ModelState.Valid;
		}
	}
}
