/*
 * Holds the last known values of one monitor entry. The constructor and later UpdateData calls
 * copy the keys present in a properties set and leave absent keys as they were. Only IsRunning and
 * WorkflowPriority raise OnUpdateMonitorState, and only when their value changes. Dispose raises
 * OnDisposeMonitorState so listeners can drop the instance.
 */
using System;
using Obratia.Outrun;
using Obratia.Outrun.Utilities;

namespace Obratia.Ico.DataModel
{
	using Properties = Obratia.Outrun.Properties;
	/// <summary>
	/// The state of one monitor (a watch folder that spawns workflows), as the status stream's
	/// "monitors" dictionary reports it. Each changed value raises OnUpdateMonitorState.
	/// </summary>
	public class MonitorState : IDisposable
	{
		public MonitorState(string id, Properties props)
		{
			MonitorID = id;
			// Runs before any handler can subscribe, so the initial values raise no update events.
			UpdateData(props);
		}

		public delegate void DisposeMonitorStateHandler(MonitorState ms);

		public event DisposeMonitorStateHandler OnDisposeMonitorState;

		public delegate void MonitorStateUpdateHandler(MonitorState ms, string propName, Type propType);

		public event MonitorStateUpdateHandler OnUpdateMonitorState;

		public string MonitorID { get; private set; }

		public string WorkflowID { get; private set; }

		public string Name { get; private set; }

		public string SubmissionName { get; private set; }

		public string URL { get; private set; }

		public DateTime SubmissionTime { get; private set; }

		protected bool _isRunning = false;
		public bool IsRunning
		{
			get { return _isRunning; }
			protected set
			{
				// Equal values are ignored, so repeated status messages with the same running flag
				// raise nothing.
				if (_isRunning != value)
				{
					_isRunning = value;
					if (OnUpdateMonitorState != null) OnUpdateMonitorState(this, "IsRunning", typeof(bool));
				}
			}
		}

		protected long _workflowPriority = 0;
		public long WorkflowPriority
		{
			get { return _workflowPriority; }
			protected set
			{
				if (_workflowPriority != value)
				{
					_workflowPriority = value;
					if (OnUpdateMonitorState != null) OnUpdateMonitorState(this, "WorkflowPriority", typeof(long));
				}
			}
		}

		public void UpdateData(Properties props)
		{
			if (props.hasProperty("workflow-id"))
				WorkflowID = props.getString("workflow-id", string.Empty);
			if (props.hasProperty("name"))
				Name = props.getString("name", string.Empty);
			if (props.hasProperty("submission-name"))
				SubmissionName = props.getString("submission-name", string.Empty);
			if (props.hasProperty("url"))
				URL = props.getString("url", string.Empty);
			if (props.hasProperty("submission-time"))
				SubmissionTime = StatusUtilities.UnixTimeStampToDateTime(props.getInt("submission-time", 0));
			if (props.hasProperty("running"))
				IsRunning = props.getBoolean("running", false);
			if (props.hasProperty("priority"))
				WorkflowPriority = props.getInt("priority", 0);
		}

		public void Dispose()
		{
			// Disposing only notifies listeners; it removes no handlers and releases no other
			// state.
			if (OnDisposeMonitorState != null)
			{
				OnDisposeMonitorState(this);
			}
		}
	}
}
