using System;
using System.Collections.Generic;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// BonjourCluster data structure. The Obratia Cluster Protocols create Bonjour
    /// records for themselves and for the cluster that they belong to.
    /// </summary>
    public class BonjourCluster : IDisposable
    {
        public delegate void DisposeBonjourClusterHandler(BonjourCluster bc);
        public delegate void UpdateBonjourClusterHandler(BonjourCluster bc);
        public event DisposeBonjourClusterHandler OnDisposeBonjourCluster;
        public event UpdateBonjourClusterHandler OnUpdateBonjourCluster;

        protected Dictionary<string, BonjourClusterMember> _members = new Dictionary<string, BonjourClusterMember>();

        public BonjourCluster(String name, Obratia.Outrun.Properties props)
        {
            ClusterName = name;
            UpdateData(props);
        }

        #region IDisposable Members

        public string ClusterName { get; set; }

        /// <summary>
        /// BonjourDataSource checks this after each update and disposes the cluster once its last
        /// member is removed.
        /// </summary>
        public bool IsEmpty { get { return _members.Count == 0; } }

        // Implements IDisposable.
        public void Dispose()
        {
            // dispose all the Cluster Members
            foreach (String key in _members.Keys)
            {
                BonjourClusterMember member = _members[key];
                member.Dispose();
            }

            // The keys are read first and the dictionary cleared afterwards, because removing
            // entries inside the foreach would break the enumeration.
            _members.Clear();

            if (this.OnDisposeBonjourCluster != null)
            {
                this.OnDisposeBonjourCluster(this);
            }
        }
        #endregion //IDisposable Members

        /// <summary>
        /// Update cluster with incremental changes.
        /// </summary>
        /// <param name="props"></param>
        public void UpdateData(Obratia.Outrun.Properties props)
        {
            bool updated = false;

            // the cluster members should be updated here.  this should
            // work for 0 to n cluster members.  if a cluster member is
            // already represnted by an object, then update the object,
            // otherwise, it is just a new member of the cluster, so 
            // create the object for it.
            Dictionary<String, IProperty> dict = props.getDict();
            foreach (String entryKey in dict.Keys)
            {
                Obratia.Outrun.Properties entryProps = (dict[entryKey] as Obratia.Outrun.Properties);
                if (entryProps != null)
                {
                    BonjourClusterMember bcm = null;
                    if (_members.TryGetValue(entryKey, out bcm))
                    {
                        // if there is an entry in the cluster members, then update it or remove it when empty.
                        bool removeClusterMember = true;
                        Obratia.Outrun.Properties bcmProps = entryProps;
                        if (bcmProps != null)
                        {
                            // An empty set is the removal signal. A non-empty set is merged into
                            // the existing member.
                            if (bcmProps.getDict().Count > 0)
                            {
                                bcm.UpdateData(bcmProps);
                                removeClusterMember = false;
                            }
                        }

                        if (removeClusterMember)
                        {
                            if (_members.Remove(entryKey) == true)
                            {
                                bcm.Dispose();
                                // The cluster update event fires only when membership changes.
                                // Changes to an existing member's fields are reported through that
                                // member's own event.
                                updated = true;
                            }
                        }
                    }
                    else
                    {
                        Obratia.Outrun.Properties bcmProps = entryProps;
                        // An empty set for an unknown ID still creates a member. It stays until a
                        // later empty set for that ID removes it.
                        bcm = new BonjourClusterMember(entryKey, bcmProps);

                        _members.Add(entryKey, bcm);
                        updated = true;
                    }
                }
            }

            if (updated && OnUpdateBonjourCluster != null)
            {
                OnUpdateBonjourCluster(this);
            }
        }
    }
}
