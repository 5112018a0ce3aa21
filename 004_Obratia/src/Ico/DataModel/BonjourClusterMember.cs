/*
 * Keeps the advertised attributes of one node, keyed by NodeID, and reports their changes.
 * UpdateData reads each known key present in a property set and assigns it through a protected
 * setter. Each setter raises OnUpdateBonjourClusterMember with the property's name and type only
 * when the new value differs from the stored one. Keys absent from a set leave their values as
 * they were, so partial updates merge into the existing state. Dispose does no cleanup of its own
 * and only raises OnDisposeBonjourClusterMember.
 */
using System;
using System.Collections.Generic;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    public class BonjourClusterMember : IDisposable
    {
        /// <summary>
        /// Listeners receive the member, the changed property's name as written in its setter, and
        /// that property's type, and read the new value from the property itself.
        /// </summary>
        public delegate void BonjourClusterMemberUpdateHandler(BonjourClusterMember bcs, string propName, Type propType);
        public delegate void DisposeBonjourClusterMemberHandler(BonjourClusterMember bcs);
        public event DisposeBonjourClusterMemberHandler OnDisposeBonjourClusterMember;
        public event BonjourClusterMemberUpdateHandler OnUpdateBonjourClusterMember;

        /// <summary>
        /// Defaults hold until UpdateData meets the matching key: false flags, zero nodes, empty
        /// strings and empty lists.
        /// </summary>
        protected bool _isBackup = false;
        protected bool _isMaster = false;
        protected long _numNodes = 0;
        protected bool _tspCompatible = false;

        protected string _host = String.Empty;
        /// <summary>
        /// Updates replace these list objects rather than editing them, so a caller holding an
        /// earlier list keeps its old contents.
        /// </summary>
        protected List<String> _hostIPv4s = new List<string>();
        protected List<String> _hostIPv6s = new List<string>();
        protected String _os = String.Empty;
        protected String _port = String.Empty;
        /// <summary>
        /// Stays null until an UpdateData call finds at least one known key.
        /// </summary>
        protected DateTime? _updateTimeStamp = null;

        /// <summary>
        /// UpdateData runs here, before any caller can subscribe, so the initial values raise no
        /// update events.
        /// </summary>
        public BonjourClusterMember(String id, Obratia.Outrun.Properties props)
        {
            NodeID = id;
            UpdateData(props);
        }

        public string Host
        {
            get { return _host; }
            protected set 
            { 
                // Strings compare by value, so assigning equal text raises nothing.
                if (_host != value)
                {
                    _host = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "Host", typeof(string));
                    }
                }
            }
        }

        public List<String> HostIPv4s
        {
            get { return _hostIPv4s; }
            protected set
            {
                // Lists compare by reference; since UpdateData always builds a new list, the event
                // fires whenever the key is present, even when the entries are unchanged.
                if (_hostIPv4s != value)
                {
                    _hostIPv4s = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "HostIPv4s", typeof(List<string>));
                    }
                }
            }
        }

        public List<String> HostIPv6s
        {
            get { return _hostIPv6s; }
            protected set
            {
                if (_hostIPv6s != value)
                {
                    _hostIPv6s = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "HostIPv6s", typeof(List<string>));
                    }
                }
            }
        }

        public bool IsBackup
        {
            get { return _isBackup; }
            protected set
            {
                if (_isBackup != value)
                {
                    _isBackup = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "IsBackup", typeof(bool));
                    }
                    
                }
            }
        }

        public bool IsMaster
        {
            get { return _isMaster; }
            protected set
            {
                if (_isMaster != value)
                {
                    _isMaster = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "IsMaster", typeof(bool));
                    }
                    
                }
            }
        }

        /// <summary>
        /// Has no change event; the constructor sets it from the key the caller passed.
        /// </summary>
        public string NodeID { get; set; }

        public long NumNodes
        {
            get { return _numNodes; }
            protected set
            {
                if (_numNodes != value)
                {
                    _numNodes = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "NumNodes", typeof(long));
                    }
                }
            }
        }

        public string OS
        {
            get { return _os; }
            protected set
            {
                if (_os != value)
                {
                    _os = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "OS", typeof(string));
                    }
                    
                }
            }
        }

        public string Port
        {
            get { return _port; }
            protected set
            {
                if (_port != value)
                {
                    _port = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "Port", typeof(string));
                    }
                    
                }
            }
        }

        public bool TspCompatible
        {
            get { return _tspCompatible; }
            protected set
            {
                if (_tspCompatible != value)
                {
                    _tspCompatible = value;
                    if (OnUpdateBonjourClusterMember != null)
                    {
                        OnUpdateBonjourClusterMember(this, "TspCompatible", typeof(bool));
                    }

                }
            }
        }

        #region IDisposable Members

        // Implements IDisposable.
        public void Dispose()
        {
            // Only notifies listeners; the member's values and its subscribers stay in place.
            if (this.OnDisposeBonjourClusterMember != null)
            {
                this.OnDisposeBonjourClusterMember(this);
            }
        }
        #endregion //IDisposable Members
        
        /// <summary>
        /// Read-only; UpdateData sets it to the local time.
        /// </summary>
        public DateTime? UpdateTimeStamp
        {
            get { return _updateTimeStamp;  }
        }

        /// <summary>
        /// Each key is checked on its own in a fixed order, so events for one call arrive from host
        /// first to tsp-compatible last. Example: a set holding only "port" and "is-master" = true
        /// changes Port and IsMaster, raising events only if they differ, leaves every other value
        /// alone, and refreshes the timestamp.
        /// </summary>
        public void UpdateData(Outrun.Properties props)
        {

            bool dataUpdated = false;

            if (props.hasProperty("host"))
            {
                Host = props.getString("host", string.Empty);
                dataUpdated = true;
            }

            if (props.hasProperty("host-IPv4s"))
            {
                // Non-string items and null or empty strings are dropped; if getList returns null,
                // an empty list still replaces the old one.
                List <String> tempIPs = new List<string>();
                List<IProperty> propIPV4s = props.getList("host-IPv4s");
                if (propIPV4s != null)
                {
                    foreach (IProperty propIPv4 in propIPV4s)
                    {
                        PropertyString propStringIP = propIPv4 as PropertyString;
                        if (propStringIP != null && !string.IsNullOrEmpty(propStringIP.Value))
                        {
                            tempIPs.Add(propStringIP.Value);
                        }

                    }
                }
                HostIPv4s = tempIPs;
                dataUpdated = true;
            }

            if (props.hasProperty("host-IPv6s"))
            {
                List<String> tempIPv6s = new List<string>();
                List<IProperty> propIPV6s = props.getList("host-IPv6s");
                if (propIPV6s != null)
                {
                    foreach (IProperty propIPv6 in propIPV6s)
                    {
                        PropertyString propStringIPv6 = propIPv6 as PropertyString;
                        if (propStringIPv6 != null && !string.IsNullOrEmpty(propStringIPv6.Value))
                        {
                            tempIPv6s.Add(propStringIPv6.Value);
                        }

                    }
                }
                // Same filtering and replacement as the IPv4 list above.
                HostIPv6s = tempIPv6s;
                dataUpdated = true;
            }

            if (props.hasProperty("port"))
            {
                Port = props.getString("port", string.Empty);
                dataUpdated = true;
            }

            if (props.hasProperty("os"))
            {
                OS = props.getString("os", string.Empty);
                dataUpdated = true;
            }

            if (props.hasProperty("is-master"))
            {
                IsMaster = props.getBoolean("is-master", false);
                dataUpdated = true;                
            }

            if (props.hasProperty("is-backup"))
            {
                IsBackup = props.getBoolean("is-backup", false);
                dataUpdated = true;
            }

            if (props.hasProperty("num-nodes"))
            {
                NumNodes = props.getInt("num-nodes", 0);
                dataUpdated = true;
            }

            if (props.hasProperty("tsp-compatible"))
            {
                TspCompatible = props.getBoolean("tsp-compatible", false);
                dataUpdated = true;
            }

            // Counts keys seen, not values changed, so resending identical data still refreshes
            // the timestamp.
            if (dataUpdated)
                _updateTimeStamp = DateTime.Now;
        }
    }
}
