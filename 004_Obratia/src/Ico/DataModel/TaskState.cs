/*
 * Tracks the live state of one task in a workflow, filled from partial Properties bags, and
 * announces each changed field through OnTaskStateUpdate. The constructor derives a numeric key
 * from the id suffix; UpdateData then copies the keys that are present into setters that fire only
 * on change. Progress is a nested ProgressInfo whose per-field events are folded, through a shared
 * flag, into one Progress notification per UpdateData call. Dispose detaches that subscription and
 * raises OnDisposeTaskState.
 */
using System;
using Obratia.Soa.Extensions;
using Obratia.Outrun;
using Obratia.Outrun.Utilities;


namespace Obratia.Ico.DataModel
{
	using Properties = Obratia.Outrun.Properties;
	public class TaskState : IDisposable
	{
		/// <summary>
		/// The WTID is the text after the last '#'. With no '#', LastIndexOf gives -1, so the whole
		/// id is used; an id ending in '#' gives an empty WTID and parsing is skipped. id must not
		/// be null, because LastIndexOf is called on it outside the try.
		/// </summary>
		public TaskState(WorkflowState workflow, string id)
		{
			_workflow = workflow;
			TaskID = id;
			_wtid = id.Substring(id.LastIndexOf('#') + 1);
			if (!string.IsNullOrEmpty(_wtid))
			{
				try
				{
					// The WTID is read as hexadecimal: "1a" gives 26 and a sort value of 26 / 1E38
					// = 2.6E-37. "FFFFFFFFFFFFFFFF" parses to -1. Text that is not hex, or is too
					// large for a long, throws; the exception is swallowed and both values stay 0.
					_wtidValue = Int64.Parse(_wtid, System.Globalization.NumberStyles.HexNumber);
					_wtidSortValue = (double)_wtidValue / (1E38);
				}
				catch
				{
				}
			}
		}

		public delegate void DisposeTaskStateHandler(TaskState ts);

		public event DisposeTaskStateHandler OnDisposeTaskState;

		public delegate void TaskStateUpdateHandler(TaskState ts, string propName, Type propType);

		public event TaskStateUpdateHandler OnTaskStateUpdate;


		protected long _attempt = 0;
		public long Attempt
		{
			get { return _attempt; }
			protected set
			{
				if (_attempt != value)
				{
					_attempt = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "Attempt", typeof(long));
				}
			}
		}

		protected Nullable<DateTime> _endTime = null;
		public Nullable<DateTime> EndTime
		{
			get { return _endTime; }
			protected set
			{
				if (_endTime != value)
				{
					_endTime = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "EndTime", typeof(DateTime));
				}
			}
		}

        protected bool _hasProgressUpdate = false; // don't want to generate multiple updates for progress if we have a ton of updates .. just once should suffice

		/// <summary>
		/// Kept so that Dispose can remove exactly the delegate that was added.
		/// </summary>
		protected ProgressInfo.ProgressInfoUpdateHandler _pinfoUpdateHandler = null;

		/// <summary>
		/// The initial message is a looked-up resource string, so a new TaskState does not start
		/// with an empty Message.
		/// </summary>
		protected string _message = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("StatusMessage.Idle");

		protected string _nodeID = string.Empty;
		public string NodeID
		{
			get { return _nodeID; }
			protected set
			{
				if (_nodeID != value)
				{
					_nodeID = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "NodeID", typeof(string));
				}
			}
		}

		protected long _priority = 0;
		public long Priority
		{
			get { return _priority; }
			// Priority, SchedulingState, Message and Status have public setters, unlike most
			// properties here, so outside code can change them and still raise OnTaskStateUpdate.
			set
			{
				if (_priority != value)
				{
					_priority = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "Priority", typeof(long));
				}
			}
		}

		protected ProgressInfo _progress;
		public ProgressInfo Progress
		{
			get { return _progress; }
			protected set
			{
				if (_progress != value)
				{
					_progress = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "Progress", typeof(ProgressInfo));
				}
			}
		}

		protected long _schedulingState = 0;
		public long SchedulingState
		{
			get { return _schedulingState; }
			set
			{
				if (_schedulingState != value)
				{
					_schedulingState = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "SchedulingState", typeof(long));
				}
			}
		}

		public string Message
		{
			get { return _message; }
			set
			{
				if (_message != value)
				{
					_message = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "Message", typeof(string));
				}
			}
		}

		protected Nullable<DateTime> _startTime = null;
		public Nullable<DateTime> StartTime
		{
			get { return _startTime; }
			protected set
			{
				if (_startTime != value)
				{
					_startTime = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "StartTime", typeof(DateTime));
				}
			}
		}

		/// <summary>
		/// Returns an empty string unless both times are known; otherwise returns the span as
		/// formatted by TimeSpan.ToString, so a start of 10:00:00 and an end of 10:01:30 give
		/// "00:01:30". It is computed on each read and no update names it, so listeners must
		/// re-read it when StartTime or EndTime is reported.
		/// </summary>
		public string TaskDuration
		{
			get
			{
				TimeSpan ts;
				if ((EndTime != null) && (StartTime != null))
				{
					ts = EndTime.Value - StartTime.Value;
				}
				else
				{
					return "";
				}
				return TimeSpan.FromSeconds(ts.TotalSeconds).ToString();
			}
		}

		protected TaskStatus _status;
		public TaskStatus Status 
		{ 
			get { return _status; } 
			set
			{
				if (_status != value)
				{
					_status = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "Status", typeof(TaskStatus));
				}
			}
		}

		protected StatusLogEntry _statusLog = null;
		public StatusLogEntry StatusLog
		{
			get { return _statusLog; }
			protected set
			{
				if (_statusLog != value)
				{
					_statusLog = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "StatusLog", typeof(StatusLogEntry));
				}
			}
		}

		protected string _taskID = string.Empty;
		public string TaskID
		{
			get { return _taskID; }
			protected set
			{
				if (_taskID != value)
				{
					_taskID = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "TaskID", typeof(string));
				}
			}
		}

		protected string _taskName = string.Empty;
		public string TaskName
		{
			get { return _taskName; }
			protected set
			{
				if (_taskName != value)
				{
					_taskName = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "TaskName", typeof(String));
				}
			}
		}

		protected string _typeName = string.Empty;
		public string TypeName
		{
			get { return _typeName; }
			protected set
			{
				if (_typeName != value)
				{
					_typeName = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "TypeName", typeof(String));
				}
			}
		}

		protected Nullable<DateTime> _updateTimeStamp = null;
		public Nullable<DateTime> UpdateTimeStamp
		{
			get { return _updateTimeStamp; }
		}

		protected string _userName = string.Empty;
		public string UserName
		{
			get { return _userName; }
			protected set
			{
				if (_userName != value)
				{
					_userName = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "UserName", typeof(String));
				}
			}
		}

		protected Properties _variables = null;
		public Properties Variables
		{
			get { return _variables; }
			protected set
			{
				if (_variables != value)
				{
					_variables = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "Variables", typeof(Properties));
				}
			}
		}

		protected Properties _providers = null;
		public Properties Providers
		{
			get { return _providers; }
			protected set
			{
				if (_providers != value)
				{
					_providers = value;
					if (OnTaskStateUpdate != null) OnTaskStateUpdate(this, "Providers", typeof(Properties));
				}
			}
		}

		protected WorkflowState _workflow;
		public WorkflowState Workflow
		{
			get { return _workflow; }
		}

		protected string _wtid = string.Empty;
		public string WTID
		{
			get { return _wtid; }
		}

		protected double _wtidSortValue = 0.0;
		public double WTIDSortValue
		{
			get { return _wtidSortValue; }
		}

		protected long _wtidValue = 0;
		public long WTIDValue
		{
			get { return _wtidValue; }
		}

		/// <summary>
		/// As in ProgressInfo.UpdateData, only the keys present are applied, in the order below.
		/// UpdateTimeStamp is refreshed whenever a known key was seen, even if no value changed.
		/// </summary>
		public void UpdateData(Properties props)
		{
			bool hasUpdate = false;

            if (props.hasProperty("name"))
            {
                TaskName = props.getString("name", string.Empty);
                hasUpdate = true;
            }

            if (props.hasProperty("user-name"))
			{
				UserName = props.getString("user-name", string.Empty);
				hasUpdate = true;
			}
            
            if (props.hasProperty("type-name"))
			{
				TypeName = props.getString("type-name", string.Empty);
				hasUpdate = true;
			}

			if (props.hasProperty("status"))
			{
				// The integer is cast straight to TaskStatus, so a number with no matching member
				// is stored as-is.
				Status = (TaskStatus)props.getInt("status", 0);
				hasUpdate = true;
			}

			if (props.hasProperty("priority"))
			{
				Priority = props.getInt("priority", 0);
				hasUpdate = true;
			}

			if (props.hasProperty("progress"))
			{
                // Reset so that only changes from this bag count;
                // ProgressInfo_OnProgressInfoUpdate sets it again if any progress field actually
                // changes.
                _hasProgressUpdate = false;
				if (Progress == null)
				{
					// The ProgressInfo constructor applies its bag before the handler below is
					// attached, so its initial values raise nothing; the flag is set by hand so
					// that this first snapshot still leads to the Progress notification below.
					Progress = new ProgressInfo(props.getProperties("progress"));
					_pinfoUpdateHandler = new ProgressInfo.ProgressInfoUpdateHandler(ProgressInfo_OnProgressInfoUpdate);
					Progress.OnProgressInfoUpdate += _pinfoUpdateHandler;
					_hasProgressUpdate = true;
				}
				else
				{
					// Updated in place, so the Progress reference is unchanged and its setter
					// fires nothing; field changes reach this object only through the flag.
					Progress.UpdateData(props.getProperties("progress"));
				}
				if (_hasProgressUpdate && (OnTaskStateUpdate != null)) OnTaskStateUpdate(this, "Progress", typeof(ProgressInfo));
				hasUpdate = true;
			}

			if (props.hasProperty("scheduling-state"))
			{
				SchedulingState = props.getInt("scheduling-state", 0);
				hasUpdate = true;
			}

			if (props.hasProperty("message"))
			{
				Message = props.getString("message", string.Empty);
				hasUpdate = true;
			}

			if (props.hasProperty("node-id"))
			{
				NodeID = props.getString("node-id", string.Empty);
				hasUpdate = true;
			}

			if (props.hasProperty("attempt"))
			{
				Attempt = props.getInt("attempt", 0);
				hasUpdate = true;
			}

			if (props.hasProperty("start-time"))
			{
				// A value of 0 clears StartTime to null; any other value is converted by
				// StatusUtilities.UnixTimeStampToDateTime. end-time below follows the same rule.
				long val = props.getInt("start-time", 0);
				if (val != 0)
				{
					StartTime = StatusUtilities.UnixTimeStampToDateTime(val);
				}
				else
				{
					StartTime = null;
				}
				hasUpdate = true;
			}

			if (props.hasProperty("end-time"))
			{
				long val = props.getInt("end-time", 0);
				if (val != 0)
				{
					EndTime = StatusUtilities.UnixTimeStampToDateTime(val);
				}
				else
				{
					EndTime = null;
				}
				hasUpdate = true;
			}
			
			if (props.hasProperty("status-log"))
			{
				StatusLog = new StatusLogEntry(props.getProperties("status-log"));
				hasUpdate = true;
			}

			if (props.hasProperty("variables"))
			{
				Variables = props.getProperties("variables");
				hasUpdate = true;
			}

			if (props.hasProperty("providers"))
			{
				Providers = props.getProperties("providers");
				hasUpdate = true;
			}

			if (hasUpdate)
			{
				_updateTimeStamp = DateTime.Now;
			}
		}

		/// <summary>
		/// Ignores which field changed and only records that one did, so that UpdateData raises a
		/// single Progress notification.
		/// </summary>
		protected void ProgressInfo_OnProgressInfoUpdate(ProgressInfo pi, string propName, Type propType)
		{
            _hasProgressUpdate = true;
		}

		#region IDisposable Members

		/// <summary>
		/// Removes the stored handler so the ProgressInfo no longer calls into this object, then
		/// notifies OnDisposeTaskState subscribers.
		/// </summary>
		public void Dispose()
		{
			if (Progress != null)
			{
				if (_pinfoUpdateHandler != null)
				{
					Progress.OnProgressInfoUpdate -= _pinfoUpdateHandler;
				}
			}
			if (OnDisposeTaskState != null)
			{
				OnDisposeTaskState(this);
			}
		}

		#endregion
	}
}
