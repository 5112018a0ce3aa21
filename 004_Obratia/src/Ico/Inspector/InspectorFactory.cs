/*
 * Process-wide singleton that maps an object chosen for inspection to the view model the inspector
 * should show. Its private constructor builds an EncodingTask over the factory's
 * ConfigurationManager, then post-initializes that manager and initializes the task. This setup
 * and each CreateInspectorViewModel call take the same lock, so they never run at the same time.
 */
using System;
using System.Windows;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;

namespace Obratia.Ico.Inspector
{
    public sealed class InspectorFactory
    {
        /// <summary>
        /// Created eagerly when the type is initialized, so Instance never returns null.
        /// </summary>
        private static readonly InspectorFactory instance = new InspectorFactory();

        private ConfigurationManager configurationManager = new ConfigurationManager();
        public ConfigurationManager ConfigurationManager
        {
            get { return configurationManager; }
            set { configurationManager = value; }
        }

        private ConfigurationManager outrunConfigurationManager = new ConfigurationManager();
        public ConfigurationManager OutrunConfigurationManager
        {
            get { return outrunConfigurationManager; }
            set { outrunConfigurationManager = value; }
        }

        private EncodingTask encodingTask;
        public EncodingTask EncodingTask
        {
            get { return encodingTask; }
            set { encodingTask = value; }
        }

        private object lockObject = new object();

        private InspectorFactory()
        {
            encodingTask = new EncodingTask(configurationManager, "encoding_task_group_id");
            Initialize(); 
        }

        private void Initialize()
        {
            lock (lockObject)
            {
                configurationManager.PerformPostInitialization();
                encodingTask.Initialize();
            }
        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static InspectorFactory Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Tests run in order and the first match wins. A string gives a text-only view model
        /// showing that string. A folder view model gives a bookmark inspector, and a file view
        /// model gives a file inspector. A WorkflowInspectorViewModel is returned as the same
        /// instance. Null input and unmatched types fall through to return null.
        /// </summary>
        public InspectorViewModelBase CreateInspectorViewModel(Object dataForInspection)
        {
            lock (lockObject)
            {
                if (dataForInspection is String)
                {
                    return new TextOnlyInspectorViewModel()
                        {
                            Text = dataForInspection as String,
                        };
                }
                else if (dataForInspection is FileBrowserFolderViewModel)
                {
                    FileBrowserFolderViewModel fileBrowserFolderViewModel = dataForInspection as FileBrowserFolderViewModel;
                    return new BookmarkInspectorViewModel(fileBrowserFolderViewModel);
                }
                else if (dataForInspection is FileBrowserFileViewModel)
                {
                    FileBrowserFileViewModel fileBrowserFileViewModel = dataForInspection as FileBrowserFileViewModel;
                    return new FileInspectorViewModel(fileBrowserFileViewModel);
                }
                else if (dataForInspection is WorkflowInspectorViewModel)
                {
                    return dataForInspection as WorkflowInspectorViewModel;
                }
                else if (dataForInspection is PluginConfigurationModel)
                {
                    PluginConfigurationModel pluginConfigurationModel = dataForInspection as PluginConfigurationModel;
                    // A non-null Configuration takes precedence over PluginType. For example, a
                    // filesource model with a Configuration gets the generic
                    // PluginConfigurationViewModel, not the file source inspector.
                    if (pluginConfigurationModel.Configuration != null)
                    {
                        return new PluginConfigurationViewModel(pluginConfigurationModel);
                    }

                    switch (pluginConfigurationModel.PluginType)
                    {
                        case PluginTypes.filesource:
                            {
                                return new FileSourceInspectorViewModel(pluginConfigurationModel as SourcePluginConfigurationModel);
                            }
                        case PluginTypes.iseqsource:
                            {
                                return new IseqSourceInspectorViewModel(pluginConfigurationModel as ImageSequenceSourcePluginConfigurationModel);
                            }
                        // Plugin types other than filesource and iseqsource leave the switch and
                        // reach the null return below.
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            return null;
        }
    }
}
