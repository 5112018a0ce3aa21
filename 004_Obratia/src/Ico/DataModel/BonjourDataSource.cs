using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    /// <summary>
    /// BonjourDataSource encapsulates the query of the Bonjour clusters and private nodes
    /// </summary>
    public class BonjourDataSource
    {
        public delegate void NewBonjourClusterHandler(BonjourCluster bc);
        public delegate void NewBonjourPrivateNodeHandler(BonjourClusterMember bpn);
        public event NewBonjourClusterHandler OnNewBonjourCluster;
        public event NewBonjourPrivateNodeHandler OnNewBonjourPrivateNode;

        #region Worker threads and locks

        BackgroundWorker _inputWorker;

        // Handle incoming status updates with a Queue.
        Queue _inputQueue = new Queue();
        /// <summary>
        /// Auto-reset: one Set can wake the worker once for many queued packets, which is why the
        /// worker drains the whole queue each time.
        /// </summary>
        AutoResetEvent _inputSignal = new AutoResetEvent(false);

        #endregion //Worker threads and locks
    
        private Dictionary<string, BonjourCluster> _clusters = new Dictionary<String, BonjourCluster>();
        private Dictionary<string, BonjourClusterMember> _privates = new Dictionary<String, BonjourClusterMember>();
        
        public BonjourDataSource()
        {
            IsRunning = false;
        }

        public bool IsRunning { get; set; }

        /// <summary>
        /// Starts this instance, clearing and setting up as necessary to gather Bonjour messages
        /// from the tcpserver.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            // Must be set before anything is enqueued, because EnqueueStatusUpdate silently drops
            // packets while IsRunning is false.
            IsRunning = true;

            // Start the single worker thread that processes incoming events
            _inputWorker = new BackgroundWorker();
            _inputWorker.DoWork += new DoWorkEventHandler(ProcessInputQueue);
            _inputWorker.RunWorkerAsync(this);

            try
            {
                // clear any prior information that might be around.
                ClearClusters();
                // The clears travel through the queue like any other packet, so they run on the
                // worker in order, ahead of the initial status response.
                ClearPrivates();

                // if we are connected to a proxy, then we perform an initial status query of the 
                // bonjour elements of the system and the private nodes that are there.  once 
                // this occurs, then all following updates will come in as notify property updates.
                if (ClientProxyDataProvider.Instance.Connection != null)
                {
                    Properties cmdProps = new Properties();
                    // Synchronous query for the current state. Updates after this arrive as
                    // incremental packets through EnqueueStatusUpdate.
                    Obratia.Outrun.Properties respProps = ClientProxyDataProvider.Instance.SendCommandSync("proxy.status.bonjour", cmdProps);
                    EnqueueStatusUpdate(respProps);
                }
            }
            catch (Exception ex)
            {
                // Any failure here is swallowed and the worker keeps running with empty state.
                string msg = ex.Message;
            }
        }

        /// <summary>
        /// Stops this instance, clearing all bonjour clusters and private records, then 
        /// enqueuing a packet to stop further processing of incoming records.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            ClearClusters();
            ClearPrivates();

            Outrun.Properties termProps = new Outrun.Properties();
            termProps.set("stop-processing", true);
            // The stop packet is queued after the clears so they are processed first. IsRunning is
            // cleared only afterwards, because once it is false the enqueue would be ignored.
            EnqueueStatusUpdate(termProps);

            IsRunning = false;
            _inputWorker = null;
        }

        /// <summary>
        /// clear out the clusters by producing an enqueued update packet
        /// </summary>
        protected void ClearClusters()
        {
            // clear the shared clusters
            Properties clearProps = new Properties();
            clearProps.set("clear-clusters", true);
            EnqueueStatusUpdate(clearProps);
        }

        /// <summary>
        /// clear out the privates by producting an enqueued update packet.
        /// </summary>
        protected void ClearPrivates()
        {
            // clear the private nodes
            Properties clearProps = new Properties();
            clearProps.set("clear-privates", true);
            EnqueueStatusUpdate(clearProps);
        }

        /// <summary>
        /// Enqueues a following Bonjour Status packet for interpretation.
        /// </summary>
        /// <param name="update"></param>
        public void EnqueueStatusUpdate(Properties update)
        {
            // Packets arriving while stopped are discarded, not buffered.
            if (IsRunning)
            {
                lock (_inputQueue)
                {
                    _inputQueue.Enqueue(update);
                }
                // Signalled outside the lock so the worker can wake and take the lock without
                // waiting on this thread.
                _inputSignal.Set();
            }
        }

        /// <summary>
        /// This method extracts the queued update packets from the main loop, determines what should be updated, and
        /// notifies the BonjourDataSource that we have something to update.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ProcessInputQueue(object sender, DoWorkEventArgs e)
        {
            BonjourDataSource bds = e.Argument as BonjourDataSource;
            if (bds == null)
            {
                return;
            }

            // Read messages from the queue until it is empty
            while (true)
            {
                try
                {
                    // A signal from EnqueueStatusUpdate means that there's
                    // another update waiting in the Queue for processing.
                    bds._inputSignal.WaitOne();

                    // Read messages from the queue until it is empty.
                    lock (bds._inputQueue)
                    {
                        // The lock is held while each packet is processed and its events are
                        // raised. Producers block until the queue is drained, and handlers run on
                        // this worker thread while the lock is held.
                        while (bds._inputQueue.Count > 0)
                        {
                            // Each proxy status message is a property set, which is
                            // encapsulated as a Dictionary object.  We use Dictionary methods to
                            // locate the data we want.
                            Obratia.Outrun.Properties inputProps = bds._inputQueue.Dequeue() as Obratia.Outrun.Properties;
                            if (inputProps != null)
                            {
                                // A packet is handled by the first key it holds, in this order:
                                // clusters, privates, clear-clusters, clear-privates,
                                // stop-processing. Any other keys in the same packet are ignored.
                                if (inputProps.hasProperty("clusters"))
                                {
                                    // Handle cluster properties
                                    Obratia.Outrun.Properties clustersProps = inputProps.getProperty("clusters") as Obratia.Outrun.Properties;
                                    if (clustersProps != null)
                                    {
                                        Dictionary<string, IProperty> clustersDict = clustersProps.getDict();

                                        // access each cluster in the dictionary
                                        foreach (String key in clustersDict.Keys)
                                        {
                                            Obratia.Outrun.Properties clusterProps = clustersDict[key] as global::Obratia.Outrun.Properties;
                                            if (clusterProps != null)
                                            {
                                                // if the cluster has a current data model (BonjourCluster) then set the value from the message in the data model
                                                // otherwise, create a new data model and set the values from the message.  make sure to register the new entry in
                                                // the clusters.
                                                BonjourCluster bc = null;
                                                if (bds._clusters.TryGetValue(key, out bc))
                                                {
                                                    // An empty set for a known cluster removes it.
                                                    // Otherwise the update is applied, and the cluster
                                                    // is dropped if that left it with no members.
                                                    if (clusterProps.getDict().Count > 0)
                                                    {
                                                        bc.UpdateData(clusterProps);
                                                        // if the bonjour cluster has no members, then remove the bonjourcluster from the
                                                        // dictionary of bonjourclusters.

                                                        if (bc.IsEmpty && bds._clusters.Remove(key) == true)
                                                        {
                                                            bc.Dispose();
                                                        }
                                                    }
                                                    else if (bds._clusters.Remove(key) == true)
                                                    {
                                                        bc.Dispose();
                                                    }

                                                }
                                                else
                                                {
                                                    // A new cluster is announced only after it has been
                                                    // built with its first members and stored.
                                                    bc = new BonjourCluster(key, clusterProps);
                                                    bds._clusters.Add(key, bc);

                                                    // fire event off with new cluster object
                                                    if (bds.OnNewBonjourCluster != null)
                                                    {
                                                        bds.OnNewBonjourCluster(bc);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (inputProps.hasProperty("privates"))
                                {
                                    // Handle private node properties
                                    Obratia.Outrun.Properties privatesProps = inputProps.getProperty("privates") as Obratia.Outrun.Properties;
                                    if (privatesProps != null)
                                    {
                                        Dictionary<string, IProperty> privatesDict = privatesProps.getDict();

                                        // access each private node in the dictionary
                                        foreach (String key in privatesDict.Keys)
                                        {
                                            Obratia.Outrun.Properties privateProps = privatesDict[key] as global::Obratia.Outrun.Properties;
                                            if (privateProps != null)
                                            {
                                                // if the private node has a current data model (BonjourClusterMember) then set the value from the message in the data model
                                                // otherwise, create a new data model and set the values from the message.  make sure to register the new entry in
                                                // the private nodes.
                                                BonjourClusterMember bpn = null;
                                                if (bds._privates.TryGetValue(key, out bpn))
                                                {
                                                    // Standalone nodes follow the same rule as clusters:
                                                    // an empty set removes the node, and anything else
                                                    // is merged in.
                                                    if (privateProps.getDict().Count > 0)
                                                    {
                                                        bpn.UpdateData(privateProps);
                                                    }
                                                    else if (bds._privates.Remove(key) == true)
                                                    {
                                                        bpn.Dispose();
                                                    }

                                                }
                                                else
                                                {
                                                    bpn = new BonjourClusterMember(key, privateProps);
                                                    bds._privates.Add(key, bpn);

                                                    // fire event off with new private node object
                                                    if (bds.OnNewBonjourPrivateNode != null)
                                                    {
                                                        bds.OnNewBonjourPrivateNode(bpn);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (inputProps.hasProperty("clear-clusters"))
                                {
                                    // delete all the cluster entries
                                    foreach (String key in bds._clusters.Keys)
                                    {
                                        BonjourCluster bc = null;
                                        if (bds._clusters.TryGetValue(key, out bc))
                                        {
                                            bc.Dispose();
                                        }
                                    }
                                    // Cleared after the loop, because changing a dictionary while
                                    // enumerating its keys throws.
                                    bds._clusters.Clear();
                                }
                                else if (inputProps.hasProperty("clear-privates"))
                                {
                                    // delete all the private node entries
                                    foreach (String key in bds._privates.Keys)
                                    {
                                        BonjourClusterMember bpn = null;
                                        if (bds._privates.TryGetValue(key, out bpn))
                                        {
                                            bpn.Dispose();
                                        }
                                    }
                                    bds._privates.Clear();
                                }
                                else if (inputProps.hasProperty("stop-processing"))
                                {
                                    // leave any updates queued by a following Start for the next worker.
                                    if (bds._inputQueue.Count > 0)
                                    {
                                        bds._inputSignal.Set();
                                    }
                                    // finish the dequeuing action.  we are done here.
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from a handler or a malformed packet skips that packet; the
                    // worker wakes again to handle whatever is still queued.
                    bds._inputSignal.Set();
                }
            }
        }

    }
}
