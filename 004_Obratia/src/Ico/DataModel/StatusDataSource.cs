/*
 * Keeps a live cache of monitor and workflow state for one target node, filled by status commands
 * sent through ClientProxyDataProvider and by updates that callers push in. Start launches one
 * long-lived worker that drains a shared queue, and a second worker that requests the initial
 * status and queues the replies. Every reply, clear request and control marker goes through
 * EnqueueStatusUpdate, so the monitor and workflow dictionaries are changed only by the queue
 * worker, one item at a time and in queue order. Task details for cached workflows are fetched in
 * batches by short-lived workers whose results go back into the same queue. Stop queues a marker
 * that ends the worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
  public class StatusDataSource : IDisposable
  {
    /// <summary>
    /// FIFO of update baskets, also used as the lock object guarding both the queue and the signal
    /// that goes with it.
    /// </summary>
    private Queue _inputQueue = new Queue();
    /// <summary>
    /// Auto-reset, so one Set wakes the worker once; several Sets before a wake merge into one,
    /// which is harmless because each wake drains every queued item.
    /// </summary>
    private AutoResetEvent _inputSignal = new AutoResetEvent(false);
    /// <summary>
    /// The worker started by the latest Start; the stop-processing branch compares it with the
    /// finishing worker to decide who owns the remaining queue.
    /// </summary>
    private BackgroundWorker _inputWorker = null;
    private bool _isPaused = false;
    /// <summary>
    /// Keyed by monitor id and changed only inside ProcessInputQueue, so event handlers run on the
    /// worker thread with the queue lock held.
    /// </summary>
    private Dictionary<string, MonitorState> _monitors = new Dictionary<string, MonitorState>();
    private Obratia.Outrun.Properties _targetNodeInfo = null;
    private Dictionary<string, WorkflowState> _workflows = new Dictionary<string, WorkflowState>();

    public delegate void NewMonitorStateHandler(MonitorState ms);
    public delegate void NewTaskStateHandler(TaskState ts);
    public delegate void NewWorkflowStateHandler(WorkflowState ws);
    public delegate void StatusHasInitializedHandler();

    public event NewMonitorStateHandler OnNewMonitorState;
    public event NewTaskStateHandler OnNewTaskState;
    public event NewWorkflowStateHandler OnNewWorkflowState;
    public event StatusHasInitializedHandler OnStatusInitialized;

    /// <summary>
    /// Only sets up state; nothing is fetched until Start is called.
    /// </summary>
    public StatusDataSource()
    {
      this.TargetNodeInfo = new Obratia.Outrun.Properties();
      this.IsRunning = false;
      this.IsPaused = false;
    }

    /// <summary>
    /// Runs Stop through Dispose, so a source that is still running queues its stop marker when it
    /// is finalized.
    /// </summary>
    ~StatusDataSource()
    {
      this.Dispose();
    }

    public bool IsPaused
    {
      get { return _isPaused; }
      // While paused the worker takes wake signals but goes back to waiting, so on unpause the
      // signal is set again if items piled up, or they would sit until the next enqueue.
      set
      {
        if (value != _isPaused)
        {
          _isPaused = value;
          if (!_isPaused)
          {
            lock (_inputQueue)
            {
              if (_inputQueue.Count > 0)
              {
                _inputSignal.Set();
              }
            }
          }
        }
      }
    }

    public bool IsRunning { get; private set; }

    public Obratia.Outrun.Properties TargetNodeInfo
    {
      get { return _targetNodeInfo; }
      // A null value, or one equal to the current value under TargetNodeInfoIsEqual, is ignored;
      // otherwise the host string is rewritten in place on the passed object to the form
      // ParseIPAddress returns, and kept as is if parsing yields null.
      set
      {
        if (value != null && !StatusDataSource.TargetNodeInfoIsEqual(value, _targetNodeInfo))
        {
          if (value.hasProperty("host"))
          {
            System.Net.IPAddress ipAddr = ClusterConnection.ParseIPAddress(value.getString("host", String.Empty));
            if (null != ipAddr)
            {
              value.set("host", ipAddr.ToString());
            }
          }
          _targetNodeInfo = value;
        }
      }
    }

    /// <summary>
    /// Queued rather than done at once so the dictionary is changed only by the queue worker; the
    /// entry is removed and disposed when the marker is reached.
    /// </summary>
    public void ClearWorkflow(string id)
    {
      Obratia.Outrun.Properties basket = new Obratia.Outrun.Properties();
      basket.set("clear-workflow", id);
      this.EnqueueStatusUpdate(basket);
    }

    /// <summary>
    /// Only stops the source; the AutoResetEvent is not closed here.
    /// </summary>
    public void Dispose()
    {
      this.Stop();   
    }

    /// <summary>
    /// Updates are dropped without notice while the source is not running, so Start must set
    /// IsRunning before it queues anything.
    /// </summary>
    public void EnqueueStatusUpdate(Obratia.Outrun.Properties update)
    {
      if (this.IsRunning)
      {
        lock (_inputQueue)
        {
          _inputQueue.Enqueue(update);
          _inputSignal.Set();
        }
      }
    }

    /// <summary>
    /// Runs on its own background worker and returns at once; results arrive later through the
    /// queue and the events.
    /// </summary>
    public void GetAllHistory()
    {
      BackgroundWorker bw = new BackgroundWorker();
      bw.DoWork += new DoWorkEventHandler(DoGetAllHistory);
      bw.RunWorkerAsync(this);
    }

    /// <summary>
    /// A second call while running does nothing. IsRunning is set first so the two clear markers
    /// are accepted, and they are queued before the initializer starts, so stale entries are
    /// cleared before fresh status is applied.
    /// </summary>
    public void Start() 
    {
      if (this.IsRunning)
      {
        return;
      }
      this.IsRunning = true;
      _inputWorker = new BackgroundWorker();
      _inputWorker.DoWork += new DoWorkEventHandler(ProcessInputQueue);
      _inputWorker.RunWorkerAsync(this);
      this.ClearMonitors();
      this.ClearWorkflows();
      BackgroundWorker bw = new BackgroundWorker();
      bw.DoWork += new DoWorkEventHandler(InitializeStatusInfo);
      bw.RunWorkerAsync(this);
   }

    /// <summary>
    /// The clear markers and the stop marker are queued while IsRunning is still true, so the
    /// worker clears both caches before it exits; _inputWorker is nulled so that worker later
    /// empties the queue when it reaches the marker.
    /// </summary>
    public void Stop()
    {
      if (!this.IsRunning)
      {
        return;
      }
      this.ClearWorkflows();
      this.ClearMonitors();
      Obratia.Outrun.Properties basket = new Obratia.Outrun.Properties();
      basket.set("stop-processing", true);
      EnqueueStatusUpdate(basket);
	    this.IsRunning = false;
      _inputWorker = null;
    }

    /// <summary>
    /// Compares six settings, each with a default when missing, so a missing port and an empty port
    /// count as equal; if either side is null the result is false, even when both are.
    /// </summary>
    public static bool TargetNodeInfoIsEqual(Obratia.Outrun.Properties a, Obratia.Outrun.Properties b)
    {
      if (a == null || b == null)
      {
        return false;
      }
      if (a.getBoolean("persistent", false) != b.getBoolean("persistent", false))
      {
        return false;
      }
      if (a.getString("iid", String.Empty) != b.getString("iid", String.Empty))
      {
        return false;
      }
      if (a.getString("host", String.Empty) != b.getString("host", String.Empty))
      {
        return false;
      }
      if (a.getString("port", String.Empty) != b.getString("port", String.Empty))
      {
        return false;
      }
      if (a.getString("cluster-name", String.Empty) != b.getString("cluster-name", String.Empty))
      {
        return false;
      }
      if (a.getInt("timeout", 0) != b.getInt("timeout", 0))
      {
        return false;
      }
      return true;
    }

    private void ClearMonitors()
    {
      Obratia.Outrun.Properties basket = new Obratia.Outrun.Properties();
      basket.set("clear-monitors", true);
      EnqueueStatusUpdate(basket);
    }

    private void ClearWorkflows()
    {
      Obratia.Outrun.Properties basket = new Obratia.Outrun.Properties();
      basket.set("clear-workflows", true);
      EnqueueStatusUpdate(basket);
    }

    /// <summary>
    /// Asks only for finished workflows, then asks again for task history with the finished filter
    /// removed. The update marker is queued after both replies so that, when the worker reaches it,
    /// the finished workflows are already cached. Any failure ends the run without notice, and
    /// replies already queued stay queued.
    /// </summary>
    private static void DoGetAllHistory(object sender, DoWorkEventArgs e)
    {
      StatusDataSource src = e.Argument as StatusDataSource;
      if (src == null)
      {
        return;
      }
      try
      {
        Obratia.Outrun.Properties requestProps = new Obratia.Outrun.Properties();
        requestProps.set("target-node-info", src.TargetNodeInfo);

        // Get Workflow status
        requestProps.set("only-finished", true);
        Obratia.Outrun.Properties statusProps = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.status.workflows2", requestProps);
        src.EnqueueStatusUpdate(statusProps);

        // Get Task status
        requestProps.remove("only-finished");
        requestProps.set("history", true);
        statusProps = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.status.tasks2", requestProps);
        src.EnqueueStatusUpdate(statusProps);

        // Now update the missing Task status
        Obratia.Outrun.Properties workflowTaskUpdateProps = new Obratia.Outrun.Properties();
        workflowTaskUpdateProps.set("update-workflow-task-information", "only-finished");
        src.EnqueueStatusUpdate(workflowTaskUpdateProps);
      }
      catch
      {
        // Eat it for now
      }
    }

    /// <summary>
    /// Expects an object array holding the source, then the id list, as built by
    /// UpdateWorkflowList; anything else makes it return without a request.
    /// </summary>
    private static void DoUpdateWorkflowList(object sender, DoWorkEventArgs e)
    {
      object[] args = e.Argument as object[];
      if (args == null)
      {
        return;
      }
      StatusDataSource src = args[0] as StatusDataSource;
      List<string> ids = args[1] as List<string>;
      if (src == null || ids == null)
      {
        return;
      }

      // Build the workflow-task request
      Obratia.Outrun.Properties requestProps = new Obratia.Outrun.Properties();

      // Build the workflow info
      List<Obratia.Outrun.IProperty> workflowIDs = new List<IProperty>();
      foreach (string wid in ids)
      {
        workflowIDs.Add(new PropertyString(wid));
      }
      // Each id is wrapped as a string property so the list can travel inside the request basket.
      requestProps.set("workflow-ids", new PropertyList(workflowIDs));

      // Finally the target node
      requestProps.set("target-node-info", src.TargetNodeInfo);

      // Get the workflow-task data
      Obratia.Outrun.Properties statusProps = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.status.tasks2", requestProps);
      src.EnqueueStatusUpdate(statusProps);
    }

    /// <summary>
    /// Every request carries receive-updates, and the running filter is removed before the finished
    /// filter is set so the second workflows request is not sent with both. Because the queue is
    /// FIFO with one consumer, each update marker is processed after the workflow reply queued just
    /// before it. The initialized marker goes last, so OnStatusInitialized fires after all of these
    /// replies are applied, though batch task replies started by the markers may still be on their
    /// way.
    /// </summary>
    private static void InitializeStatusInfo(object sender, DoWorkEventArgs e)
    {
      Logger.Log(Logger.LogLevel.kDebug, "--->>> InitializeStatusInfo enter");
      StatusDataSource src = e.Argument as StatusDataSource;
      if (src == null)
      {
        return;
      }
      try
      {
        Obratia.Outrun.Properties requestProps = new Obratia.Outrun.Properties();
        requestProps.set("target-node-info", src.TargetNodeInfo);
        requestProps.set("receive-updates", true);
        
        // Get the monitor info
        Obratia.Outrun.Properties statusProps = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.status.monitors", requestProps);
        src.EnqueueStatusUpdate(statusProps);

        // Get the Task Info
        statusProps = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.status.tasks2", requestProps);
        src.EnqueueStatusUpdate(statusProps);

        // Get the Workflow status for the running workflows
        requestProps.set("only-running", true);
        statusProps = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.status.workflows2", requestProps);
        src.EnqueueStatusUpdate(statusProps);

        // Now update the missing Task status for the running workflows
        Obratia.Outrun.Properties workflowTaskUpdateProps = new Obratia.Outrun.Properties();
        workflowTaskUpdateProps.set("update-workflow-task-information", "only-running");
        src.EnqueueStatusUpdate(workflowTaskUpdateProps);

        // Get the Workflow status for the finished workflows
        requestProps.remove("only-running");
        requestProps.set("only-finished", true);
        statusProps = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.status.workflows2", requestProps);
        src.EnqueueStatusUpdate(statusProps);

        // Now update the missing Task status for the finished workflows
        workflowTaskUpdateProps = new Obratia.Outrun.Properties();
        workflowTaskUpdateProps.set("update-workflow-task-information", "only-finished");
        src.EnqueueStatusUpdate(workflowTaskUpdateProps);

        // Let the UI know we have completed
        Obratia.Outrun.Properties basket = new Obratia.Outrun.Properties();
        basket.set("on-status-initialized", true);
        src.EnqueueStatusUpdate(basket);
      }
      catch
      {
        // Eat it for now
      }
      Logger.Log(Logger.LogLevel.kDebug, "<<<--- InitializeStatusInfo exit");
    }

    /// <summary>
    /// Runs until it reaches a stop-processing marker. Each pass waits for the signal, waits again
    /// while paused, then drains the whole queue under the lock, so calls to EnqueueStatusUpdate
    /// from other threads block until the drain ends. Anything dequeued that is not a Properties
    /// basket is skipped.
    /// </summary>
    private static void ProcessInputQueue(object sender, DoWorkEventArgs e)
    {
      StatusDataSource src = e.Argument as StatusDataSource;
      if (src == null)
      {
        return;
      }
      while (true)
      {
        // Look for stuff in the queue and deal with it -- or wait a while
        try
        {
          do
          {
            src._inputSignal.WaitOne();
          } while (src.IsPaused);
          lock (src._inputQueue)
          {
            while (src._inputQueue.Count > 0)
            {
              Obratia.Outrun.Properties update = src._inputQueue.Dequeue() as Obratia.Outrun.Properties;
              if (update != null)
              {
                // The checks run in a fixed order and only the first key found is acted on, so a
                // basket carrying both statuses and monitors is handled only as workflow status.
                if (update.hasProperty("statuses"))
                {              
                  // This is the completed workflows and tasks set
                  src.ProcessWorkflowStatusDictionary(update.getProperty("statuses") as Obratia.Outrun.Properties);
                }
                else if (update.hasProperty("workflows"))
                {
                  // This is workflow and task status updates
                  src.ProcessWorkflowStatusDictionary(update.getProperty("workflows") as Obratia.Outrun.Properties);
                }
                else if (update.hasProperty("monitors"))
                {
                  // This is monitor status updates
                  src.ProcessMonitorInfo(update.getProperty("monitors") as Obratia.Outrun.Properties);
                }
                else if (update.hasProperty("clear-monitors"))
                {
                  // Clear the monitor cache
                  foreach (string mon in src._monitors.Keys)
                  {
                    MonitorState ms = null;
                    if (src._monitors.TryGetValue(mon, out ms))
                    {
                      ms.Dispose();
                    }
                  }
                  src._monitors.Clear();
                }
                else if (update.hasProperty("clear-workflows"))
                {
                  // Clear the workflow cache
                  if (update.hasProperty("workflow-ids"))
                  {
                    // Entries named here are disposed but stay in the dictionary; only the no-id
                    // branch empties it.
                    List<Obratia.Outrun.IProperty> wids = update.getList("workflow-ids");
                    foreach (Obratia.Outrun.IProperty wid in wids)
                    {
                      if (wid.kind() == Obratia.Outrun.PropertyKind.kString)
                      {
                        string id = (wid as Obratia.Outrun.PropertyString).Value;
                        WorkflowState ws = null;
                        if (src._workflows.TryGetValue(id, out ws))
                        {
                          ws.Dispose();
                        }
                      }
                    }
                  }
                  else
                  {
                    foreach (string wid in src._workflows.Keys)
                    {
                      WorkflowState ws = null;
                      if (src._workflows.TryGetValue(wid, out ws))
                      {
                        ws.Dispose();
                      }
                    }
                    src._workflows.Clear();
                  }
                }
                else if (update.hasProperty("clear-workflow"))
                {
                  // Clear the workflow cache
                  string id = update.getString("clear-workflow", String.Empty);
                  if (!String.IsNullOrEmpty(id))
                  {
                    WorkflowState ws = null;
                    if (src._workflows.TryGetValue(id, out ws))
                    {
                      src._workflows.Remove(id);
                      ws.Dispose();
                    }
                  }
                }
                else if (update.hasProperty("stop-processing"))
                {
                  // Stop the worker and clear the input queue, unless a newer worker now owns it
                  if (src._inputWorker == null || src._inputWorker == sender)
                  {
                    src._inputQueue.Clear();
                  }
                  else if (src._inputQueue.Count > 0)
                  {
                    // A newer worker shares this queue and signal; setting the signal again makes
                    // sure it drains items this worker leaves behind.
                    src._inputSignal.Set();
                  }
                  // Unless a later Start has already created a new worker over the same queue,
                  // everything still queued behind the stop marker is discarded.
                  return;
                }
                else if (update.hasProperty("on-status-initialized"))
                {
                  // sunk event
                  if (null != src.OnStatusInitialized)
                  {
                    src.OnStatusInitialized();
                  }
                }
                else if (update.hasProperty("update-workflow-task-information"))
                {
                  // This is to request that we update workflow-task information (typically after initial counts)
                  string status = update.getString("update-workflow-task-information", String.Empty);

                  List<WorkflowStatus> statusToMatch = null;
                  if (status == "only-finished")
                  {
                    statusToMatch = new List<WorkflowStatus>() { WorkflowStatus.Failed, WorkflowStatus.Idle, WorkflowStatus.Succeeded };                  
                  }
                  else if (status == "only-running")
                  {
                    statusToMatch = new List<WorkflowStatus>() { WorkflowStatus.Running };
                  }

                  if (statusToMatch != null)
                  {
                    // Gather some work
                    List<string> workflowsToUpdate = new List<string>();

                    // Matching ids are sent in batches of ten, each on its own worker; for example
                    // 23 matching workflows give batches of 10, 10 and 3. A copy of the list is
                    // passed because the working list is cleared and reused.
                    foreach (string workflowID in src._workflows.Keys)
                    {
                      if (!String.IsNullOrEmpty(workflowID))
                      {
                        if (statusToMatch == null || statusToMatch.Contains(src._workflows[workflowID].Status))
                        {
                          workflowsToUpdate.Add(workflowID);
                          if (workflowsToUpdate.Count >= 10)
                          {
                            // The batch worker will enqueue its reply, which blocks until this
                            // drain releases the queue lock, so the reply is processed on a later
                            // pass.
                            src.UpdateWorkflowList(new List<string>(workflowsToUpdate));
                            workflowsToUpdate.Clear();
                          }
                        }
                      }
                    }
                    // Sends the leftover partial batch, if any.
                    if (workflowsToUpdate.Count > 0)
                    {
                      src.UpdateWorkflowList(new List<string>(workflowsToUpdate));
                      workflowsToUpdate.Clear();
                    }
                  }                  
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Log it and keep the worker alive for the remaining updates
          Logger.Log(Logger.LogLevel.kDebug, "ProcessInputQueue error: " + ex.Message);
          lock (src._inputQueue)
          {
            if (src._inputQueue.Count > 0)
            {
              src._inputSignal.Set();
            }
          }
        }
      }
    }
    /// <summary>
    /// An empty dictionary for a known id means removal; a known id with content updates the cached
    /// state, and an unknown id is added whatever its content. OnNewMonitorState is raised only for
    /// additions.
    /// </summary>
    private void ProcessMonitorInfo(Obratia.Outrun.Properties monitors)
    {
      if (monitors != null)
      {
        // Walk the monitors
        Dictionary<string, Obratia.Outrun.IProperty> monitorUpdates = monitors.getDict();
        foreach (string monID in monitorUpdates.Keys)
        {
          Obratia.Outrun.Properties monitorProps = monitorUpdates[monID] as Obratia.Outrun.Properties;
          if (monitorProps != null)
          {
            // Find it in the cache
            MonitorState ms = null;
            if (_monitors.TryGetValue(monID, out ms))
            {
              if (monitorProps.getDict().Count > 0)
              {
                // Update it
                ms.UpdateData(monitorProps);
              }
              else
              {
                // Remove it
                if (_monitors.Remove(monID))
                {
                  ms.Dispose();
                }
              }
            }
            else
            {
              // Add it
              ms = new MonitorState(monID, monitorProps);
              _monitors.Add(monID, ms);
              if (OnNewMonitorState != null)
              {
                OnNewMonitorState(ms);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Same rules as ProcessMonitorInfo, except that a known workflow raises OnNewWorkflowState
    /// only when UpdateData returns true, while a new one always raises it. Task states that
    /// UpdateData reports as new are raised one by one after the workflow event.
    /// </summary>
    private void ProcessWorkflowStatusDictionary(Obratia.Outrun.Properties workflows)
    {
      if (workflows != null)
      {
        // Walk the workflows
        Dictionary<string, Obratia.Outrun.IProperty> workflowUpdates = workflows.getDict();
        foreach (string wID in workflowUpdates.Keys)
        {
          Obratia.Outrun.Properties flowProps = workflowUpdates[wID] as Obratia.Outrun.Properties;
          if (flowProps != null)
          {
            // Find it in the cache
            WorkflowState ws = null;
            if (_workflows.TryGetValue(wID, out ws))
            {
              if (flowProps.getDict().Count > 0)
              {
                // Update it
                List<TaskState> newTasks = null;
                // newTasks comes from UpdateData; the null check covers calls that set no list.
                if (ws.UpdateData(flowProps, out newTasks) && OnNewWorkflowState != null)
                {
                  OnNewWorkflowState(ws);
                }
                if (OnNewTaskState != null && newTasks != null)
                {
                  foreach (TaskState ts in newTasks)
                  {
                    OnNewTaskState(ts);
                  }
                  newTasks.Clear();
                }
              }
              else
              {
                // Remove it
                if (_workflows.Remove(wID))
                {
                  ws.Dispose();
                }
              }
            }
            else
            {
              // Add it
              ws = new WorkflowState(wID);
              _workflows.Add(wID, ws);
              List<TaskState> newTasks = null;
              ws.UpdateData(flowProps, out newTasks);
              if (OnNewWorkflowState != null)
              {
                OnNewWorkflowState(ws);
              }
              if (OnNewTaskState != null && newTasks != null)
              {
                foreach (TaskState ts in newTasks)
                {
                  OnNewTaskState(ts);
                }
                newTasks.Clear();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns at once; the request runs on a new background worker whose reply is queued like any
    /// other status update.
    /// </summary>
    private void UpdateWorkflowList(List<string> ids)
    {
      BackgroundWorker bw = new BackgroundWorker();
      bw.DoWork += new DoWorkEventHandler(DoUpdateWorkflowList);
      object[] args = new object[2];
      args[0] = this;
      args[1] = ids;
      bw.RunWorkerAsync(args);
    }
  }
}
