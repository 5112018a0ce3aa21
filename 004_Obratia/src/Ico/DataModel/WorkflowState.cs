/*
 * Holds the latest known state of one workflow and its tasks, keyed by task ID, built up from
 * Properties messages passed to UpdateData. Each property setter stores a value and raises
 * OnWorkflowStateUpdate only when the new value differs from the old one, so listeners hear about
 * real changes only. UpdateData maps known keys onto those setters, then creates, updates or
 * removes TaskState children and stamps the local update time. Dispose disposes and drops every
 * task before raising OnDisposeWorkflowState.
 */
using System;
using System.Collections.Generic;
using Obratia.Outrun;
using Obratia.Outrun.Utilities;
using System.IO;

namespace Obratia.Ico.DataModel
{
	using Properties = Obratia.Outrun.Properties;
	public class WorkflowState : IDisposable
	{
		public delegate void DisposeWorkflowStateHandler( WorkflowState ws );
		/// <summary>
		/// Raised at the end of Dispose, after all tasks have been disposed and cleared.
		/// </summary>
		public event DisposeWorkflowStateHandler OnDisposeWorkflowState;

		public delegate void WorkflowStateUpdateHandler(WorkflowState ws, string propName, Type propType);
		/// <summary>
		/// The reported type is the underlying type, so the nullable DateTime properties report
		/// typeof(DateTime), not DateTime?.
		/// </summary>
		public event WorkflowStateUpdateHandler OnWorkflowStateUpdate;

		protected DateTime? _endTime = default(DateTime?);
		protected string _inputFile = string.Empty;
		protected string _parentID = string.Empty;
		protected long _schedulingState;
		protected long _seq_nr;
		/// <summary>
		/// Derived from _seq_nr by the SequenceNumber setter; nothing else writes it.
		/// </summary>
		protected double _seq_nr_sort_value;
		protected string _sourceName = string.Empty;
		protected WorkflowSourcetype _sourceType;
		protected long _spawn_priority;
		protected string _spawnValue = string.Empty;
		protected WorkflowStatus _status;
		protected string _submissionClient = string.Empty;
		protected string _submissionHost = string.Empty;
		protected string _submissionName = string.Empty;
		protected DateTime? _submissionTime = default(DateTime?);
		/// <summary>
		/// Owned children: a task is disposed when UpdateData removes it and when this state is
		/// disposed.
		/// </summary>
		protected Dictionary<string, TaskState> _tasks = new Dictionary<string, TaskState>();
		protected DateTime? _time = default(DateTime?);
		/// <summary>
		/// Set only inside UpdateData and without raising OnWorkflowStateUpdate, so listeners are
		/// not told when it moves.
		/// </summary>
		protected DateTime? _updateTimeStamp = default(DateTime?);
		protected string _workflowID = string.Empty;
		protected string _workflowName = string.Empty;

		/// <summary>
		/// Handlers cannot be attached yet, so setting WorkflowID here raises no event; an empty id
		/// leaves the field unchanged.
		/// </summary>
		public WorkflowState( string id )
		{
			this.WorkflowID = id;
		}

		public DateTime? EndTime
		{
			get
			{
				return this._endTime;
			}
			protected set
			{
				// Nullable comparison treats two nulls as equal, so clearing an already empty
				// EndTime raises nothing.
				if ( this._endTime != value )
				{
					this._endTime = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "EndTime", typeof( DateTime ) );
				}
			}
		}

		public string InputFile
		{
			get
			{
				return this._inputFile;
			}
			protected set
			{
				if ( this._inputFile != value )
				{
					this._inputFile = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "InputFile", typeof( string ) );
				}
			}
		}

		public string ParentID
		{
			get
			{
				return this._parentID;
			}
			// Unlike most setters here this one is public, so outside code can change the parent
			// and trigger the update event.
			set
			{
				if ( this._parentID != value )
				{
					this._parentID = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "ParentID", typeof( string ) );
				}
			}
		}

		public long SchedulingState
		{
			get
			{
				return this._schedulingState;
			}
			set
			{
				if ( this._schedulingState != value )
				{
					this._schedulingState = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SchedulingState", typeof( long ) );
				}
			}
		}

		public long SequenceNumber
		{
			get
			{
				return this._seq_nr;
			}
			protected set
			{
				if ( this._seq_nr != value )
				{
					this._seq_nr = value;
					// Dividing by 1e19 keeps every non-negative long below 1 and in the same
					// order, e.g. sequence number 42 gives 4.2e-18.
					this._seq_nr_sort_value = this._seq_nr / 10000000000000000000.0;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SequenceNumber", typeof( long ) );
				}
			}
		}

		public double SequenceNumberSortValue
		{
			get
			{
				return this._seq_nr_sort_value;
			}
		}

		public string SourceName
		{
			get
			{
				return this._sourceName;
			}
			protected set
			{
				if ( this._sourceName != value )
				{
					this._sourceName = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SourceName", typeof( string ) );
				}
			}
		}

		public WorkflowSourcetype SourceType
		{
			get
			{
				return this._sourceType;
			}
			protected set
			{
				if ( this._sourceType != value )
				{
					this._sourceType = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SourceType", typeof( WorkflowSourcetype ) );
				}
			}
		}

		public long SpawnPriority
		{
			get
			{
				return this._spawn_priority;
			}
			protected set
			{
				if ( this._spawn_priority != value )
				{
					this._spawn_priority = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SpawnPriority", typeof( long ) );
				}
			}
		}

		public string SpawnValue
		{
			get
			{
				return this._spawnValue;
			}
			protected set
			{
				if ( this._spawnValue != value )
				{
					this._spawnValue = value;
					// The event fires before InputFile is derived below, so a handler reacting to
					// SpawnValue still sees the old InputFile.
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SpawnValue", typeof( string ) );

					try
					{
						Uri u = new Uri( this._spawnValue );
						if ( !string.IsNullOrEmpty( u.LocalPath ) )
							this.InputFile = System.IO.Path.GetFileName(u.LocalPath);
					}
					catch { /* We don't care much. */ }
				}
			}
		}

		public WorkflowStatus Status
		{
			get
			{
				return this._status;
			}
			protected set
			{
				if ( this._status != value )
				{
					this._status = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "Status", typeof( WorkflowStatus ) );
				}
			}
		}

		public string SubmissionClient
		{
			get
			{
				return this._submissionClient;
			}
			protected set
			{
				if ( this._submissionClient != value )
				{
					this._submissionClient = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SubmissionClient", typeof( string ) );
				}
			}
		}

		public string SubmissionHost
		{
			get
			{
				return this._submissionHost;
			}
			protected set
			{
				if ( this._submissionHost != value )
				{
					this._submissionHost = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SubmissionHost", typeof( string ) );
				}
			}
		}

		public string SubmissionName
		{
			get
			{
				return this._submissionName;
			}
			protected set
			{
				if ( this._submissionName != value )
				{
					this._submissionName = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SubmissionName", typeof( string ) );
				}
			}
		}

		public DateTime? SubmissionTime
		{
			get
			{
				return this._submissionTime;
			}
			protected set
			{
				if ( this._submissionTime != value )
				{
					this._submissionTime = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "SubmissionTime", typeof( DateTime ) );
				}
			}
		}

		public DateTime? Time
		{
			get
			{
				return this._time;
			}
			protected set
			{
				if ( this._time != value )
				{
					this._time = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "Time", typeof( DateTime ) );
				}
			}
		}

		/// <summary>
		/// Read-only; UpdateData sets it from the local clock whenever a message carries at least
		/// one recognized key.
		/// </summary>
		public DateTime? UpdateTimeStamp
		{
			get
			{
				return this._updateTimeStamp;
			}
		}

		public string WorkflowID
		{
			get
			{
				return this._workflowID;
			}
			protected set
			{
				if ( this._workflowID != value )
				{
					this._workflowID = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "WorkflowID", typeof( string ) );
				}
			}
		}

		public string WorkflowName
		{
			get
			{
				return this._workflowName;
			}
			protected set
			{
				if ( this._workflowName != value )
				{
					this._workflowName = value;
					if ( this.OnWorkflowStateUpdate != null )
						this.OnWorkflowStateUpdate( this, "WorkflowName", typeof( string ) );
				}
			}
		}

		/// <summary>
		/// Applies every recognized key in props through the setters, so each changed field raises
		/// its own event. newTasks stays null unless a task ID was seen for the first time. The
		/// return value reports only whether ParentID changed; the internal updated flag only
		/// drives the timestamp.
		/// </summary>
		public bool UpdateData( Obratia.Outrun.Properties props, out List<TaskState> newTasks )
		{
			newTasks = null;
			bool updated = false;
			bool parentIdChanged = false;

			// "time" wins over "spawn-time"; the latter is read only when "time" is absent.
			if ( props.hasProperty( "time" ) )
			{
				this.Time = StatusUtilities.UnixTimeStampToDateTime( props.getInt( "time", 0 ) );
				updated = true;
			}
			else if ( props.hasProperty( "spawn-time" ) )
			{
				this.Time = StatusUtilities.UnixTimeStampToDateTime( props.getInt( "spawn-time", 0 ) );
				updated = true;
			}
			if ( props.hasProperty( "status" ) )
			{
				// The integer is cast without checking, so a number that matches no WorkflowStatus
				// member is stored as is.
				this.Status = (WorkflowStatus)props.getInt( "status", 0 );
				updated = true;
			}
			if ( props.hasProperty( "parent-id" ) )
			{
				string tmp = this.ParentID;
				this.ParentID = props.getString( "parent-id", string.Empty );
				// The old value is captured before the setter runs so a real change can be told
				// apart from a repeat of the same parent.
				parentIdChanged = ( tmp != this.ParentID );
				updated = true;
			}
			if ( props.hasProperty( "workflow-name" ) )
			{
				this.WorkflowName = props.getString( "workflow-name", string.Empty );
				updated = true;
			}
			if ( props.hasProperty( "submission-name" ) )
			{
				this.SubmissionName = props.getString( "submission-name", string.Empty );
				updated = true;
			}
			if ( props.hasProperty( "submission-time" ) )
			{
				this.SubmissionTime = StatusUtilities.UnixTimeStampToDateTime( props.getInt( "submission-time", 0 ) );
				updated = true;
			}
			if ( props.hasProperty( "submission-client" ) )
			{
				this.SubmissionClient = props.getString( "submission-client", string.Empty );
				updated = true;
			}
			if ( props.hasProperty( "submission-host" ) )
			{
				this.SubmissionHost = props.getString( "submission-host", string.Empty );
				updated = true;
			}
			if ( props.hasProperty( "source-name" ) )
			{
				this.SourceName = props.getString( "source-name", string.Empty );
				updated = true;
			}
			if ( props.hasProperty( "source-type" ) )
			{
				// Enum.Parse takes a member name or a numeric string; on any failure SourceType
				// keeps its old value, yet the message still counts as an update.
				try
				{
					this.SourceType = (WorkflowSourcetype)Enum.Parse( typeof( WorkflowSourcetype ), props.getString( "source-type", string.Empty ) );
				}
				catch { }
				updated = true;
			}
			if ( props.hasProperty( "spawn-value" ) )
			{
				this.SpawnValue = props.getString( "spawn-value", string.Empty );
				updated = true;
			}
			if ( props.hasProperty( "spawn-priority" ) )
			{
				this.SpawnPriority = props.getInt( "spawn-priority", 0 );
				updated = true;
			}
			if ( props.hasProperty( "seq-nr" ) )
			{
				this.SequenceNumber = props.getInt( "seq-nr", 0 );
				updated = true;
			}
			if ( props.hasProperty( "scheduling-state" ) )
			{
				this.SchedulingState = props.getInt( "scheduling-state", 0 );
				updated = true;
			}
			if ( props.hasProperty( "end-time" ) )
			{
				long endTimeStamp = props.getInt( "end-time", 0 );
				// A zero end time means the workflow has not ended and clears EndTime to null
				// rather than converting it.
				if ( endTimeStamp != 0 )
				{
					this.EndTime = StatusUtilities.UnixTimeStampToDateTime( endTimeStamp );
				}
				else
				{
					this.EndTime = default( DateTime? );
				}
				updated = true;
			}
			if ( props.hasProperty( "tasks" ) )
			{
				// Each entry under "tasks" is keyed by task ID; entries that are not nested
				// Properties are skipped.
				Properties tasksProps = props.getProperties( "tasks" );
				Dictionary<string,IProperty>.KeyCollection taskIds = tasksProps.getDict().Keys;
				foreach ( string taskID in taskIds )
				{
					if ( tasksProps.getDict()[ taskID ] is Properties == false ) continue;
					Properties taskProps = (Properties)tasksProps.getDict()[ taskID ];
					TaskState task = null;
					if ( this._tasks.TryGetValue( taskID, out task ) )
					{
						// For a known task, an empty Properties entry means removal: the task is
						// taken out of _tasks and disposed.
						if ( taskProps.getDict().Count > 0 )
						{
							task.UpdateData(taskProps);
						}
						else
						{
							if (this._tasks.Remove(taskID))
								task.Dispose();
						}
					}
					else
					{
						// An unknown ID always creates a task, even when its Properties entry is
						// empty.
						task = new TaskState( this, taskID );
						task.UpdateData( taskProps );
						this._tasks.Add( taskID, task );
						if ( newTasks == null )
							newTasks = new List<TaskState>();
						newTasks.Add( task );
					}
				}
				updated = true;
			}

			// Local time, not the time carried in the message.
			if ( updated )
				this._updateTimeStamp = System.DateTime.Now;

			return parentIdChanged;
		}

		#region IDisposable member

		/// <summary>
		/// Each task is disposed while iterating the keys; the dictionary is changed only by Clear
		/// after the loop, so enumeration is not disturbed. Handlers are not detached, so a second
		/// call raises OnDisposeWorkflowState again.
		/// </summary>
		public void Dispose()
		{
			TaskState task = null;
			foreach ( string taskKey in _tasks.Keys )
			{
				if ( this._tasks.TryGetValue( taskKey, out task ) )
				{
					task.Dispose();
				}
			}
			this._tasks.Clear();

			if ( this.OnDisposeWorkflowState != null )
			{
				this.OnDisposeWorkflowState( this );
			}
		}

		#endregion
	}
}
