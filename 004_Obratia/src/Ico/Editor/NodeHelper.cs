/*
 * Turns a workflow graph in the editor canvas into server submissions, and turns a stored
 * submission back into a graph. BuildGraphFromSubmission fetches a submission's source, encoder
 * and destination tasks through the data provider and drops matching nodes onto the canvas. The
 * Create*SubmissionPacket methods walk the graph the other way. They add tasks one command at a
 * time, and each command returns the updated workflow that the next command receives; the source
 * is attached last. The Submit* methods chain create, finalize, a license check with an optional
 * demo-mode retry, and the cluster add. They record the resulting state id in the shared
 * LastSubmisionID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obratia.Ico.DataModel;
using Obratia.Ico.Preview;
using Obratia.Outrun;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico.Editor
{
    using Properties = Obratia.Outrun.Properties;

    /// <summary>
    /// Holds one piece of shared state, the last submission id. Everything else goes through
    /// singleton services (the data provider, control interface manager, user data helper and
    /// cluster manager), so callers pass only graphs, names and priorities.
    /// </summary>
    public static class NodeHelper
    {
        /// <summary>
        /// Inside this class it is written only after a cluster submit succeeds in one of the three
        /// Submit*FromGraph methods, so a failed submit leaves the previous value in place. A reply
        /// without "submission-state-id" stores "".
        /// </summary>
        private static string lastSubmisionID = "";
        public static string LastSubmisionID
        {
            get
            {
                return NodeHelper.lastSubmisionID;
            }
            set
            {
                NodeHelper.lastSubmisionID = value;
            }
        }

        /// <summary>
        /// Rebuilds the canvas from a stored submission in this order: validate, fetch the source,
        /// fetch the workflow, group its tasks, clear the canvas, then drop the source, each
        /// encoder with its destinations, and finally the localizer-fed destinations. Every node is
        /// placed by calling SetActiveTarget and then DropGraphNode.
        /// </summary>
        public static void BuildGraphFromSubmission(EditorCanvas editorCanvas, Properties submission)
        {
            // DateTime ticks are 100 ns each, so dividing by 10 000 gives milliseconds. For
            // example, a difference of 25 000 000 ticks is logged as 2 500 ms.
            long timeAtStart = DateTime.Now.Ticks / 10000;


            // This check sits outside the try block, so this exception reaches the caller as
            // thrown and is not rewrapped by the catch below.
            if (editorCanvas == null)
            {
                Logger.Log(Logger.LogLevel.error, "(NodeHelper): Cannot build graph, editorCanvas is null");
                throw new Exception("(NodeHelper): Cannot build graph, editorCanvas is null");
            }

            // Undo is registered before validation, so it runs even for a submission that is then
            // rejected, and it always runs before RemoveAll clears the canvas.
            try
            {
                // Register Undo
                editorCanvas.RegisterUndo();

                // ValidateConfiguration inspects this inner "submission" node. A rejected
                // submission returns after a warning box and before any node is removed.
                Properties subProps = submission.getProperties("submission");
                if (!ValidateConfiguration(subProps))
                {
                    return;
                }

                // Stays null when the submission has none of the three source keys. The source
                // step below then reuses the old source node's DataContext, if that node is real.
                PluginConfigurationModel sourceConfigModel = null;

                // The same request object carries the inner submission for whichever source
                // command runs; at most one of the three branches runs.
                Properties requestProps = new Properties();
                Properties request;
                // The branches are tried in this order, so a submission carrying several source
                // keys is read only as a file source. Each branch fetches the source with its own
                // command and wraps the reply's first entry under "configuration", the shape the
                // models keep in ValuesProperty. It then queries that plugin type's constraints
                // and calls Initialize once the name and constraints are set.
                if (subProps.hasProperty("file-source"))//File source
                {
                    requestProps.set("submission", subProps);
                    request = AppHelperDataProvider.Instance.SendCommand("submission.get.file-source", requestProps);

                    sourceConfigModel = new SourcePluginConfigurationModel();
                    Properties parsedValuesProperties_Source = new Properties();
                    // GetKeyAndPropertyAt(0) takes the reply's first entry whatever its key is,
                    // and casts it to Properties.
                    parsedValuesProperties_Source.set("configuration", request.GetKeyAndPropertyAt(0).Value as Properties);
                    sourceConfigModel.ValuesProperty = parsedValuesProperties_Source;

                    AppHelperDataProvider.Instance.GetConstraints(sourceConfigModel.ValuesProperty, PluginTypes.filesource, out request);
                    // The name is read from the fetched configuration, with "No Name" when it has
                    // none.
                    sourceConfigModel.Name = parsedValuesProperties_Source.getProperties("configuration").getString("name", "No Name");
                    sourceConfigModel.ConfigurationProperty = request;
                    sourceConfigModel.Initialize();
                }
                else if (subProps.hasProperty("iseq-source"))
                {
                    requestProps.set("submission", subProps);
                    request = AppHelperDataProvider.Instance.SendCommand("submission.get.iseq-source", requestProps);

                    sourceConfigModel = new ImageSequenceSourcePluginConfigurationModel();
                    Properties parsedValuesProperties_Source = new Properties();
                    parsedValuesProperties_Source.set("configuration", request.GetKeyAndPropertyAt(0).Value as Properties);
                    sourceConfigModel.ValuesProperty = parsedValuesProperties_Source;

                    AppHelperDataProvider.Instance.GetConstraints(sourceConfigModel.ValuesProperty, PluginTypes.iseqsource, out request);
                    sourceConfigModel.Name = parsedValuesProperties_Source.getProperties("configuration").getString("name", "No Name");
                    sourceConfigModel.ConfigurationProperty = request;
                    sourceConfigModel.Initialize();
                }
                else if (subProps.hasProperty("monitor-source"))
                {
                    requestProps.set("submission", subProps);
                    request = AppHelperDataProvider.Instance.SendCommand("submission.get.monitor-source", requestProps);

                    sourceConfigModel = new MonitorPluginConfigurationModel();
                    Properties parsedValuesProperties_Source = new Properties();
                    parsedValuesProperties_Source.set("configuration", request.GetKeyAndPropertyAt(0).Value as Properties);
                    sourceConfigModel.ValuesProperty = parsedValuesProperties_Source;

                    // As in the encoder and destination steps below, and unlike the file and
                    // image-sequence branches, the constraints query here receives the inner
                    // configuration (the first entry of ValuesProperty) instead of the wrapper
                    // around it.
                    AppHelperDataProvider.Instance.GetConstraints(sourceConfigModel.ValuesProperty.GetKeyAndPropertyAt(0).Value as Properties, PluginTypes.monitorsource, out request);
                    sourceConfigModel.ConfigurationProperty = request;
                    sourceConfigModel.Name = parsedValuesProperties_Source.getProperties("configuration").getString("name", "No Name");
                    sourceConfigModel.Initialize();
                }

                PluginConfigurationModel leadPCM = sourceConfigModel;
                // encoderTasks maps each encoder's wtid to its task. destinationTaskDict groups
                // destination tasks by their connected-from value, which is later looked up by
                // encoder wtid. otherDestinationTasks holds destinations fed from a localizer.
                Dictionary<string, Properties> encoderTasks = new Dictionary<string, Properties>();
                Dictionary<string, List<Properties>> destinationTaskDict = new Dictionary<string, List<Properties>>();
                List<Properties> otherDestinationTasks = new List<Properties>();

                // The whole outer submission is sent here, not the inner node. The reply replaces
                // subProps, so the submission name below is read from this workflow reply.
                Properties value = AppHelperDataProvider.Instance.SendCommand("submission.get.workflow", submission);
                subProps = value;
                Properties req = new Properties();
                req.set("workflow", subProps.getProperties("workflow"));

                // Each entry of the reply's "tasks" list carries a "wtid" and a "task". A missing
                // wtid becomes the key "". Two entries with the same key make Dictionary.Add
                // throw, which ends the build in the outer catch.
                PropertyList encoderTaskList = AppHelperDataProvider.Instance.SendCommand("workflow.get.encoder-tasks", req).getProperty("tasks") as PropertyList;
                foreach (IProperty prop in encoderTaskList.Value)
                {
                    encoderTasks.Add((prop as Properties).getString("wtid", ""), (prop as Properties).getProperties("task"));
                }
                PropertyList destinationTasksList = AppHelperDataProvider.Instance.SendCommand("workflow.get.destination-tasks", req).getProperty("tasks") as PropertyList;
                foreach (IProperty prop in destinationTasksList.Value)
                {
                    // A destination whose connected-from contains "localizer" is set aside and
                    // later attached under the last encoder slot. Every other destination is
                    // grouped under its connected-from value, with "" as the key when the field is
                    // missing. A group whose key matches no encoder wtid is never placed on the
                    // canvas.
                    if ((prop as Properties).getString("connected-from", "").Contains("localizer") && (prop as Properties).getString("connected-from", "") != "")
                    {
                        otherDestinationTasks.Add((prop as Properties).getProperties("task"));
                        continue;
                    }

                    if (!destinationTaskDict.ContainsKey((prop as Properties).getString("connected-from", "")))
                    {
                        destinationTaskDict.Add((prop as Properties).getString("connected-from", ""), new List<Properties>());
                    }
                    destinationTaskDict[(prop as Properties).getString("connected-from", "")].Add((prop as Properties).getProperties("task"));
                }

                // The name is copied only when the canvas's DataContext is a
                // WorkflowEditorViewModel. A reply without "name" keeps the current name.
                WorkflowEditorViewModel wfvm = editorCanvas.DataContext as WorkflowEditorViewModel;
                if (wfvm != null)
                {
                    wfvm.SubmissionName = subProps.getString("name", wfvm.SubmissionName);
                }

                // Captured before RemoveAll, so the old source's DataContext can still be reused
                // when the submission brought no source model.
                GraphNode sourceNode = editorCanvas.SourceNode;
                editorCanvas.RemoveAll();

                // A source node is dropped when a source model was built, or otherwise when the
                // old source was a real node. With neither, no source is dropped here.
                if (leadPCM != null || !sourceNode.IsPlaceholder)
                {
                    GraphNode createGraphNode;
                    if (leadPCM != null)
                    {
                        createGraphNode = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.source, false, leadPCM);
                    }
                    else
                    {
                        createGraphNode = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.source, false, sourceNode.DataContext);
                    }
                    // SetActiveTarget chooses where the following DropGraphNode lands; every drop
                    // in this method is preceded by one.
                    editorCanvas.SetActiveTarget(editorCanvas.SourceNode);
                    editorCanvas.DropGraphNode(createGraphNode);
                }

                // encoderCount indexes the source's children, so the n-th encoder (counting from
                // 0) is dropped on SourceNode.Children[n]; the third encoder, for example, targets
                // Children[2]. After each drop the canvas must offer a child at the next index, or
                // the indexer throws and the build fails through the catch.
                int encoderCount = 0;
                Properties properties = null;
                foreach (string key in encoderTasks.Keys)
                {
                    // Each encoder is built like the source. Its task is wrapped under
                    // "configuration" and encoder constraints are queried with the inner task.
                    // Name is set only when the task has one; otherwise it is left as the model
                    // sets it. Initialize runs before the node is created.
                    PluginConfigurationModel curEnc = new EncoderPluginConfigurationModel();
                    properties = new Properties();
                    properties.set("configuration", encoderTasks[key]);
                    curEnc.ValuesProperty = properties;

                    // The out parameter overwrites request, so request holds each model's
                    // constraints just before they are assigned.
                    AppHelperDataProvider.Instance.GetConstraints(curEnc.ValuesProperty.GetKeyAndPropertyAt(0).Value as Properties, PluginTypes.encoder, out request);
                    curEnc.ConfigurationProperty = request;
                    if (properties.getProperties("configuration").hasProperty("name"))
                    {
                        curEnc.Name = properties.getProperties("configuration").getString("name", "No Name");
                    }
                    curEnc.Initialize();
                    GraphNode curEncoder = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.encoder, false, curEnc);
                    editorCanvas.SetActiveTarget(editorCanvas.SourceNode.Children[encoderCount]);
                    editorCanvas.DropGraphNode(curEncoder);
                    encoderCount++;

                    int childCount = 0;

                    // Only destinations grouped under this encoder's wtid are attached. childCount
                    // restarts at 0 for every encoder, so the k-th destination is dropped on
                    // curEncoder.Children[k]; this relies on the encoder node offering one slot
                    // per destination in turn.
                    if (destinationTaskDict.ContainsKey(key))
                    {
                        foreach (Properties destinationTask in destinationTaskDict[key])
                        {
                            PluginConfigurationModel curDest = new DestinationPluginConfigurationModel();

                            properties = new Properties();
                            properties.set("configuration", destinationTask);
                            curDest.ValuesProperty = properties;

                            AppHelperDataProvider.Instance.GetConstraints(curDest.ValuesProperty.GetKeyAndPropertyAt(0).Value as Properties, PluginTypes.destination, out request);
                            curDest.ConfigurationProperty = request;
                            if (properties.getProperties("configuration").hasProperty("name"))
                            {
                                curDest.Name = properties.getProperties("configuration").getString("name", "No Name");
                            }
                            curDest.Initialize();
                            GraphNode curDestination = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.destination, false, curDest);

                            editorCanvas.SetActiveTarget(curEncoder.Children[childCount]);
                            editorCanvas.DropGraphNode(curDestination);
                            childCount++;
                        }
                    }
                }
                // Localizer-fed destinations are attached after all encoders.
                foreach (Properties otherDestinationTask in otherDestinationTasks)
                {
                    PluginConfigurationModel curDest = new DestinationPluginConfigurationModel();
                    properties = new Properties();
                    properties.set("configuration", otherDestinationTask);
                    curDest.ValuesProperty = properties;

                    AppHelperDataProvider.Instance.GetConstraints(curDest.ValuesProperty.GetKeyAndPropertyAt(0).Value as Properties, PluginTypes.destination, out request);
                    curDest.ConfigurationProperty = request;
                    if (properties.getProperties("configuration").hasProperty("name"))
                    {
                        curDest.Name = properties.getProperties("configuration").getString("name", "No Name");
                    }
                    curDest.Initialize();
                    GraphNode curDestination = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.destination, false, curDest);
                    // The target is the last child of the source's last child, which is the last
                    // slot under the last encoder slot. If the source has no children, or that
                    // child has none, Last throws and the build fails through the catch.
                    GraphNode curEncoder = editorCanvas.SourceNode.Children.Last<GraphNode>().Children.Last<GraphNode>();
                    editorCanvas.SetActiveTarget(curEncoder);
                    editorCanvas.DropGraphNode(curDestination);
                }

                // Uses the same millisecond arithmetic as at the start. The time covers the server
                // commands as well as all node drops.
                long ticksForBuild = (DateTime.Now.Ticks / 10000) - timeAtStart;
                Logger.Log(Logger.LogLevel.debug, "Building graph from submission completed in: " + ticksForBuild + " ms");
            }
            catch (Exception ex)
            {
                // Concatenating the exception uses its ToString, so the message carries the type,
                // text and stack trace. The new Exception has no inner exception, and the message
                // is logged before it is thrown.
                string message = "(AppHelper) Failed to build graph: " + ex;
                Logger.Log(Logger.LogLevel.error, message);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Decides whether the graph under rootNode can be submitted. It returns false for a null
        /// root, for a root whose DataContext is none of the three source models, when the first
        /// encoder slot and its first child are both placeholders, and for inconsistent encoder
        /// slots as checked below. Children[0] is indexed without a count check, so a root with no
        /// children throws instead of returning false.
        /// </summary>
        public static bool CanSubmit(GraphNode rootNode)
        {
            if (rootNode == null)
            {
                return false;
            }

            if (!(rootNode.DataContext is SourcePluginConfigurationModel) && !(rootNode.DataContext is MonitorPluginConfigurationModel) && !(rootNode.DataContext is ImageSequenceSourcePluginConfigurationModel))
            {
                return false;
            }
            if (rootNode.Children[0].IsPlaceholder && rootNode.Children[0].Children[0].IsPlaceholder)
            {
                return false;
            }
            // Only slots that are real or have more than one child are checked. A placeholder slot
            // with two or more children fails, and so does a real encoder whose first child is a
            // placeholder. For example, a real encoder with children [placeholder] fails because
            // it has no destination, while a placeholder slot with one child is skipped.
            foreach (GraphNode item in rootNode.Children)//Encoding Tasks
            {
                // check if encoder is missing destinations
                if (item.IsPlaceholder == false || item.Children.Count > 1)
                {
                    if (item.IsPlaceholder == true)
                    {
                        return false;
                    }
                    if (item.IsPlaceholder == false && item.Children[0].IsPlaceholder == true)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a submission packet containing the workflow stored in the rootNode GraphNode.
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="clusterManager"></param>
        /// <param name="submissionName"></param>
        /// <param name="demoMode"></param>
        /// <returns></returns>
        public static Properties CreateSubmissionPacket(GraphNode rootNode, ClusterDataModel clusterManager, string submissionName, int submissionPriority, int demoMode)
        {
            // Delegates with an empty MBR property set, so none of the "has-type-*" keys exist and
            // no MBR task is added. The destination-task-id lookup then yields "", so encoderWTID
            // ends up as the first destination's wtid, or that of a destination whose Name is
            // empty.
            Properties mbrProperties = new Properties();
            return CreateSubmissionPacket(rootNode, clusterManager, submissionName, submissionPriority, demoMode, mbrProperties);
        }

        /// <summary>
        /// Creates a submission packet containing the workflow stored in the rootNode GraphNode.
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="clusterManager"></param>
        /// <param name="submissionName"></param>
        /// <param name="demoMode"></param>
        /// <returns></returns>
        public static Properties CreateSubmissionPacket(GraphNode rootNode, ClusterDataModel clusterManager, string submissionName, int submissionPrio, int demoMode, Properties mbrProperties)
        {
            // Builds the workflow step by step on the server. Every add command receives the
            // current workflow and returns the updated one, which replaces workflow before the
            // next call, so tasks are added in graph order. After the tasks come the optional MBR
            // task, then the submission wrapper with name, capabilities and priority, and finally
            // the source that matches the root's model type.
            Properties request = new Properties();
            Properties response = new Properties();
            Properties workflow = new Properties();
            PropertyList tasks = new PropertyList();
            workflow.set("tasks", tasks);

            // Holds the wtid the MBR task is pointed at. It is first set from the first
            // destination reply, then overwritten by any destination whose Name equals the
            // dialog's destination-task-id. Example: with destinations "A", "B" and "C" and "B"
            // chosen, it takes A's wtid first, then B's, and C leaves it at B's.
            string encoderWTID = "";
            foreach (GraphNode node in rootNode.Children)
            {
                PluginConfigurationModel parentConfig = null;
                // wtid is reset for each encoder slot. A slot whose DataContext is not a plugin
                // model leaves it null, so that slot's destinations are added without
                // "connect-from".
                string wtid = null;

                //Encoder Plugins
                if (node.DataContext is PluginConfigurationModel)
                {
                    parentConfig = node.DataContext as PluginConfigurationModel;

                    request = new Properties();
                    request.set("workflow", workflow);
                    // The demo flag and name below are written into the DeepClone result, not into
                    // the model's ValuesProperty directly.
                    Properties task = parentConfig.ValuesProperty.getProperties("configuration").DeepClone();
                    // The demo value goes into the task's nested "configuration", while the name
                    // sits at the task's top level.
                    task.getProperties("configuration").set("demo", demoMode);
                    task.set("name", parentConfig.Name);  // set the plugins internal name back to the name of the plugin.  to work around a 6.0 core bug.
                    request.set("task", task);
                    response = AppHelperDataProvider.Instance.SendCommand("workflow.add.encoder-task", request);

                    // An "error" key in the reply aborts packet creation with the server's own
                    // text as the exception message.
                    if (response.hasProperty("error"))
                    {
                        throw new Exception(response.getString("error", String.Empty));
                    }
                    workflow = response.getProperties("workflow");
                    // A reply without "wtid" yields the literal "no wtid", which is still sent as
                    // this encoder's destinations' "connect-from".
                    wtid = response.getString("wtid", "no wtid");
                }

                //Destination Plugins
                foreach (GraphNode child in node.Children)
                {
                    if (child.DataContext is PluginConfigurationModel)
                    {
                        parentConfig = child.DataContext as PluginConfigurationModel;

                        request = new Properties();
                        request.set("workflow", workflow);
                        Properties destination_task_properties = parentConfig.ValuesProperty.getProperties("configuration").DeepClone();

                        if (destination_task_properties.hasProperty("configuration"))
                        {
                            string sdd = destination_task_properties.getProperties("configuration").getString("dest-dir-url", string.Empty);
                        }

                        destination_task_properties.set("name", parentConfig.Name);  // set the plugins internal name back to the name of the plugin.  to work around a 6.0 core bug.

                        // Only a destination named exactly "YouTube" is checked. Username and
                        // password must exist and be non-empty, and source-url, meta-data and
                        // private must all be present; a missing nested configuration is its own
                        // error. Each failure throws a translated message, which the Submit
                        // methods show to the user.
                        if (parentConfig.Name == "YouTube")
                        {
                            Properties youtubeProps = destination_task_properties.getProperties("configuration");
                            if (youtubeProps != null)
                            {
                                if (!youtubeProps.hasProperty("username") || String.IsNullOrEmpty(youtubeProps.getString("username", string.Empty)) ||
                                    !youtubeProps.hasProperty("password") || String.IsNullOrEmpty(youtubeProps.getString("password", string.Empty)))
                                {
                                    throw new Exception(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("BadYouTubeCredentials"));
                                }
                                if (!youtubeProps.hasProperty("source-url") ||
                                    !youtubeProps.hasProperty("meta-data") || 
                                    !youtubeProps.hasProperty("private"))
                                {
                                    throw new Exception(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("BadYouTubeProperties"));
                                }
                            }
                            else
                            {
                                throw new Exception(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("MissingYouTubeProperties"));
                            }
                        }

                        request.set("task", destination_task_properties);

                        // The destination is connected to its encoder by wtid. Unlike the encoder
                        // request, this request also carries the local node id and client id.
                        if (wtid != null)
                        {
                            request.set("connect-from", wtid);
                        }
                        request.set("node-id", UserDataHelper.Instance.LocalNodeID);
                        request.set("client-id", UserDataHelper.Instance.ClientID);
                        response = AppHelperDataProvider.Instance.SendCommand("workflow.add.destination-task", request);
                        // A null reply skips the error check and leaves workflow unchanged, so
                        // that destination does not appear in the workflow that later commands
                        // receive.
                        if (response != null)
                        {
                            if (response.hasProperty("error"))
                            {
                                throw new Exception(response.getString("error", string.Empty));
                            }
                            else
                            {
                                // Matching is by plugin Name, because the MBR dialog lists
                                // destination names. The empty-string test makes the first
                                // destination the fallback when no name matches.
                                if (parentConfig.Name == mbrProperties.getString("destination-task-id", "") || encoderWTID == "")
                                {
                                    encoderWTID = response.getString("wtid", "");
                                }

                                workflow = response.getProperties("workflow");
                            }
                        }
                    }
                }
            }

            //This is for adding the MBR task, if the properties has any Smooth, Http, or DASH type, meaning this needs to be an MBR workflow
            // do not lowercase these strings, these come from MBR source code and must remain unchanged
            if (mbrProperties.hasProperty("has-type-smooth") || mbrProperties.hasProperty("has-type-http") || mbrProperties.hasProperty("has-type-dash"))
            {
                // This block is reached when any of the three keys exists, whatever its value,
                // because hasProperty tests only for presence.
                request = new Properties();
                request.set("workflow", workflow);

                // The name picked in the dialog is replaced with the resolved wtid in a copy before
                // the MBR task is added.
                Properties mbrTaskProperties = mbrProperties.DeepClone();
                mbrTaskProperties.set("destination-task-id", encoderWTID);
                // The MBR task gets the same demo value as the encoders, at its own top level
                // instead of in a nested configuration.
                mbrTaskProperties.set("demo", demoMode);
                request.set("properties", mbrTaskProperties);

                // For this command the settings go under "properties" instead of "task", and no
                // node or client id is sent.
                response = AppHelperDataProvider.Instance.SendCommand("workflow.add.mbr-task", request);
                if (response.hasProperty("error"))
                {
                    throw new Exception(response.getString("error", string.Empty));
                }

                workflow = response.getProperties("workflow");
            }
            // properties first holds only the submission name. It is later reused for the
            // submission returned by the server, which is what the source commands and the final
            // packet receive.
            Properties properties = new Properties();
            properties.set("name", submissionName);
            Properties setWorkflowRequest = new Properties();
            setWorkflowRequest.set("node-id", UserDataHelper.Instance.LocalNodeID);
            setWorkflowRequest.set("client-id", UserDataHelper.Instance.ClientID);
            setWorkflowRequest.set("submission", properties);

            {
                // Capabilities name this node, and the caller's priority is written at the nested
                // path "configuration{priority}" inside the workflow just before it goes into the
                // submission.
                Properties capabilities = new Properties();
                capabilities.set("node-id", UserDataHelper.Instance.LocalNodeID);
                workflow.set("capabilities", capabilities);
                workflow.set_create_referenced("configuration{priority}",
                    new PropertyInt(submissionPrio));
            }
            setWorkflowRequest.set("workflow", workflow);

            // This command combines the submission wrapper with the workflow. The "submission" in
            // its reply is the base the source is then attached to.
            Properties setWorkflowResponse = AppHelperDataProvider.Instance.SendCommand("submission.set.workflow", setWorkflowRequest);
            if (setWorkflowResponse.hasProperty("error"))
            {
                throw new Exception("Unable to create submission packet: " + setWorkflowResponse.getString("error", ""));
            }
            properties = setWorkflowResponse.getProperties("submission");
            // The source is attached according to the root's model type. A root of any other type
            // gets no source, and the packet is still returned.
            if (rootNode.DataContext is SourcePluginConfigurationModel)
            {
                SourcePluginConfigurationModel curSrc = rootNode.DataContext as SourcePluginConfigurationModel;

                // Each file URL is offered to the I/O server as a share. A refused share is only
                // written to the console and does not stop the submission.
                foreach (Properties fileSource in curSrc.ValuesProperty.getProperties("configuration").getList("files"))
                {
                    string url = fileSource.getString("url", String.Empty);
                    string msgStr = "";
                    if (!ControlInterfaceManager.Instance.AddShare(url, out msgStr))
                    {
                        Console.WriteLine("Error adding '" + url + "' to IOServer: " + msgStr);
                    }

                    // Every file entry gets the same fixed target string before the whole
                    // configuration is sent as the file source.
                    fileSource.set("target", "wtid:task/regular/localize/1.0#localizer>port:source-url#conf");
                }
                request = new Properties();
                request.set("submission", properties);
                request.set("file-source", curSrc.ValuesProperty.getProperties("configuration"));
                request.set("client-id", UserDataHelper.Instance.ClientID);
                request.set("node-id", UserDataHelper.Instance.LocalNodeID);
                Properties sourceResponse = AppHelperDataProvider.Instance.SendCommand("submission.set.file-source", request);
                if (sourceResponse.hasProperty("error"))
                {
                    throw new Exception(sourceResponse.getString("error", String.Empty));
                }
                properties = sourceResponse.getProperties("submission");
            }
            else if (rootNode.DataContext is ImageSequenceSourcePluginConfigurationModel)
            {
                ImageSequenceSourcePluginConfigurationModel curSrc = rootNode.DataContext as ImageSequenceSourcePluginConfigurationModel;
                // Works the same way as the file source, applied to the "sequences" list and sent
                // with the image-sequence command.
                foreach (Properties seq in curSrc.ValuesProperty.getProperties("configuration").getList("sequences"))
                {
                    string url = seq.getString("url", String.Empty);
                    string msgStr = "";
                    if (!ControlInterfaceManager.Instance.AddShare(url, out msgStr))
                    {
                        Console.WriteLine("Error adding '" + url + "' to IOServer: " + msgStr);
                    }

                    seq.set("target", "wtid:task/regular/localize/1.0#localizer>port:source-url#conf");
                }
                request = new Properties();
                request.set("submission", properties);
                request.set("iseq-source", curSrc.ValuesProperty.getProperties("configuration"));
                request.set("client-id", UserDataHelper.Instance.ClientID);
                request.set("node-id", UserDataHelper.Instance.LocalNodeID);
                Properties sourceResponse = AppHelperDataProvider.Instance.SendCommand("submission.set.iseq-source", request);
                if (sourceResponse.hasProperty("error"))
                {
                    throw new Exception(sourceResponse.getString("error", String.Empty));
                }
                properties = sourceResponse.getProperties("submission");
            }
            else if (rootNode.DataContext is MonitorPluginConfigurationModel)
            {
                MonitorPluginConfigurationModel curSrc = rootNode.DataContext as MonitorPluginConfigurationModel;

                // A monitor source has a single URL inside its manager-configuration, and it is
                // shared the same way.
                string url = curSrc.ValuesProperty.getProperties("configuration").getProperties("manager-configuration").getString("url", "");

                string msgStr = "";
                if (!ControlInterfaceManager.Instance.AddShare(url, out msgStr))
                {
                    Console.WriteLine("Error adding '" + url + "' to IOServer: " + msgStr);
                }
                request = new Properties();
                request.set("submission", properties);
                request.set("monitor-source", curSrc.ValuesProperty.getProperties("configuration"));
                // The model's Name is written into the sent source at the nested path
                // "monitor-source{name}".
                request.set_create_referenced("monitor-source{name}", new PropertyString(curSrc.Name));
                request.set("client-id", UserDataHelper.Instance.ClientID);
                request.set("node-id", UserDataHelper.Instance.LocalNodeID);
                // Here the error check runs on the "submission" taken from the reply, not on the
                // reply itself.
                properties = AppHelperDataProvider.Instance.SendCommand("submission.set.monitor-source", request).getProperties("submission");
                if (properties.hasProperty("error"))
                    {
                    throw new Exception(properties.getString("error", String.Empty));
                    }
            }
            // The returned packet wraps the server-built submission with the client and node ids.
            // This is the shape FinalizeSubmissionPacket and SubmitSubmissionPacket take next.
            request = new Properties();
            request.set("submission", properties);
            request.set("client-id", UserDataHelper.Instance.ClientID);
            request.set("node-id", UserDataHelper.Instance.LocalNodeID);
            return request;
        }

        /// <summary>
        /// Creates a preview submission packet containing the workflow stored in the rootNode GraphNode.
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="clusterManager"></param>
        /// <param name="submissionName"></param>
        /// <param name="demoMode"></param>
        /// <param name="outputFile">The generate preview file</param>
        /// <returns></returns>
        public static Properties CreatePreviewSubmissionPacket(GraphNode rootNode, GraphNode encoderNode, ClusterDataModel clusterManager,
                                                               string submissionName, int demoMode, out Properties outputFile)
        {
            // Builds a one-encoder preview packet. It holds a copy of the chosen encoder with job
            // settings generated for a short range of the input, followed by a fixed upload
            // destination into the preview output folder. The wrapper matches a normal packet but
            // uses priority 9999 and a "PREVIEW_" name. outputFile returns the expected name
            // prefix and folder.
            Properties request = new Properties();
            Properties response = new Properties();
            Properties properties = new Properties();
            PropertyList list = new PropertyList();
            properties.set("tasks", list);

            string previewName = "";

            //Encoder Plugin
            if (encoderNode.DataContext is PluginConfigurationModel)
            {
                // Throughout this branch properties holds the workflow being built. Its first
                // value is an empty task list sent with the encoder request.
                PluginConfigurationModel encoderConfig = null;
                string encoderWtid = null;

                EncodingTask previewMVM = null;
                previewMVM = Inspector.InspectorFactory.Instance.EncodingTask;

                encoderConfig = (encoderNode.DataContext as PluginConfigurationModel).CreateCopy();

                request = new Properties();
                request.set("workflow", properties);
                // The demo flag and name are written into the DeepClone of the configuration of
                // the model returned by CreateCopy.
                Properties encoderProps = encoderConfig.ValuesProperty.getProperties("configuration").DeepClone();
                encoderProps.getProperties("configuration").set("demo", demoMode);

                encoderProps.set("name", encoderConfig.Name);  // set the plugins internal name back to the name of the plugin.  to work around a 6.0 core bug.

                // previewName is the encoder's display name. It becomes the second part of the
                // destination file name and of outputFile's "filename".
                previewName = encoderConfig.Name;

                string inputFile = "";
                // For a file source only the first file is used as the analysis input; the break
                // ends the loop after one entry, and an empty list leaves inputFile as "". A dummy
                // root uses the default preview source from the application settings. Any other
                // root type aborts here.
                if (rootNode.DataContext is SourcePluginConfigurationModel)
                {
                    SourcePluginConfigurationModel curSrc = rootNode.DataContext as SourcePluginConfigurationModel;

                    foreach (Properties fileSource in curSrc.ValuesProperty.getProperties("configuration").getList("files"))
                    {
                        inputFile = fileSource.getString("url", String.Empty);
                        break; //allows us to generate thumbnails from muliple source files
                    }
                }
                else if (rootNode.DataContext is EditorCanvas.DummyDataContext)
                {
                    // if we have a dummy datacontext, use the path/file set in Properties
                    inputFile = UrlModel.FileUrlFromPath(Obratia.Ico.Properties.Settings.Default.DefaultPreviewSource);
                }
                else
                {
                    throw new Exception("Unable to create preview submission packet, could not create destination task");
                }

                Properties props = new Properties();
                props.set("url", inputFile);
                // The input is analyzed for its duration. A null reply, or one with "error",
                // leaves duration at 0.
                Properties result = AppHelperDataProvider.Instance.SendCommand("help.analyze-file", props);

                double duration = 0.0;
                double startPoint = 0.0;
                double segmentDuration = 0.0;
                if (result != null)
                {
                    if (!result.hasProperty("error"))
                    {
                        Properties info = result.getProperties("info");
                        duration = info.getDouble("duration", 0.0);
                    }
                }

                // Picks the range for the job below. A duration under 20.0 starts at 0, a longer
                // one starts at its midpoint, and the second value is always the start plus 10.
                // Example: a duration of 120 gives 60 and 70, while 15 or an unanalyzable input
                // gives 0 and 10.
                if(duration < 20.0)
                {
                    startPoint = 0.0;
                    segmentDuration = startPoint + 10.0;
                }
                else 
                {
                    startPoint = duration/2.0;
                    segmentDuration = startPoint + 10.0;
                }

                // The job comes from the inspector's current encoding task, not from
                // encoderConfig. Its serialized XML, passed through MakeXmlOGCompatible, replaces
                // the copied task's "setting-xml".
                Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.Job.job generatedJob = JobManager.Instance.SaveJob(Inspector.InspectorFactory.Instance.EncodingTask, true, startPoint, segmentDuration);
                string original = JobManager.Instance.MakeXmlOGCompatible(JobManager.Instance.Serialize(generatedJob));
                encoderProps.getProperties("configuration").set("setting-xml", original);

                request.set("task", encoderProps);
                response = AppHelperDataProvider.Instance.SendCommand("workflow.add.encoder-task", request);

                if (response.hasProperty("error"))
                {
                    throw new Exception(response.getString("error", String.Empty));
                }
                // As in the normal packet, the reply's workflow replaces the local one, and its
                // wtid connects the preview destination below.
                properties = response.getProperties("workflow");
                encoderWtid = response.getString("wtid", "no wtid");

                //Destination Plugin For Preview

                request = new Properties();
                request.set("workflow", properties);

                // This destination is built here instead of taken from the graph. It is an upload
                // task whose source is the special "dest-url" value, writing into the preview
                // output folder with increment-filename on. Its file name is the two-part list
                // "PREVIEW_" plus previewName.
                Properties destinationtask = new Properties();
                destinationtask.set("configuration", new Properties());
                destinationtask.set("name", "Deployment");
                destinationtask.set("plugin-id", "task/regular/upload/1.0");
                destinationtask.getProperties("configuration").set("source-url", new PropertySpecial("dest-url"));
                destinationtask.getProperties("configuration").set("try-link ", true);
                destinationtask.getProperties("configuration").set("try-rename", false);
                destinationtask.getProperties("configuration").set("re-create-source-sub-dirs", false);
                destinationtask.getProperties("configuration").set("increment-filename", true);
                destinationtask.getProperties("configuration").set("dest-dir-url", UrlModel.FileUrlFromPath(PreviewManager.DefaultPreviewOutputFolder));

                List<IProperty> filenamepropList = new List<IProperty>();
                filenamepropList.Add(new PropertyString("PREVIEW_"));
                filenamepropList.Add(new PropertyString(previewName));

                destinationtask.getProperties("configuration").set("dest-filename", new PropertyList(filenamepropList));

                request.set("task", destinationtask);
                if (encoderWtid != null)
                {
                    request.set("connect-from", encoderWtid);
                }
                request.set("node-id", UserDataHelper.Instance.LocalNodeID);
                request.set("client-id", UserDataHelper.Instance.ClientID);
                response = AppHelperDataProvider.Instance.SendCommand("workflow.add.destination-task", request);
                // As in the normal packet, a null reply leaves the workflow without this
                // destination.
                if (response != null)
                {
                    if (response.hasProperty("error"))
                    {
                        throw new Exception(response.getString("error", String.Empty));
                    }
                    else
                    {
                        properties = response.getProperties("workflow");
                    }
                }

            }
            else
            {
                throw new Exception("Unable to create preview submission packet, bad encoder");
            }

            Properties submission = new Properties();
            // The name gets the same "PREVIEW_" prefix as the output file. The priority is fixed
            // at 9999 instead of coming from a caller.
            submission.set("name", "PREVIEW_" + submissionName);
            Properties setWorkflowRequest = new Properties();
            setWorkflowRequest.set("node-id", UserDataHelper.Instance.LocalNodeID);
            setWorkflowRequest.set("client-id", UserDataHelper.Instance.ClientID);
            setWorkflowRequest.set("submission", submission);

            {
                Properties capabilities = new Properties();
                capabilities.set("node-id", UserDataHelper.Instance.LocalNodeID);
                properties.set("capabilities", capabilities);
                properties.set_create_referenced("configuration{priority}",
                    new PropertyInt(9999));
            }

            setWorkflowRequest.set("workflow", properties);

            Properties setWorkflowResponse = AppHelperDataProvider.Instance.SendCommand("submission.set.workflow", setWorkflowRequest);
            if (setWorkflowResponse.hasProperty("error"))
            {
                throw new Exception("Unable to create preview submission packet: " + setWorkflowResponse.getString("error", ""));
            }
            submission = setWorkflowResponse.getProperties("submission");

            // The source is attached according to the root type. A dummy root gets a one-file list
            // built from PreviewManager's default source, and here a refused share throws instead
            // of only being logged.
            if (rootNode.DataContext is EditorCanvas.DummyDataContext)
            {
                Properties inputFile = new Properties();
                Properties file = new Properties();

                file.set("target", "wtid:task/regular/localize/1.0#localizer>port:source-url#conf");
                file.set("url", UrlModel.FileUrlFromPath(PreviewManager.DefaultPreviewSource));
                // The dummy file entry gets ftp-ssl-mode 1, the same value used as the default for
                // a real file below.
                file.set("ftp-ssl-mode", 1);
                string url = file.getString("url", String.Empty);


                string msgStr = "";

                string fileName = System.IO.Path.GetFileName(url);

                if (!ControlInterfaceManager.Instance.AddShare(url, out msgStr))
                {
                    Console.WriteLine("Error adding '" + url + "' to IOServer: " + msgStr);
                    throw new Exception("Error adding '" + url + "' to IOServer: " + msgStr);
                }
                List<IProperty> propList = new List<IProperty>();
                propList.Add(file);

                inputFile.set("name", "File List");
                inputFile.set("configuration", new Properties());
                inputFile.getProperties("configuration").set("files", new PropertyList(propList));
                inputFile.getProperties("configuration").set("name", "File List");
                request = new Properties();
                request.set("submission", submission);
                request.set("file-source", inputFile.getProperties("configuration"));
                request.set("client-id", UserDataHelper.Instance.ClientID);
                request.set("node-id", UserDataHelper.Instance.LocalNodeID);
                Properties sourceResponse = AppHelperDataProvider.Instance.SendCommand("submission.set.file-source", request);
                if (sourceResponse.hasProperty("error"))
                {
                    throw new Exception(sourceResponse.getString("error", String.Empty));
                }
                submission = sourceResponse.getProperties("submission");

            }
            else if (rootNode.DataContext is SourcePluginConfigurationModel)
            {
                SourcePluginConfigurationModel curSrc = rootNode.DataContext as SourcePluginConfigurationModel;

                Properties file = new Properties();
                // Only the first file is copied into a fresh one-entry list, keeping its URL and
                // ftp-ssl-mode (1 when absent). With an empty file list the single entry sent has
                // no keys at all.
                foreach (Properties firstSource in curSrc.ValuesProperty.getProperties("configuration").getList("files"))
                {
                    file.set("url", firstSource.getString("url", String.Empty));
                    file.set("ftp-ssl-mode", firstSource.getInt("ftp-ssl-mode", 1));

                    string url = firstSource.getString("url", String.Empty);

                    string msgStr = "";

                    string fileName = System.IO.Path.GetFileName(url);

                    if (!ControlInterfaceManager.Instance.AddShare(url, out msgStr))
                    {
                        Console.WriteLine("Error adding '" + url + "' to IOServer: " + msgStr);
                    }

                    file.set("target", "wtid:task/regular/localize/1.0#localizer>port:source-url#conf");
                    break; //allows us to generate thumbnails from muliple source files
                }
                List<IProperty> propList = new List<IProperty>();
                propList.Add(file);
                Properties inputFile = new Properties();
                inputFile.set("name", "File List");
                inputFile.set("configuration", new Properties());
                inputFile.getProperties("configuration").set("files", new PropertyList(propList));
                inputFile.getProperties("configuration").set("name", "File List");
                request = new Properties();
                request.set("submission", submission);
                request.set("file-source", inputFile.getProperties("configuration"));
                request.set("client-id", UserDataHelper.Instance.ClientID);
                request.set("node-id", UserDataHelper.Instance.LocalNodeID);
                Properties sourceResponse = AppHelperDataProvider.Instance.SendCommand("submission.set.file-source", request);
                if (sourceResponse.hasProperty("error"))
                {
                    throw new Exception(sourceResponse.getString("error", String.Empty));
                }
                submission = sourceResponse.getProperties("submission");
            }
            else if (rootNode.DataContext is ImageSequenceSourcePluginConfigurationModel)
            {
                ImageSequenceSourcePluginConfigurationModel curSrc = rootNode.DataContext as ImageSequenceSourcePluginConfigurationModel;
                // Only the first sequence is shared and given the target, but the whole
                // image-sequence configuration is sent.
                foreach (Properties seq in curSrc.ValuesProperty.getProperties("configuration").getList("sequences"))
                {
                    string url = seq.getString("url", String.Empty);
                    string msgStr = "";
                    if (!ControlInterfaceManager.Instance.AddShare(url, out msgStr))
                    {
                        Console.WriteLine("Error adding '" + url + "' to IOServer: " + msgStr);
                    }

                    seq.set("target", "wtid:task/regular/localize/1.0#localizer>port:source-url#conf");
                    break; //allows us to generate thumbnails from muliple sequence frames
                }
                request = new Properties();
                request.set("submission", submission);
                request.set("iseq-source", curSrc.ValuesProperty.getProperties("configuration"));
                request.set("client-id", UserDataHelper.Instance.ClientID);
                request.set("node-id", UserDataHelper.Instance.LocalNodeID);
                Properties sourceResponse = AppHelperDataProvider.Instance.SendCommand("submission.set.iseq-source", request);
                if (sourceResponse.hasProperty("error"))
                {
                    throw new Exception(sourceResponse.getString("error", String.Empty));
                }
                submission = sourceResponse.getProperties("submission");
            }
            else if (rootNode.DataContext is MonitorPluginConfigurationModel)
            {
                // Monitor sources cannot be previewed.
                throw new Exception("Unable to create preview submission packet, no monitor previews");
            }

            request = new Properties();
            request.set("submission", submission);
            request.set("client-id", UserDataHelper.Instance.ClientID);
            request.set("node-id", UserDataHelper.Instance.LocalNodeID);
            // outputFile carries "PREVIEW_" plus previewName and the preview output folder,
            // matching the dest-filename parts and dest-dir-url given to the destination above.
            outputFile = new Properties();
            outputFile.set("filename", "PREVIEW_" + previewName);
            outputFile.set("folder", PreviewManager.DefaultPreviewOutputFolder);
            return request;
        }

        /// <summary>
        /// Registers the packet's shares with the I/O server when it has both "id" and "shares",
        /// then adds the submission to the current cluster. An "error" in the cluster reply throws
        /// with the server's text; on success the reply is returned as-is.
        /// </summary>
        public static Properties SubmitSubmissionPacket(Properties submissionPacket)
        {
            if (submissionPacket.hasProperty("id") && submissionPacket.hasProperty("shares"))
            {
                Properties p = new Properties();
                p.set("id", submissionPacket.getString("id", String.Empty));
                p.set("shares", submissionPacket.getProperty("shares"));
                // For a monitor-sourced submission "share-time" is 60*60*24*365 = 31 536 000, the
                // number of seconds in 365 days.
                if (submissionPacket.getProperties("submission").getProperty("monitor-source") != null)
                {
                    p.set("share-time", 60 * 60 * 24 * 365);
                }
                // The call is synchronous with 30000 as its last argument. Only a null reply
                // counts as failure; the reply's content is not inspected.
                var resp =
                ControlInterfaceManager.Instance.AdminControlInterface.SendSync(
                        Obratia.Outrun.PacketType.Request,
                        "ioserver.add-id-shares",
                        p,
                        30000);

                if (resp == null)
                {
                    throw new Exception("Unable to add shares");
                }
            }
            Properties subPropCompiled = ClusterManagerModel.Instance.CurrentCluster.SendCommandSync("cluster.submission.add", submissionPacket);
            if (subPropCompiled.hasProperty("error"))
            {
                throw new Exception(subPropCompiled.getString("error", String.Empty));
            }
            return subPropCompiled;
        }

        /// <summary>
        /// Method for submitting an MBR workflow, currently only supports htt packages
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="clusterManager"></param>
        /// <param name="submissionName"></param>
        /// <returns></returns>
        public static bool SubmitMBRWorkflowFromGraph(GraphNode rootNode, ClusterDataModel clusterManager, String submissionName, int submissionPriority)
        {
            try
            {
                // An empty or null name becomes the translated untitled name.
                if (String.IsNullOrEmpty(submissionName))
                {
                    submissionName = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("UntitledName");
                }

                Properties mbrProperties = null;
                string neededLicensesString = string.Empty;

                MBRConfigWindow mbrWindow = new MBRConfigWindow();
                // Keyed and valued by destination name, so destinations sharing a name appear
                // once. The dialog's DestinationId is later matched against these names in
                // CreateSubmissionPacket.
                Dictionary<string, string> deploymentTasks = new Dictionary<string, string>();

                foreach (GraphNode encoderNode in rootNode.Children)
                {
                    foreach (GraphNode destinationNode in encoderNode.Children)
                    {
                        if (destinationNode.DataContext is PluginConfigurationModel)
                        {
                            PluginConfigurationModel destination_task = null;
                            
                            destination_task = destinationNode.DataContext as PluginConfigurationModel;                    
                                                       
                            if (!deploymentTasks.ContainsKey(destination_task.Name))
                            {
                                deploymentTasks.Add(destination_task.Name, destination_task.Name);
                            }
                        }
                    }
                }

                mbrWindow.DeploymentTasks = deploymentTasks;
                mbrWindow.ShowDialog();

                if(mbrWindow.OkSelected)
                {
                    // get properties from mbr window, send them to the destination
                    mbrProperties = new Properties();
                    // All three type flags are always written, so CreateSubmissionPacket adds the
                    // MBR task on this path whatever the flag values are.
                    mbrProperties.set("has-type-smooth", mbrWindow.SmoothStreaming);
                    mbrProperties.set("has-type-http", mbrWindow.HttpStreaming);
                    mbrProperties.set("has-type-dash", mbrWindow.DashStreaming);
                    int fragDur;
                    // A fragment duration that does not parse as an integer is left out instead of
                    // rejected. An empty package name is left out too.
                    if (Int32.TryParse(mbrWindow.FragmentDuration, out fragDur))
                    {
                        mbrProperties.set("fragment-duration", fragDur);
                    }
                    if (mbrWindow.PackageName != "")
                    {
                        mbrProperties.set("package-name", mbrWindow.PackageName);
                    }

                    mbrProperties.set("destination-task-id", mbrWindow.DestinationId);

                    Properties request = new Properties();
                    Properties response = new Properties();

                    // The first attempt uses demo mode 0. If the license check finds no host able
                    // to run it and the user agrees, the packet is rebuilt from the graph with
                    // demo mode 2 and finalized again. This path does not set the top-level "demo"
                    // flag that SubmitWorkflowFromGraph sets.
                    Properties submitPkt = CreateSubmissionPacket(rootNode, clusterManager, submissionName, submissionPriority, 0, mbrProperties);
                    submitPkt = FinalizeSubmissionPacket(submitPkt);
                    if (!CheckLicensesSubmissionPacket(submitPkt, out neededLicensesString))
                    {
                        if (!AskForLicenses(neededLicensesString))
                        {
                            return false;
                        }
                        submitPkt = CreateSubmissionPacket(rootNode, clusterManager, submissionName, submissionPriority, 2, mbrProperties);
                        submitPkt = FinalizeSubmissionPacket(submitPkt);
                    }
                    Properties submitResponse = SubmitSubmissionPacket(submitPkt);

                    Console.WriteLine("Submission Returned: " + submitResponse.ToString());
                    // Reached only after a completed submit, so LastSubmisionID changes only on
                    // success.
                    LastSubmisionID = submitResponse.getString("submission-state-id", String.Empty);
                }

            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including validation errors thrown in
                // CreateSubmissionPacket, is shown with the translated prefix (and the message
                // when it has one), logged, and turned into false.
                MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("UnableToSubmitWorkflow") + (String.IsNullOrEmpty(ex.Message) ? "" : ":\n" + ex.Message), "Error");
                Logger.Log(Logger.LogLevel.error, "(Nodehelper) Unable to submit MBR workflow: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method for submitting a standard workflow, handles most workflows without MBR modifications in mind.
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="clusterManager"></param>
        /// <param name="submissionName"></param>
        /// <returns></returns>
        public static bool SubmitWorkflowFromGraph(GraphNode rootNode, ClusterDataModel clusterManager, String submissionName, int submissionPriority)
        {
            try
            {
                if (String.IsNullOrEmpty(submissionName))
                {
                    submissionName = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("UntitledName");
                }
                Properties submitPkt = null;
                string neededLicensesString = string.Empty;
                submitPkt = CreateSubmissionPacket(rootNode, clusterManager, submissionName, submissionPriority, 0);
                submitPkt = FinalizeSubmissionPacket(submitPkt);
                if (!CheckLicensesSubmissionPacket(submitPkt, out neededLicensesString))
                {
                    if (!AskForLicenses(neededLicensesString))
                    {
                        return false;
                    }
                    submitPkt = CreateSubmissionPacket(rootNode, clusterManager, submissionName, submissionPriority, 2);
                    submitPkt.set("demo", true);
                    submitPkt = FinalizeSubmissionPacket(submitPkt);
                }
                // The packet submitted is either the first one or the demo rebuild, never both.
                Properties submitResponse = SubmitSubmissionPacket(submitPkt);

                Console.WriteLine("Submission Returned: " + submitResponse.ToString());
                LastSubmisionID = submitResponse.getString("submission-state-id", String.Empty);
            }
            catch (Exception ex)
            {
                // Any failure, including server "error" replies turned into exceptions, ends here
                // as a message box, a log entry and false.
                MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("UnableToSubmitWorkflow") + (String.IsNullOrEmpty(ex.Message) ? "" : ":\n" + ex.Message), "Error");
                Logger.Log(Logger.LogLevel.error, "(Nodehelper) Unable to submit workflow: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method for submitting a preview.  This will get a series of thumbnail images from a video file
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="clusterManager"></param>
        /// <param name="submissionName"></param>
        /// <param name="outputFile">This is the filename and directory path of the resulting preview image</param>
        /// <returns></returns>
        public static bool SubmitPreviewFromGraph(GraphNode rootNode, GraphNode encoderNode, ClusterDataModel clusterManager, string submissionName, out Properties outputFile)
        {
            // outputFile is set first, so the caller gets an object even when an exception is
            // thrown before CreatePreviewSubmissionPacket assigns it. On failure it carries the
            // error text under "Error".
            outputFile = new Properties();
            try
            {
                Properties submitPkt = null;
                string neededLicensesString = string.Empty;

                // With no encoder given, the root's first child is previewed. A root without
                // children throws and ends in the catch.
                if (encoderNode == null)
                {
                    encoderNode = rootNode.Children[0];
                }

                submitPkt = CreatePreviewSubmissionPacket(rootNode, encoderNode, clusterManager, submissionName, 0, out outputFile);
                submitPkt = FinalizeSubmissionPacket(submitPkt);
                if (!CheckLicensesSubmissionPacket(submitPkt, out neededLicensesString))
                {
                    if (!AskForLicenses(neededLicensesString))
                    {
                        return false;
                    }
                    // The retry rebuilds the whole preview packet, including a new file analysis
                    // and job XML, with demo mode 2 and the top-level "demo" flag set.
                    submitPkt = CreatePreviewSubmissionPacket(rootNode, encoderNode, clusterManager, submissionName, 2, out outputFile);
                    submitPkt.set("demo", true);
                    submitPkt = FinalizeSubmissionPacket(submitPkt);
                }
                Properties submitResponse = SubmitSubmissionPacket(submitPkt);
                Console.WriteLine("Submission Returned: " + submitResponse.ToString());
                LastSubmisionID = submitResponse.getString("submission-state-id", String.Empty);

            }
            catch (Exception ex)
            {
                MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("UnableToSubmitWorkflow") + (String.IsNullOrEmpty(ex.Message) ? "" : ":\n" + ex.Message), "Error");
                Logger.Log(Logger.LogLevel.error, "(Nodehelper) Unable to submit preview workflow: " + ex.Message);
                outputFile.set("Error", "(Nodehelper) Unable to submit preview workflow: " + ex.Message);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the demo-mode question, owned by the main window, with the needed-license text.
        /// TrimEnd(null) strips trailing whitespace, such as the line breaks GetLicenseFeedback
        /// ends with.
        /// </summary>
        private static bool AskForLicenses(string neededLicensesString)
        {
            DemoModeQuestionWindow window = new DemoModeQuestionWindow();
            window.Owner = MainApplicationWindow.Instance;
            window.LicData = neededLicensesString.TrimEnd(null);

            // ShowDialog returns a nullable bool. Only an explicit true counts as agreement; false
            // or null both mean no.
            bool? response = window.ShowDialog();
            return response != null && (bool)response;
        }

        /// <summary>
        /// Returns true as soon as any host in "results" reports "later" with "able" true. A host
        /// entry that is not a property set or lacks "later" throws inside the try and is skipped.
        /// With no "results", or no able host, the result is false.
        /// </summary>
        private static bool CanSubmissionPacketRunNow(Properties licenceRequirementsQueryResult)
        {
            if (licenceRequirementsQueryResult.hasProperty("results"))
            {
                Properties results = licenceRequirementsQueryResult.getProperties("results");
                Console.WriteLine("-------------------------");
                foreach (KeyValuePair<string, IProperty> node in results.getDict())
                {
                    try
                    {
                        Properties data = (node.Value as Properties);
                        if (data.getProperties("later").getBoolean("able", false))
                        {
                            Console.WriteLine("Host: " + node.Key + " is able to run this later, later could be now");
                            return true;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gathers the license requirements of the workflow and of each of its tasks into one
        /// constraint database, then asks the cluster whether any host can run them. With no
        /// requirements at all it returns true without asking. Otherwise it returns the query's
        /// answer and builds the text for the user.
        /// </summary>
        private static bool CheckLicensesSubmissionPacket(Properties submissionPacket, out string neededLicensesString)
        {
            neededLicensesString = String.Empty;
            ConstraintDb constraintsInWorkflow = null;
            ConstraintDb constraintsInUse = new ConstraintDb();
            // The packet must hold "submission" with a "workflow" that has a "tasks" list; these
            // lookups run before any check.
            List<IProperty> tasks = submissionPacket.getProperties("submission").getProperties("workflow").getList("tasks");

            if (submissionPacket.getProperties("submission").getProperties("workflow").hasProperty("license-requirements"))
            {
                ConstraintDb licReqProntodb = (ConstraintDb)submissionPacket.getProperties("submission").getProperties("workflow").getConstraint("license-requirements");
                foreach (KeyValuePair<string, KeyValuePair<Constraint, bool>> constraint in licReqProntodb.getConstraintMap())
                {
                    Console.WriteLine("Lic Req: " + constraint.Key);

                    try
                    {
                        // The stored flag is the negation of the packet's flag. An Add that throws
                        // is logged as an already-present license and skipped.
                        constraintsInUse.Add(constraint.Key, constraint.Value.Key, !(constraint.Value.Value));
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Lic already in db: " + constraint.Key);
                    }
                }
            }

            // Task-level requirements go into the same database as the workflow-level ones, so a
            // task repeating a workflow requirement goes through the same catch.
            foreach (Properties task in tasks)
            {
                if (task.hasProperty("license-requirements"))
                {
                    ConstraintDb licentaskdb = (ConstraintDb)task.getConstraint("license-requirements");
                    foreach (KeyValuePair<string, KeyValuePair<Constraint, bool>> constraint in licentaskdb.getConstraintMap())
                    {
                        Console.WriteLine("Lic Req: " + constraint.Key);

                        try
                        {
                            constraintsInUse.Add(constraint.Key, constraint.Value.Key, !(constraint.Value.Value));
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Lic already in db: " + constraint.Key);
                        }
                    }
                }

            }
            // Starts as true, so a packet without requirements counts as runnable now and leaves
            // neededLicensesString empty.
            bool canSubmitNow = true;
            List<string> neededLicenses = new List<string>();

            constraintsInWorkflow = constraintsInUse;
            if (submissionPacket != null && constraintsInWorkflow.getConstraintMap().Count > 0)
            {
                Properties properties5 = new Properties();
                properties5.set("query", new PropertyConstraint(constraintsInWorkflow));

                // The query goes to the current cluster synchronously. Its reply feeds both the
                // run-now decision and the feedback text.
                Properties query = Obratia.Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster.SendCommandSync("cluster.license.query", properties5);

                canSubmitNow = CanSubmissionPacketRunNow(query);

                neededLicensesString = GetLicenseFeedback(query, out neededLicenses);
            }
            return canSubmitNow;
        }

        /// <summary>
        /// Finalizing is a server round trip whose reply becomes the packet. No "error" check is
        /// done here.
        /// </summary>
        private static Properties FinalizeSubmissionPacket(Properties submissionPacket)
        {
            return AppHelperDataProvider.Instance.SendCommand("submission.finalize", submissionPacket);
        }

        /// <summary>
        /// Builds the text for the demo-mode dialog from the license query reply. For each host
        /// whose "later" has "license-summaries", it adds a heading, one bullet per summary, then a
        /// "Details:" section naming each plugin and its license. Hosts without summaries add
        /// nothing, and a host whose data is malformed is skipped by the empty catch.
        /// </summary>
        private static string GetLicenseFeedback(Properties licenceRequirementsQueryResult, out List<string> neededLicenses)
        {
            string rString = String.Empty;
            neededLicenses = new List<string>();

            if (licenceRequirementsQueryResult.hasProperty("results"))
            {
                Properties results = licenceRequirementsQueryResult.getProperties("results");
                Console.WriteLine("-------------------------");
                foreach (KeyValuePair<string, IProperty> node in results.getDict())
                {
                    try
                    {
                        Properties data = (node.Value as Properties);
                        if (data.getProperties("later").hasProperty("license-summaries"))
                        {
                            // The heading names the machine when the reply covers more than one
                            // host. With a single host it addresses the user when that host is
                            // this node, and names the machine otherwise.
                            if (results.getDict().Count > 1)
                            {
                                rString += "Machine " + node.Key + " needs one of one of the following: ";
                            }
                            else if (node.Key.Equals(UserDataHelper.Instance.LocalNodeID))
                            {
                                rString += "You need one of the following: "; 
                            }
                            else
                            {
                                rString += "Machine " + node.Key + " one of one of the following: ";                                
                            }
                            // The heading is followed by a line break before the first summary.
                            string seperator = "";
                            rString += Environment.NewLine;
                            List<IProperty> propertyList = data.getProperties("later").getList("license-summaries");
                            int summaryCount = 0;
                            foreach (IProperty item in propertyList)
                            {
                                // separator gains one line break after every summary, so the
                                // second summary is preceded by one line break and the third by
                                // two.
                                rString += seperator;
                                // A summary such as [A, B, C] loses its brackets and is split on
                                // commas into "A", " B" and " C", so licenseCount is 2. The loop
                                // builds "• A license for A with the B and C options". A one-item
                                // summary gives "• A license for A" with no option word.
                                string[] bletch = item.ToString().Replace("[", "").Replace("]", "").Split(',');
                                int licenseCount = bletch.Length - 1;
                                string andOr = string.Empty;
                                int count = 0;
                                foreach (string lic in bletch)
                                {
                                    if (count == 0)
                                    {
                                        andOr = "• A license for ";
                                    }
                                    else if (count == 1)
                                    {
                                        andOr = " with the";
                                    }
                                    else if (bletch.Length == count + 1)
                                    {
                                        andOr = " and";
                                    }
                                    else
                                    {
                                        andOr = ",";
                                    }
                                    rString += andOr + lic;
                                    count++;
                                }
                                if (licenseCount == 1)
                                {
                                    rString += " option";
                                }
                                else if (licenseCount > 1)
                                {
                                    rString += " options";
                                }
                                // A period closes the last summary and a comma closes every
                                // earlier one.
                                if (propertyList.Count == summaryCount + 1)
                                {
                                    rString += ".";
                                }
                                else
                                {
                                    rString += ",";
                                }                               
                                seperator += Environment.NewLine;
                                summaryCount++;
                            }
                            rString += Environment.NewLine + Environment.NewLine;

                            // Each plugin's licenses are joined with " or ". A plugin whose joined
                            // text is exactly "Episode" is left out. The first shown plugin opens
                            // a "Details:" line, later ones follow a comma and line break, and
                            // every shown license string is added to neededLicenses. A plugin
                            // value that is not a PropertyList throws and is skipped.
                            Dictionary<string, IProperty> plugins = data.getProperties("later").getProperties("license-details").getDict();
                            int pluginCount = 0;
                            bool licAdded = false;
                            foreach (KeyValuePair<string, IProperty> item in plugins)
                            {
                                try
                                {
                                    bool showPlugin = true;
                                    string licString = string.Empty;
                                    seperator = string.Empty;
                                    foreach (IProperty newprop in (item.Value as PropertyList).Value)
                                    {
                                        licString += seperator + newprop.ToString().Replace("[", "").Replace("]", "");
                                        seperator = " or ";
                                    }
                                    if (licString.Equals("Episode"))
                                    {
                                        neededLicenses.Contains(licString);
                                        showPlugin = false;
                                    }
                                    if (showPlugin)
                                    {
                                        if (licAdded)
                                        {
                                            rString += ("," + Environment.NewLine);
                                        }
                                        else
                                        {
                                            rString += "Details:" + Environment.NewLine;
                                        }
                                        licAdded = true;
                                        rString += "• The " + item.Key + " requires the " + licString + " license";
                                        neededLicenses.Add(licString);
                                    }
                                    pluginCount++;
                                }
                                catch
                                {
                                }
                            }
                            // The details list is closed with a period only when at least one
                            // plugin was shown. Two line breaks then separate this host from the
                            // next.
                            if (licAdded)
                            {
                                rString += "." + Environment.NewLine;
                            }
                            rString += Environment.NewLine;
                            rString += Environment.NewLine;
                        }
                    }
                    catch
                    {
                    }

                }
                Console.WriteLine("-------------------------");
            }

            return rString;
        }

        /// <summary>
        /// Reports whether the workflow's first task that has a "configuration" contains "clips";
        /// later tasks are not examined. Example: tasks [no configuration, configuration without
        /// clips, configuration with clips] give false, because the second task decides.
        /// </summary>
        public static bool ContainsEDL(Properties configurationProperties)
        {
            if (configurationProperties.hasProperty("workflow"))
            {
                Properties workflow = configurationProperties.getProperties("workflow");
                if (workflow.hasProperty("tasks"))
                {
                    List<IProperty> list = workflow.getList("tasks");
                    foreach (Properties task in list)
                    {
                        if (task.hasProperty("configuration"))
                        {
                            Properties taskConfig = task.getProperties("configuration");
                            return taskConfig.hasProperty("clips");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The first file in a file source that has a "url" decides, by whether that URL contains
        /// "+iseq", and the "iseq-source" key is then not checked. Only when that test decides
        /// nothing does an "iseq-source" key give true.
        /// </summary>
        private static bool ContainsISEQ(Properties configurationProperties)
        {
            if (configurationProperties.hasProperty("file-source"))
            {
                Properties source = configurationProperties.getProperties("file-source");
                if (source.hasProperty("files"))
                {
                    List<IProperty> list = source.getList("files");
                    foreach (Properties file in list)
                    {
                        if (file.hasProperty("url"))
                        {
                            return file.getString("url", "").Contains("+iseq");
                        }
                    }
                }
            }
            if (configurationProperties.hasProperty("iseq-source"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// As in ContainsEDL, the first task with a "plugin-id" decides: the result is true only if
        /// that id contains "task/regular/mbr".
        /// </summary>
        private static bool ContainsMBR(Properties configurationProperties)
        {
            if (configurationProperties.hasProperty("workflow"))
            {
                Properties workflow = configurationProperties.getProperties("workflow");
                if (workflow.hasProperty("tasks"))
                {
                    List<IProperty> list = workflow.getList("tasks");
                    foreach (Properties task in list)
                    {
                        if (task.hasProperty("plugin-id"))
                        {
                            return task.getString("plugin-id", "").Contains("task/regular/mbr");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same first-task rule as ContainsMBR, matching "task/regular/execute".
        /// </summary>
        private static bool ContainsExecuteTask(Properties configurationProperties)
        {
            if (configurationProperties.hasProperty("workflow"))
            {
                Properties workflow = configurationProperties.getProperties("workflow");
                if (workflow.hasProperty("tasks"))
                {
                    List<IProperty> list = workflow.getList("tasks");
                    foreach (Properties task in list)
                    {
                        if (task.hasProperty("plugin-id"))
                        {
                            return task.getString("plugin-id", "").Contains("task/regular/execute");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same first-task rule as ContainsMBR, matching "task/regular/mail".
        /// </summary>
        private static bool ContainsMailTask(Properties configurationProperties)
        {
            if (configurationProperties.hasProperty("workflow"))
            {
                Properties workflow = configurationProperties.getProperties("workflow");
                if (workflow.hasProperty("tasks"))
                {
                    List<IProperty> list = workflow.getList("tasks");
                    foreach (Properties task in list)
                    {
                        if (task.hasProperty("plugin-id"))
                        {
                            return task.getString("plugin-id", "").Contains("task/regular/mail");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rejects configurations the editor will not load, checking EDL, MBR, execute and mail in
        /// that order. The first match shows its warning and returns false, so at most one box
        /// appears, and BuildGraphFromSubmission then stops before the canvas is cleared.
        /// </summary>
        private static bool ValidateConfiguration(Properties configurationProperties)
        {
            if (ContainsEDL(configurationProperties))
            {
                MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadConfigurationErrorEDL"), TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadErrorCaption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (ContainsMBR(configurationProperties))
            {
                // The MBR warning uses a fixed caption string, where the other three use the
                // translated "LoadErrorCaption" resource.
                MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadConfigurationErrorMBR"), "Load Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (ContainsExecuteTask(configurationProperties))
            {
                MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadConfigurationErrorExecute"), TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadErrorCaption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (ContainsMailTask(configurationProperties))
            {
                MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadConfigurationErrorMail"), TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LoadErrorCaption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }
    }
}
