/*
 * Holds a progress snapshot read from a Properties bag and reports each field change to listeners.
 * UpdateData copies only the keys present in the bag into the matching properties. Each protected
 * setter compares the new value with the stored one and raises OnProgressInfoUpdate, with the
 * property name and type, only when they differ. The constructor feeds the first bag through the
 * same path. UpdateTimeStamp records the local time of the latest call that carried at least one
 * known key.
 */
using System;
using System.Collections.Generic;
using Obratia.Soa.Extensions;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
	using Properties = Obratia.Outrun.Properties;
	// properties:
	// activity=string
	// byte-count=int
	// constant-timestamp=double
	// current-time=double
	// events=dictionary
	// fraction=double
	// multipass-enabled=bool
	// multipass-last=bool
	// multipass-pass=int
	// realtime-ratio=double
	// start-time=double
	// timestamp=double
	// total-byte-count=int

	public class ProgressInfo
	{
		/// <summary>
		/// No handler can be attached yet when this runs, so the initial values raise no
		/// OnProgressInfoUpdate; code that needs the first snapshot must read the properties
		/// directly.
		/// </summary>
		public ProgressInfo(Properties props)
		{
			UpdateData(props);
		}

		/// <summary>
		/// propName is the C# property name, such as "Fraction", not the bag key "fraction";
		/// propType is that property's declared type.
		/// </summary>
		public delegate void ProgressInfoUpdateHandler(ProgressInfo pi, string propName, Type propType);

		public event ProgressInfoUpdateHandler OnProgressInfoUpdate;

		protected string _activity = string.Empty;
		public string Activity
		{
			get { return _activity; }
			protected set
			{
				if (_activity != value)
				{
					_activity = value;
					// Raised after the field is written, so a handler reading Activity sees the
					// new value; strings compare by content, so resending the same text raises
					// nothing.
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "Activity", typeof(string));
				}
			}
		}

		/// <summary>
		/// The bag keys byte-count and total-byte-count are read with getInt and the result is
		/// stored in this long.
		/// </summary>
		protected long _byteCount = 0;
		public long ByteCount
		{
			get { return _byteCount; }
			protected set
			{
				if (_byteCount != value)
				{
					_byteCount = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "ByteCount", typeof(long));
				}
			}
		}

		protected double _constantTimestamp = 0;
		public double ConstantTimestamp
		{
			get { return _constantTimestamp; }
			protected set
			{
				if (_constantTimestamp != value)
				{
					_constantTimestamp = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "ConstantTimestamp", typeof(double));
				}
			}
		}

		protected double _currentTime = 0;
		public double CurrentTime
		{
			get { return _currentTime; }
			protected set
			{
				if (_currentTime != value)
				{
					_currentTime = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "CurrentTime", typeof(double));
				}
			}
		}

		/// <summary>
		/// Replaced as a whole, never edited in place; the setter compares references, so each new
		/// list built by UpdateData counts as a change even when its entries match the old ones.
		/// </summary>
		protected List<EventInfo> _events = new List<EventInfo>();
		public List<EventInfo> Events
		{
			get { return _events; }
			protected set
			{
				if (_events != value)
				{
					_events = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "Events", typeof(List<EventInfo>));
				}
			}
		}

		protected double _fraction = 0;
		public double Fraction
		{
			get { return _fraction; }
			protected set
			{
				if (_fraction != value)
				{
					_fraction = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "Fraction", typeof(double));
				}
			}
		}

		protected long _multipassCount = 0;
		public long MultipassCount
		{
			get { return _multipassCount; }
			protected set
			{
				if (_multipassCount != value)
				{
					_multipassCount = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "MultipassCount", typeof(long));
				}
			}
		}

		protected bool _multipassEnabled = false;
		public bool MultipassEnabled
		{
			get { return _multipassEnabled; }
			protected set
			{
				if (_multipassEnabled != value)
				{
					_multipassEnabled = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "MultipassEnabled", typeof(bool));
				}
			}
		}

		protected bool _multipassLast = false;
		public bool MultipassLast
		{
			get { return _multipassLast; }
			protected set
			{
				if (_multipassLast != value)
				{
					_multipassLast = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "MultipassLast", typeof(bool));
				}
			}
		}

		protected double _realTimeRatio = 0;
		public double RealTimeRatio
		{
			get { return _realTimeRatio; }
			protected set
			{
				if (_realTimeRatio != value)
				{
					_realTimeRatio = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "RealTimeRatio", typeof(double));
				}
			}
		}

		protected double _startTime = 0;
		public double StartTime
		{
			get { return _startTime; }
			protected set
			{
				if (_startTime != value)
				{
					_startTime = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "StartTime", typeof(double));
				}
			}
		}

		protected double _timestamp = 0;
		public double Timestamp
		{
			get { return _timestamp; }
			protected set
			{
				if (_timestamp != value)
				{
					_timestamp = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "Timestamp", typeof(double));
				}
			}
		}

		protected long _totalByteCount = 0;
		public long TotalByteCount
		{
			get { return _totalByteCount; }
			protected set
			{
				if (_totalByteCount != value)
				{
					_totalByteCount = value;
					if (OnProgressInfoUpdate != null) OnProgressInfoUpdate(this, "TotalByteCount", typeof(long));
				}
			}
		}

		/// <summary>
		/// Stays null until an UpdateData call finds at least one known key; holds local time from
		/// DateTime.Now.
		/// </summary>
		protected Nullable<DateTime> _updateTimeStamp = null;
		public Nullable<DateTime> UpdateTimeStamp
		{
			get { return _updateTimeStamp; }
		}

		/// <summary>
		/// Merges a partial bag: absent keys leave their properties untouched, so a bag holding
		/// only "fraction" changes Fraction alone. Keys are applied in the order below, so handlers
		/// fired for earlier keys still see the old values of later properties. Unknown keys are
		/// ignored and do not set hasUpdate.
		/// </summary>
		public void UpdateData(Properties props)
		{
			bool hasUpdate = false;

			if (props.hasProperty("start-time"))
			{
				StartTime = props.getDouble("start-time", 0.0);
				hasUpdate = true;
			}

			if (props.hasProperty("current-time"))
			{
				CurrentTime = props.getDouble("current-time", 0.0);
				hasUpdate = true;
			}

			if (props.hasProperty("multipass-enabled"))
			{
				MultipassEnabled = props.getBoolean("multipass-enabled", false);
				hasUpdate = true;
			}

			if (props.hasProperty("multipass-last"))
			{
				MultipassLast = props.getBoolean("multipass-last", false);
				hasUpdate = true;
			}

			if (props.hasProperty("multipass-pass"))
			{
				MultipassCount = props.getInt("multipass-pass", 0);
				hasUpdate = true;
			}

			if (props.hasProperty("byte-count"))
			{
				ByteCount = props.getInt("byte-count", 0);
				hasUpdate = true;
			}

			if (props.hasProperty("total-byte-count"))
			{
				TotalByteCount = props.getInt("total-byte-count", 0);
				hasUpdate = true;
			}

			if (props.hasProperty("timestamp"))
			{
				Timestamp = props.getDouble("timestamp", 0.0);
				hasUpdate = true;
			}

			if (props.hasProperty("constant-timestamp"))
			{
				ConstantTimestamp = props.getDouble("constant-timestamp", 0.0);
				hasUpdate = true;
			}

			if (props.hasProperty("fraction"))
			{
				Fraction = props.getDouble("fraction", 0.0);
				hasUpdate = true;
			}

			if (props.hasProperty("realtime-ratio"))
			{
				RealTimeRatio = props.getDouble("realtime-ratio", 0.0);
				hasUpdate = true;
			}

			if (props.hasProperty("activity"))
			{
				Activity = props.getString("activity", string.Empty);
				hasUpdate = true;
			}

			// The events entry is a nested bag. Each value that is itself a Properties becomes one
			// EventInfo, and values of other kinds are skipped, so three entries with one plain
			// value yield a list of two. List order follows the enumeration of the dictionary's
			// keys.
			if (props.hasProperty("events"))
			{
				Properties events = props.getProperties("events");
				List<EventInfo> elist = new List<EventInfo>();
				Dictionary<string, Obratia.Outrun.IProperty> edict = events.getDict();
				foreach (string key in edict.Keys)
				{
					Properties evt = edict[key] as Properties;
					if (evt != null)
					{
						elist.Add(new EventInfo(evt));
					}
				}
				Events = elist;
				hasUpdate = true;
			}

			if (hasUpdate)
			{
				// Stamped even when every present key carried its old value and no change event
				// fired.
				_updateTimeStamp = DateTime.Now;
			}
		}
	}
}
