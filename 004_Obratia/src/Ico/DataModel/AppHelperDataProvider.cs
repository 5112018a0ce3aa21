/*
 * Keeps one connection to a local helper process and turns its replies and notifications into the
 * application's cluster and plugin models. Connect builds a fresh ClusterConnection whose
 * OnConnected handler registers two directory tokens, starts a node search and releases a
 * semaphore that RestartApphelper waits on. SendCommand is the gateway for the request methods
 * further down: it sends synchronously and, if that fails, restarts the helper, reconnects and
 * retries once, shutting the application down if the retry also fails. Search notifications arrive
 * in the packet handler and are queued to the cluster model's dispatcher, where they add, move or
 * remove NodeModel and ClusterDataModel entries. The plugin methods read and write configuration
 * files through "read.config-file" and "write.config-file" and map their top-level keys to
 * PluginTypes values.
 */
using System;
using Obratia.Outrun;
using Obratia.Ico.DataModel;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.LocalSystem;
using Obratia.Outrun.Utilities.Logging;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Process = System.Diagnostics.Process;
using System.Windows;
using System.Windows.Threading;
namespace Obratia.Ico.DataModel
{
	using Properties = Obratia.Outrun.Properties;
	/// <summary>
	/// Singleton: the constructor is private and the only instance is exposed through Instance, so
	/// every caller shares one connection, one semaphore and one disconnect flag.
	/// </summary>
	public sealed class AppHelperDataProvider
	{
		/// <summary>
		/// Used as the cluster name for nodes whose text record carries no "cluster" entry; it is
		/// looked up once, when the singleton is built, so a later language change does not affect
		/// it.
		/// </summary>
		string privateNodesClusterName = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("MachinesWorkingAlone");
		
		private AppHelperDataProvider()
		{
			// Count 0 with a maximum of 1, so a WaitOne blocks until the OnConnected handler calls
			// Release; Connect replaces this instance anyway.
			semaphore = new System.Threading.Semaphore(0, 1);
		}
		
		#region Properties
		
		/// <summary>
		/// The live connection. It is null before Connect, after Disconnect, after an unrequested
		/// disconnect and after a failed connect attempt, and SendCommand treats null as "must
		/// reconnect".
		/// </summary>
		private ClusterConnection _connection;
        public ClusterConnection Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                _connection = value;
            }
        }
        
       /// <summary>
       /// When true, creating a new cluster entry from a notification also shows a tray message.
       /// </summary>
       private bool _showClusterNotifications = false;
		public bool ShowClusterNotifications
        {
        	get
            {
        		return _showClusterNotifications;
        	}
        	set
        	{
        		_showClusterNotifications = value;
        	}
        }
       
		/// <summary>
		/// Host and port remembered by Connect so ThreadedConnectToAppHelper can reach the same
		/// endpoint.
		/// </summary>
		string localAppHelperHost;
		string localAppHelperPort;
		
		/// <summary>
		/// Signalled by the OnConnected handler; only RestartApphelper waits on it.
		/// </summary>
		Semaphore semaphore;
		#endregion
	
		
		#region Members
		/// <summary>
		/// Stores the endpoint and builds a started connection through ThreadedConnectToAppHelper,
		/// whose exceptions reach the caller; otherwise it returns true without waiting for
		/// OnConnected. A new zero-count semaphore is created first so a later WaitOne only
		/// proceeds on this connection's OnConnected.
		/// </summary>
		public bool Connect ( string host, string port )
		{
			semaphore = new System.Threading.Semaphore(0, 1);
			
			localAppHelperHost = host;
			localAppHelperPort = port;
			
            Logger.Log(Logger.LogLevel.INFO, this, "Connecting Assistant: " + ClusterManagerModel.Instance.ToString());
            ThreadedConnectToAppHelper();
            
            // Yes it's obvious, but setting it this way so I can't miss it in testing...
			userDisconnect = false;

			return true;
		}
		
		/// <summary>
		/// Set by Disconnect so the disconnect handler leaves _connection alone; cleared again on
		/// every successful connect.
		/// </summary>
		bool userDisconnect;
		public bool Disconnect ()
		{
			// The flag is raised before the connection is stopped, so a disconnect event from that
			// stop does not also dispose and null the field.
			userDisconnect = true;
			
			if(_connection!=null)
			{
				_connection.Stop();
				_connection.Dispose();
				_connection=null;
			}
			
			return true;
		}
		
		/// <summary>
		/// Restarts the helper service (its error text is ignored), reconnects to the local default
		/// endpoint and then blocks, with no timeout, until the OnConnected handler releases the
		/// semaphore.
		/// </summary>
		public void RestartApphelper()
		{
			string errMsg = string.Empty;
			ServiceManager.RestartApphelper(out errMsg);
			Connect(AppDefines.LocalHostAddress, AppDefines.EpisodeApphelperPort);
			semaphore.WaitOne();
		}
		
		public Properties SendCommand ( string command, Properties commandArguments )
		{
			// Passes -1 as the timeout; its meaning is decided by SendSync.
			return this.SendCommand(command, commandArguments, -1);
		}
		
		public Properties SendCommand ( string command, Properties commandArguments, int milliTimeout )
		{
			// A null reply that arrives without an exception still counts as sent and is returned
			// as null.
			Properties retVal = null;
			
			bool sent = false;
			
			// First try just sending it
			if ( _connection != null )
			{
				// Any exception from the first attempt is swallowed and only marks the command as
				// not sent, which sends control to the restart path below.
				try
				{
					retVal = _connection.SendSync(PacketType.COMMAND, command, commandArguments, milliTimeout);
					sent = true;
				}
				catch
				{
				}
			}
			
			// if that didn't work, try to restart then initialize, and then resend the command
			if(!sent)
			{
				// Recovery path: restart the helper, reconnect to the local default endpoint and
				// resend once. Unlike RestartApphelper it does not wait on the semaphore, so the
				// retry is sent as soon as Connect returns.
				try
				{
					string errMsg = string.Empty;
					ServiceManager.RestartApphelper(out errMsg);
					Connect(AppDefines.LocalHostAddress, AppDefines.EpisodeApphelperPort);
					retVal = _connection.SendSync(PacketType.COMMAND, command, commandArguments, milliTimeout);
					
					// Logged at ERROR level even though the retry succeeded, so every forced
					// reconnection shows up in the error log.
					Obratia.Outrun.Utilities.Logging.Logger.Log(Logger.LogLevel.ERROR, this, "AppHelperDataProvider had to reconnect to the apphelper. Reconnection was successful.");
				}
				catch
				{
					// Cool, several folks on our team expose this message to the the user.  They decided that this was an acceptable
					// way to deal with an unrecoverable error.
					// The delegate shows the error and shuts the application down; only it, not SendCommand, names WPF types.
					new Action(() => {
					MessageBox.Show("Unable to connect to Episode Assistant, Episode must exit. Please contact Obratia Customer Service to report this error.",
					                "Error",
					                MessageBoxButton.OK,
					                MessageBoxImage.Hand);
					
					// Kill the app
					Application.Current.Shutdown();
					})();
					
					// After the message box and the shutdown request the original exception is
					// still rethrown, so callers such as LoadSubmission receive it in their own
					// catch blocks.
					throw;
				}
			}
			
			return retVal;
		}
		#endregion
		

		
		#region Object Methods
		public override string ToString ()
		{
			if ( "Apphelper, " + _connection != null )
			{
				return "";
			}
			else
			{
				return _connection.ToString();
			}
		}
		
		/// <summary>
		/// Runs when the connection reports it is connected. The same props object is reused, and
		/// its "token" and "path" keys are overwritten for the second directory. The search for the
		/// node service type must be started here, because its add, remove and update notifications
		/// feed the packet handler below.
		/// </summary>
		private void appHelperConnection_OnConnected ( ClusterConnection aClusterConnection )
		{
			Properties props = new Properties();
			props.set("token", "$USERMOVIEPATH$");
			props.set("path", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			_connection.Send(PacketType.COMMAND, "resolve.add.directory", props);
			
			props.set("token", "$USERDESKTOPPATH$");
			props.set("path", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
			_connection.Send(PacketType.COMMAND, "resolve.add.directory", props);
			
			Properties baseProps = new Properties();
			baseProps.set("service", "_episode-node._tcp");
			_connection.Send(PacketType.COMMAND, "bonjour.start-search", baseProps);
			
			// The semaphore's maximum is 1, so a second Release with no WaitOne in between would
			// throw SemaphoreFullException.
			semaphore.Release();
		}
		
		/// <summary>
		/// Only an unrequested disconnect disposes and drops the connection; the next SendCommand
		/// then finds it null and goes through its restart path.
		/// </summary>
		private void appHelperConnection_OnDisconnect ( ClusterConnection aClusterConnection )
		{
			// Attempts to reconnect are now integrated directly into SendCommand(), so we don't need to do an
			// explicit reconnect here.
			
			
			// If we're not deliberately disconnecting, null out our connection so that
			// it can be recreated when SendCommand() is called.
			if ( !userDisconnect && _connection != null )
			{
				this._connection.Dispose();
				this._connection = null;
			}

		}
		
		/// <summary>
		/// Dispatches on packet type and name. Every model change is wrapped in a delegate queued
		/// with Dispatcher.BeginInvoke, so the collections are changed on the cluster model's
		/// dispatcher thread and under a lock on ClusterDataModels. The handler itself always
		/// returns true.
		/// </summary>
		private bool appHelperConnection_OnPacketReceived ( ClusterConnection aClusterConnection, PacketType aType, string aName, Properties aProps )
		{
			if ( PacketType.ERROR == aType )
			{
				if ( aName.Equals("bonjour.start-search") && aProps.hasProperty("error") )
				{
					// Only a failed start of the search is reported, and only to the console;
					// other ERROR packets are ignored.
					Console.WriteLine("Couldn't start bonjour: " + aProps.getString("error", ""));
				}
			}
			else if ( PacketType.NOTE == aType )
			{
				if ( aName.Equals("bonjour.callback.service-added") )
				{
					// Service added: the entry is skipped only when it is this machine's own node
					// and marked private; every other node is found or created inside the cluster
					// named in its text record.
					ThreadStart threadStart = delegate {
						lock ( ClusterManagerModel.Instance.ClusterDataModels )
						{
							if ( aProps.hasProperty("text_record") )
							{
								Properties txtProps = aProps.getProperties("text_record");
								bool isPrivate = "yes" == txtProps.getString("private", "no");
								String fullName = aProps.getString("fullname", "");
								
								// Display name from the first dot-separated label with the literal
								// text \032 turned into spaces, e.g. fullname
								// "My\032Box._svc._tcp.local." gives "My Box".
								String hostName = fullName.Split('.')[0].Replace("\\032", " "); // Replace "\032" which is how spaces are encoded into the system in the name.
								
								String cluster = txtProps.getString("cluster", privateNodesClusterName);
								
								String id = txtProps.getString("id", string.Empty);
								String host = aProps.getString("host", string.Empty);
								// -1 when the record has no port.
								long port = aProps.getInt("port", -1);
								
								bool isBackup = txtProps.getString("backup", "no") == "yes";
								bool isMaster = txtProps.getString("master", "no") == "yes";
								
								// Absent or empty "tsp" leaves 0; any other text goes through
								// int.Parse, which throws FormatException if it is not a whole
								// number.
								int tsp = 0;
								var tspString = txtProps.getString("tsp", string.Empty);
								if (!string.IsNullOrEmpty(tspString))
									tsp = int.Parse (tspString);		
								
								ClusterDataModel tempCdm;
								
								if ( !id.Equals(UserDataHelper.Instance.LocalNodeID) || !isPrivate )
								{
									tempCdm = null;
									// The first cluster whose Name equals the advertised cluster
									// name, compared case-sensitively.
									foreach ( ClusterDataModel cdm in ClusterManagerModel.Instance.ClusterDataModels )
									{
										if ( cdm != null && cdm.Name.Equals(cluster) )
										{
											tempCdm = cdm;
											break;
										}
									}
									
									// Tsp and IsPrivateCluster are set only when the cluster is
									// created here; an existing cluster keeps the values it
									// already has.
									if ( tempCdm == null )
									{
										tempCdm = new ClusterDataModel();
										tempCdm.Name = cluster;
										tempCdm.Tsp = tsp;
										tempCdm.IsPrivateCluster = isPrivate;
										ClusterManagerModel.Instance.ClusterDataModels.Add(tempCdm);
										
										if (_showClusterNotifications) 
											MainApplicationWindow.ShowNotifyIconMessage(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("NewNetworkNodeFound"));
									}
									
									NodeModel tempNm = null;
									// Nodes are matched on the full service name stored in
									// HostName, not on the shorter display Name.
									foreach ( NodeModel nm in tempCdm.NodeModels )
									{
										if ( nm != null && nm.HostName.Equals(fullName) )
										{
											tempNm = nm;
											break;
										}
									}
									
									if ( tempNm == null )
									{
										tempNm = new NodeModel();
										tempCdm.NodeModels.Add(tempNm);
									}
									
									// Every add notification overwrites all of these fields, so a
									// repeated announcement refreshes an existing node.
									tempNm.HostName = fullName;
									tempNm.ID = id;
									tempNm.IsMaster = isMaster;
									tempNm.IsBackup = isBackup;
									tempNm.IsPrivate = isPrivate;
									tempNm.IsFromBonjour = true;
									
									tempNm.Name = hostName;
									tempNm.Host = host;
									tempNm.Port = port;
									
									// The "kernel" entry picks one of the two icon paths; any
									// value other than "Darwin", including none, gives the second.
									if ( txtProps.getString("kernel", string.Empty).Equals("Darwin") )
									{
										tempNm.IconPath = "Images/MacIcon16.png";
									}
									else
									{
										tempNm.IconPath = "Images/WindowsIcon16.png";
									}
									
									// With no current cluster, or only the not-connected
									// placeholder, the cluster holding this machine's own node id
									// becomes current.
									if ( ClusterManagerModel.Instance.CurrentCluster == null || (ClusterManagerModel.Instance.NotConnectedModel == ClusterManagerModel.Instance.CurrentCluster))
									{
										if ( id.Equals(UserDataHelper.Instance.LocalNodeID) )
										{
											ClusterManagerModel.Instance.CurrentCluster = tempCdm;
										}
									}
									
									bool containsThisNode = false;
									// Compares each display Name with ThisMachineName ignoring
									// case; the loop keeps going after a match but the result
									// cannot change.
									foreach ( NodeModel nm in tempCdm.NodeModels )
									{
										if ( nm.Name.Equals(ClusterManagerModel.Instance.ThisMachineName, StringComparison.CurrentCultureIgnoreCase) )
										{
											containsThisNode = true;
										}
									}
									
									// A master in a cluster that also lists this machine: if that
									// cluster is current it is connected and then deactivated and
									// re-activated; otherwise it replaces a non-private current
									// cluster.
									if ( tempNm.IsMaster )
									{
										if ( containsThisNode )
										{
											//Which is the master does not necessarily indicate which one is the active master.
											//However, the active master is the master and part of the cluster sharing task control and is therefore needed to connect to.
											if ( ClusterManagerModel.Instance.CurrentCluster == tempCdm )
											{
												ClusterManagerModel.Instance.CurrentCluster.Connect();
												tempCdm.Deactivate();
												tempCdm.Activate();
											}
											else if (!ClusterManagerModel.Instance.CurrentCluster.IsPrivateCluster)
											{
												ClusterManagerModel.Instance.CurrentCluster = tempCdm;
											}
										}
									}
								}
							}
						}
					};
					ClusterManagerModel.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, threadStart);
				}
				else if ( aName.Equals("bonjour.callback.service-removed") )
				{
					// Service removed: finds the first node whose HostName equals the removed
					// fullname, deletes it and deletes its cluster once empty.
					ThreadStart threadStart = delegate {
						lock ( ClusterManagerModel.Instance.ClusterDataModels )
						{
							String fullName = aProps.getString("fullname", "");
							
							bool hasBeenFound = false;
							int clusterIndex = 0;
							int nodeIndex = 0;
							// The breaks fire before either counter is incremented, so both
							// indices point at the match; e.g. a match in the third node of the
							// second cluster leaves clusterIndex 1 and nodeIndex 2.
							foreach ( ClusterDataModel cdm in ClusterManagerModel.Instance.ClusterDataModels )
							{
								nodeIndex = 0;
								foreach ( NodeModel nm in cdm.NodeModels )
								{
									if ( nm.HostName != null && nm.HostName == fullName )
									{
										hasBeenFound = true;
										break;
									}
									nodeIndex += 1;
								}
								
								if ( hasBeenFound )
								{
									break;
								}
								
								clusterIndex += 1;
							}
							
							if ( hasBeenFound )
							{
								ClusterManagerModel.Instance.ClusterDataModels[clusterIndex].NodeModels.RemoveAt(nodeIndex);
		
								if ( ClusterManagerModel.Instance.ClusterDataModels[clusterIndex].NodeModels.Count == 0 )
								{
									// When a cluster is removed, notify about it.
									ClusterManagerModel.Instance.ClusterDataModels[clusterIndex].IsSelected = false;
									ClusterManagerModel.Instance.ClusterDataModels.RemoveAt(clusterIndex);
								}
							}
						}
					};
					ClusterManagerModel.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, threadStart);
				}
				else if ( aName.Equals("bonjour.callback.txt-updated") )
				{
					// Text record updated: a private local node is removed from the lists; any
					// other node is refreshed, created if it is this machine's node, and moved
					// when its advertised cluster name changes.
					ThreadStart threadStart = delegate {
						lock ( ClusterManagerModel.Instance.ClusterDataModels )
						{
							if ( aProps.hasProperty("text_record") )
							{
								Properties txtProps = aProps.getProperties("text_record");
								
								bool isPrivate = "yes" == txtProps.getString("private", "no");
								
								String fullName = aProps.getString("fullname", "");
								String hostName = fullName.Split('.')[0].Replace("\\032", " ");  // Replace "\032" which is how spaces are encoded into the system in the name.
								
								String id = txtProps.getString("id", string.Empty);
								
								bool isBackup = txtProps.getString("backup", "no") == "yes";
								bool isMaster = txtProps.getString("master", "no") == "yes";
								
								String cluster = txtProps.getString("cluster", privateNodesClusterName);
								
								// Gives a private node with an empty cluster value the default
								// cluster name.
								if ( isPrivate && String.IsNullOrEmpty(cluster) )
								{
									cluster = privateNodesClusterName;
								}
								
								// Same search and removal as the service-removed branch, except
								// that an emptied cluster is removed without being deselected
								// first.
								if ( id.Equals(UserDataHelper.Instance.LocalNodeID) && isPrivate != false )
								{
									bool hasBeenFound = false;
									int clusterIndex = 0;
									int nodeIndex = 0;
									
									foreach ( ClusterDataModel cdm in ClusterManagerModel.Instance.ClusterDataModels )
									{
										nodeIndex = 0;
										foreach ( NodeModel nm in cdm.NodeModels )
										{
											if ( nm.HostName != null && nm.HostName == fullName )
											{
												hasBeenFound = true;
												break;
											}
											nodeIndex += 1;
										}
										
										if ( hasBeenFound )
										{
											break;
										}
										
										clusterIndex += 1;
									}
									
									if ( hasBeenFound )
									{
										ClusterManagerModel.Instance.ClusterDataModels[clusterIndex].NodeModels.RemoveAt(nodeIndex);
										if ( ClusterManagerModel.Instance.ClusterDataModels[clusterIndex].NodeModels.Count == 0 )
										{
											ClusterManagerModel.Instance.ClusterDataModels.RemoveAt(clusterIndex);
										}
									}
								}
								else
								{
									NodeModel tempNodeModel = null;
									ClusterDataModel tempClusterDataModel = null;
									
									// The inner break does not leave the outer loop, so if several
									// clusters hold the same HostName the last one found is kept.
									foreach ( ClusterDataModel cdm in ClusterManagerModel.Instance.ClusterDataModels )
									{
										foreach ( NodeModel nm in cdm.NodeModels )
										{
											if ( nm.HostName != null && nm.HostName.Equals(fullName) )
											{
												tempClusterDataModel = cdm;
												tempNodeModel = nm;
												break;
											}
										}
									}
									
									// Node not listed yet: look up, or create, the cluster named
									// in the record before deciding whether to add it.
									if ( tempNodeModel == null )
									{
										tempClusterDataModel = null;
										
										foreach ( ClusterDataModel cdm in ClusterManagerModel.Instance.ClusterDataModels )
										{
											if ( cdm.Name.Equals(cluster) )
											{
												tempClusterDataModel = cdm;
												break;
											}
										}
										
										if ( tempClusterDataModel == null )
										{
											tempClusterDataModel = new ClusterDataModel();
											tempClusterDataModel.Name = cluster;
											ClusterManagerModel.Instance.ClusterDataModels.Add(tempClusterDataModel);
											
											if (_showClusterNotifications) 
												MainApplicationWindow.ShowNotifyIconMessage(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("NewNetworkClusterFound"));
										}
										
										foreach ( NodeModel nm in tempClusterDataModel.NodeModels )
										{
											if ( nm.HostName.Equals(fullName) )
											{
												tempNodeModel = nm;
												break;
											}
										}
										
										// Only this machine's own node id is added here, copying
										// host, port and icon from the first node of PrivateNode,
										// which must hold at least one node. Unknown remote nodes
										// stay unlisted until a service-added notification.
										if ( tempNodeModel == null && id.Equals(UserDataHelper.Instance.LocalNodeID))
										{
											tempNodeModel = new NodeModel();
											tempNodeModel.ID = id;
											tempNodeModel.Host = ClusterManagerModel.Instance.PrivateNode.NodeModels[0].Host;
											tempNodeModel.Port = ClusterManagerModel.Instance.PrivateNode.NodeModels[0].Port;
											tempNodeModel.IconPath = ClusterManagerModel.Instance.PrivateNode.NodeModels[0].IconPath;
											tempClusterDataModel.NodeModels.Add(tempNodeModel);
										}
									}
									
									if ( tempNodeModel != null )
									{
										Console.WriteLine("Service Updated: " + aProps.getString("fullname", "") + ", on cluster: " + txtProps.getString("cluster", ""));
										
										tempNodeModel.HostName = fullName;
										tempNodeModel.Name = hostName;
										tempNodeModel.ID = id;
										tempNodeModel.IsMaster = isMaster;
										tempNodeModel.IsBackup = isBackup;
										tempNodeModel.IsFromBonjour = true;
										tempNodeModel.IsPrivate = isPrivate;
										
										// The advertised cluster differs from the one holding the
										// node: remove it, drop that cluster if it became empty,
										// then find or create the target cluster and add the node
										// there.
										if ( !tempClusterDataModel.Name.Equals(cluster) )
										{
											tempClusterDataModel.NodeModels.Remove(tempNodeModel);
											if ( tempClusterDataModel.NodeModels.Count == 0 )
											{
												ClusterManagerModel.Instance.ClusterDataModels.Remove(tempClusterDataModel);
											}
											
											tempClusterDataModel = null;
											
											foreach ( ClusterDataModel cdm in ClusterManagerModel.Instance.ClusterDataModels )
											{
												if ( cdm.Name.Equals(cluster) )
												{
													tempClusterDataModel = cdm;
													break;
												}
											}
											
											if ( tempClusterDataModel == null )
											{
												tempClusterDataModel = new ClusterDataModel();
												tempClusterDataModel.Name = cluster;
												ClusterManagerModel.Instance.ClusterDataModels.Add(tempClusterDataModel);
											}
											
											tempClusterDataModel.NodeModels.Add(tempNodeModel);
										}
										
										// The cluster's private flag follows this node's flag on
										// every update.
										tempClusterDataModel.IsPrivateCluster = isPrivate;
										
										// Stricter than the add path: the cluster becomes current
										// only for this machine's own node when it is not private
										// and is marked as backup.
										if ( ClusterManagerModel.Instance.CurrentCluster == null || (ClusterManagerModel.Instance.NotConnectedModel == ClusterManagerModel.Instance.CurrentCluster))
										{
											if ( id.Equals(UserDataHelper.Instance.LocalNodeID) && !isPrivate)
											{
												if ( isBackup )
												{
													ClusterManagerModel.Instance.CurrentCluster = tempClusterDataModel;
												}
											}
										}
										
										bool containsThisNode = false;
										foreach ( NodeModel nm in tempClusterDataModel.NodeModels )
										{
											if ( nm.Name.Equals(ClusterManagerModel.Instance.ThisMachineName, StringComparison.CurrentCultureIgnoreCase) )
											{
												containsThisNode = true;
											}
										}
										
										// Same master handling as in the service-added branch.
										if ( tempNodeModel.IsMaster )
										{
											if ( containsThisNode )
											{
												//Which is the master does not necessarily indicate which one is the active master.
												//However, the active master is the master and part of the cluster sharing task control and is therefore needed to connect to.
												if ( ClusterManagerModel.Instance.CurrentCluster == tempClusterDataModel )
												{
													ClusterManagerModel.Instance.CurrentCluster.Connect();
													tempClusterDataModel.Deactivate();
													tempClusterDataModel.Activate();
												}
												else if (!ClusterManagerModel.Instance.CurrentCluster.IsPrivateCluster)
												{
													ClusterManagerModel.Instance.CurrentCluster = tempClusterDataModel;
												}
											}
										}
									}
								}
							}
						}
					};
					ClusterManagerModel.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, threadStart);
				}
			}
			return true;
		}
		#endregion
		
		#region logging methods
		/// <summary>
		/// Forwards the connection's own log lines at VERBOSE level.
		/// </summary>
		private void connection_OnConnectionConnetionLogEntry(string message) {
			Logger.Log(Logger.LogLevel.VERBOSE, message);
		}
		#endregion
		
		/// <summary>
		/// Disposes any previous connection, builds a new one and starts it. The log handler is
		/// attached before Connect so messages from connecting are captured. The packet, connected
		/// and disconnect handlers are attached after Connect and before Start. On any exception
		/// the field is left null and the exception is rethrown to Connect's caller.
		/// </summary>
		private void ThreadedConnectToAppHelper()
		{
			// This clears the reference to support an attempt to restart the apphelper.
			if (null != _connection)
			{
				_connection.Dispose();
				_connection = null;
			}
			
			_connection = new ClusterConnection();

			 _connection.OnConnectionLogEntry += new ClusterConnection.ConnetionLogEntryHandler(connection_OnConnectionConnetionLogEntry);

			try {
				_connection.Connect(localAppHelperHost, localAppHelperPort);
				_connection.OnPacketReceived += new ClusterConnection.PacketHandler(this.appHelperConnection_OnPacketReceived);
				_connection.OnConnected += new ClusterConnection.ConnectedHandler(this.appHelperConnection_OnConnected);
				_connection.OnDisconnect += new ClusterConnection.DisconnectHandler(this.appHelperConnection_OnDisconnect);
				
				_connection.Start();
				
                // In case the user reconnects if the reference gets forgotten for the sake of fault tolerance down the road.
                userDisconnect = false;
                
			} catch (Exception e) {
				_connection = null;
				throw e;
			}
		}
		
		//Keep one point of entry into the classes responsible for the creation of collections of urls,
		//so that really messy code detailing types of properties need not be lumbered down by the data interface classes.
		
		#region Singleton Pattern
		private static readonly AppHelperDataProvider instance = new AppHelperDataProvider();
		/// <summary>
		/// The single instance, created when the type is first used.
		/// </summary>
		public static AppHelperDataProvider Instance {
			get {
				return instance;
			}
		}
		#endregion
		
		/// <summary>
		/// Reads a configuration file through the helper, chooses the model subclass from its
		/// top-level key, attaches the file's values and the helper's constraint info, then
		/// initializes it. A failed read or an undefined type throws. Errors from Initialize are
		/// swallowed, so a model may be returned partly set up.
		/// </summary>
		public PluginConfigurationModel CreatePluginConfigurationModelFromUrl(UrlModel url)
		{
			Properties valuesProperties;
			Properties configurationProperties;
			if (!LoadPluginConfiguration(url.Url, out configurationProperties, out valuesProperties))
				throw new Exception("Trying to load configuration, unable to read the configuration file.");
			PluginTypes pluginConfigurationType = ConfigurationTypeFromValuesProperties(valuesProperties);
			PluginConfigurationModel returnValue = null;
			switch (pluginConfigurationType) {
				case PluginTypes.filesource:
					returnValue = new SourcePluginConfigurationModel();
					break;
				case PluginTypes.monitorsource:
					returnValue = new MonitorPluginConfigurationModel();
					break;
				case PluginTypes.encoder:
					returnValue = new EncoderPluginConfigurationModel();
					break;
				case PluginTypes.destination:
					returnValue = new DestinationPluginConfigurationModel();
					break;
				case PluginTypes.iseqsource:
					returnValue = new ImageSequenceSourcePluginConfigurationModel();
					break;
				case PluginTypes.edlsource:
					returnValue = new EdlSourcePluginConfigurationModel();
					break;
				case PluginTypes.execute:
					returnValue = new ExecutePluginConfigurationModel();
					break;
				case PluginTypes.mail:
					returnValue = new MailPluginConfigurationModel();
					break;
				case PluginTypes.mbrencoder:
					returnValue = new MBREncoderPluginConfigurationModel();
					break;
				case PluginTypes.undefined:
					throw new Exception("Trying to load configuration, unable to extract type from Properties.");
			}

			//The whole values structure is duplicated here.
			//Creation code expects it to be under a "configuration" key and nested producing unnecessary extra unwrapping.
			//I chose not to change the creation code, but this is a discovered issue with the whole valuesProperties structure.
			Properties subValuesProperties = new Properties();
			// The first top-level entry holds the real content (for a file whose root key is
			// "task", the task's properties) and is placed one level down under "configuration".
			subValuesProperties.set("configuration", valuesProperties.GetKeyAndPropertyAt(0).Value);
			returnValue.ValuesProperty = subValuesProperties;
			returnValue.ConfigurationProperty = configurationProperties;
			
			try
			{
				returnValue.Initialize();
			}
			catch
			{
				// There was a problem creating the configuration model presumable from local configurations from missing plugins.
				// This avoids generating exception in the UI.
			}
			
			// A missing "name" gives "No Name", the value
			// UpdatePluginConfigurationModelNameFromPath looks for.
			if (subValuesProperties.getProperties("configuration") != null)
			{
				returnValue.Name = subValuesProperties.getProperties("configuration").getString("name", "No Name");
			}
			return returnValue;
		}
		
		/// <summary>
		/// These four wrappers cast the shared loader's result with "as", so they return null both
		/// on failure and on a type mismatch.
		/// </summary>
		public MonitorPluginConfigurationModel GetMonitorFromUrl(string url)
		{
			return GetSourceOrDestinationFromUrl(url, PluginTypes.monitorsource) as MonitorPluginConfigurationModel;
		}

		public SourcePluginConfigurationModel GetFileSourceFromUrl(string url)
		{
			 return GetSourceOrDestinationFromUrl(url, PluginTypes.filesource) as SourcePluginConfigurationModel;
		}
		
		public ImageSequenceSourcePluginConfigurationModel GetIseqSourceFromUrl(string url)
		{
			return GetSourceOrDestinationFromUrl(url, PluginTypes.iseqsource) as ImageSequenceSourcePluginConfigurationModel;
		}

		public DestinationPluginConfigurationModel GetDestinationFromUrl(string url)
		{
			return GetSourceOrDestinationFromUrl(url, PluginTypes.destination) as DestinationPluginConfigurationModel;
		}

        /// <summary>
        /// Asks the helper to parse the file at the path. A null reply or any exception, including
        /// one rethrown by SendCommand after a failed reconnect, is logged; the method then returns
        /// false with submission null.
        /// </summary>
        public bool LoadSubmission(string configurationFilePath, out Properties submission)
        {
            try
            {
                var properties = new Properties();
                properties.set("url", new Obratia.Outrun.PropertyString(configurationFilePath));

                submission = SendCommand("read.config-file", properties);
                if (submission == null)
                {
                    throw new Exception("Loading from apphelper failed, error unknown.");
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogLevel.ERROR, this,
                    "Unable to load plugin submission (" + configurationFilePath + "): " + ex);
            }
            
            submission = null;
            return false;
        }
        
        /// <summary>
        /// Same as the path overload, but sends the file's bytes under "file-content" instead of a
        /// "url".
        /// </summary>
        public bool LoadSubmission(PropertyBinary configurationFileContent, out Properties submission)
        {
            try
            {
                var properties = new Properties();
                properties.set("file-content", configurationFileContent);

                submission = SendCommand("read.config-file", properties);
                if (submission == null)
                {
                    throw new Exception("Loading from apphelper failed, error unknown.");
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogLevel.ERROR, this,
                    "Unable to load plugin submission from binary content (" + configurationFileContent + "): " + ex);
            }
            
            submission = null;
            return false;
        }

		/// <summary>
		/// Reads the file, rejects a null reply, a reply carrying "error" and an unrecognized type,
		/// then asks GetConstraints for the type's constraint info. On any failure both outputs are
		/// null and it returns false; the path is logged through UrlPwd, at ERROR without the
		/// exception and at INFO with it.
		/// </summary>
		bool LoadPluginConfiguration(string configurationFilePath, out Properties configuration, out Properties values )
		{
			try
			{
				Properties configurationProperties = new Properties();
				configurationProperties.set("url", new Obratia.Outrun.PropertyString(configurationFilePath));
				
				values = SendCommand("read.config-file", configurationProperties);
				
                if ( values == null )
                {
                    throw new Exception("read.config-file returned undefined error; path: " + configurationFilePath);
                }

				if (values.hasProperty("error"))
				{
					throw new Exception("read.config-file returned error: " +
					                    values.GetKeyAndPropertyAt(0).Value + " ; path: " + configurationFilePath);
				}
				PluginTypes pluginType=PluginTypes.undefined;
				pluginType = ConfigurationTypeFromValuesProperties(values);
				if (pluginType == PluginTypes.undefined)
				{
					throw new Exception("Could not get configuration type from: " + values.GetKeyAndPropertyAt(0).Key);
				}
				
				GetConstraints(values.GetKeyAndPropertyAt(0).Value as Properties, pluginType, out configuration);
			}
			catch (Exception ex)
			{
				UrlModel parse = new UrlModel();
				parse.Url = configurationFilePath;
				Logger.Log(Logger.LogLevel.ERROR, this, "Unable to load plugin configuration (" + parse.UrlPwd + "): ");
				Logger.Log(Logger.LogLevel.INFO, this, "Unable to load plugin configuration (" + parse.UrlPwd + "): " + ex);
				configuration = null;
                values = null;
                return false;
			}
			return true;
		}

		/// <summary>
		/// Submissions are written under the literal key "submission" rather than a plugin-type
		/// key.
		/// </summary>
		public void WriteSubmission(Properties submission, out Properties fileContent)
		{
			WriteConfiguration(submission, out fileContent, "submission");
		}
		
		/// <summary>
		/// Key comes from PropertyNameFromPluginType, which throws for types it does not map, such
		/// as edlsource.
		/// </summary>
		public void WriteConfiguration(Properties configuration, out Properties fileContent, PluginTypes type)
		{
			WriteConfiguration(configuration, out fileContent, PropertyNameFromPluginType(type));
		}

		public void WriteMonitor(Properties monitor, out Properties fileContent)
		{
			WriteConfiguration(monitor, out fileContent, PluginTypes.monitorsource);
		}
		
		/// <summary>
		/// Sends the configuration's first top-level value under the type key and asks for xml
		/// output; fileContent is whatever the helper returns. Any failure is logged and rethrown
		/// as a new Exception that carries the original's text.
		/// </summary>
		void WriteConfiguration(Properties configuration, out Properties fileContent, string type)
		{
			try
			{
				Properties requestPropertyObject = new Properties();
				requestPropertyObject.set(type, configuration.GetKeyAndPropertyAt(0).Value);
				requestPropertyObject.set("format", "xml");
				fileContent = SendCommand("write.config-file", requestPropertyObject);
			}
			catch (Exception ex)
			{
				string error = "Unable to genrate file content: " + ex;
				Logger.Log(Logger.LogLevel.ERROR, this, error);
				throw new Exception(error);
			}
		}
		
		/// <summary>
		/// Fetches the helper's constraint info for a configuration type. Monitor sources send the
		/// "url" found under "manager-configuration"; task-like types send their "plugin-id"; EDL
		/// sources get a local placeholder without a helper call. Unmapped types throw; otherwise
		/// the result is always true.
		/// </summary>
		public bool GetConstraints(Properties configurationProperties, PluginTypes configurationType, out Properties configuration)
		{
			switch (configurationType)
			{
				case PluginTypes.filesource:
					configuration = SendCommand("file-source.get-info", new Properties());
					break;
				case PluginTypes.monitorsource:
					Properties constraintProperties = new Properties();
					constraintProperties.set("url/path", configurationProperties.getProperties("manager-configuration").getString("url", string.Empty));
					configuration = SendCommand("monitor-source.get-info", constraintProperties);
					break;
				case PluginTypes.encoder:
				case PluginTypes.destination:
				case PluginTypes.execute:
				case PluginTypes.mail:
				case PluginTypes.mbrencoder:
					PropertyString pluginId = new PropertyString(configurationProperties.getString("plugin-id", ""));
					Properties pluginConfiguration = new Properties();
					pluginConfiguration.set("plugin-id", pluginId.Value);
					configuration = SendCommand("plugin.get-info", pluginConfiguration);
					break;
				case PluginTypes.edlsource:
					configuration = new Properties();
					configuration.set("edl-source", "");
					break;
				case PluginTypes.iseqsource:
					configuration = SendCommand("iseq-source.get-info", new Properties());
					break;
				default:
					throw new Exception("trying to get constraints for (not implemented): " + configurationType);
			}
			return true;
		}

		/// <summary>
		/// Builds a model for a location. Monitor sources and destinations ask the helper to
		/// describe the path, then fetch constraints and initialize the model. Image sequences and
		/// every other type load a bundled template file through
		/// CreatePluginConfigurationModelFromUrl. Any exception is logged and null is returned.
		/// </summary>
		PluginConfigurationModel GetSourceOrDestinationFromUrl(string url, PluginTypes type)
		{
			try
			{
				PluginConfigurationModel returnValue = null;
				if (type == PluginTypes.monitorsource || type == PluginTypes.destination)
				{
					Properties pathProperties = new Properties();
					pathProperties.set("url/path", new Obratia.Outrun.PropertyString(url));

					Properties sourceProperties = new Properties();
					if (type == PluginTypes.monitorsource)
					{
						returnValue = new MonitorPluginConfigurationModel();
						sourceProperties = SendCommand("help.get.monitor-source", pathProperties);
						if (sourceProperties.hasProperty("error"))
						{
							throw new Exception("help.get.monitor-source returned error: " +
							                    sourceProperties.GetKeyAndPropertyAt(0).Value + " ; path: " + url);
						}
					}
					else if (type == PluginTypes.destination)
					{
						returnValue = new DestinationPluginConfigurationModel();
						sourceProperties = SendCommand("help.get.destination-task", pathProperties);
						if (sourceProperties.hasProperty("error"))
						{
							throw new Exception("help.get.destination-task returned error: " +
							                    sourceProperties.GetKeyAndPropertyAt(0).Value + " ; path: " + url);
						}
					}

					if (type == PluginTypes.undefined)
					{
						throw new Exception("Could not get configuration type from: " + sourceProperties.GetKeyAndPropertyAt(0).Key);
					}

					Properties configuration;
					if (!GetConstraints(sourceProperties.GetKeyAndPropertyAt(0).Value as Properties, type, out configuration))
					{
						configuration = null;
					}

					Properties tempProperties = new Properties();
					//Set the configuration key to satisfy a consumer of this structure.
					tempProperties.set("configuration", sourceProperties.GetKeyAndPropertyAt(0).Value as Properties);
					sourceProperties = tempProperties;
					returnValue.ValuesProperty = sourceProperties;
					returnValue.ConfigurationProperty = configuration;

					returnValue.Initialize();
					
					// Update the PluginConfigurationModel Name Property if the PluginConfiguration has been setup without a predefined library.
					UpdatePluginConfigurationModelNameFromPath(returnValue, UrlModel.PathFromFileUrl(url));
				}
				else if (type == PluginTypes.iseqsource)
				{
					UrlModel iseqUrl = new UrlModel();
					// Template path is the executing assembly's directory joined with a fixed
					// backslash-separated relative path.
					iseqUrl.LocalPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + @"Resources\templates\tasks\sources\Image Sequence.epitask";
					returnValue = CreatePluginConfigurationModelFromUrl(iseqUrl);
				}
				else
				{
					if (type == PluginTypes.undefined)
					{
						throw new Exception("Could not get configuration type from: " + url);
					}

					UrlModel marchingUrl = new UrlModel();
					// Any other type, file sources included, is built from the file-list template.
					marchingUrl.LocalPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + @"Resources\templates\tasks\sources\File List.epitask";
					returnValue = CreatePluginConfigurationModelFromUrl(marchingUrl);
				}
				return returnValue;
			}
			catch (Exception ex)
			{
				UrlModel parse = new UrlModel();
				parse.Url = url;
				Logger.Log(Logger.LogLevel.ERROR, this, "Unable to load monitor (" + parse.UrlPwd + "): " + ex);
			}
			return null;
		}
		
		/// <summary>
		/// Renames only models still called "No Name" (any case) to the last element of the path.
		/// E.g. "/Share/Watch/" trims to "Share/Watch", splits on both separators and gives
		/// "Watch". An empty path gives "/"; a path of only slashes trims to an empty last element
		/// and keeps the path itself.
		/// </summary>
		private void UpdatePluginConfigurationModelNameFromPath(PluginConfigurationModel pluginConfigurationModel, string path)
		{
			if (pluginConfigurationModel.Name.Equals("No Name", StringComparison.InvariantCultureIgnoreCase))
			{
				if (String.IsNullOrEmpty(path))
				{
					pluginConfigurationModel.Name = "/";
				}
				else
				{
					char[] trimChars = {'/', '\\'};
					var trimmedPath = path.Trim(trimChars);
					string[] splitPath = trimmedPath.Split(new char[]{Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar});
					int numPathElements = splitPath.Length;
					pluginConfigurationModel.Name = splitPath.Length > 0 && !String.IsNullOrEmpty(splitPath[numPathElements - 1])?splitPath[numPathElements - 1]:path;
				}
			}
		}
		
		/// <summary>
		/// Reads the type from a "type" entry when present, otherwise from the first top-level key.
		/// </summary>
		PluginTypes ConfigurationTypeFromValuesProperties(Properties valuesProperties)
		{
			string name;
			if (valuesProperties.hasProperty("type"))
			{
				name = valuesProperties.getString("type", "");
			}
			else
			{
				KeyValuePair<string, IProperty> tempKeyAndProperty = valuesProperties.GetKeyAndPropertyAt(0);
				name = tempKeyAndProperty.Key;
			}
			
			switch (name)
			{
				case "monitor-source":
					return PluginTypes.monitorsource;
				case "file-source":
					return PluginTypes.filesource;
				case "task":
					// For "task" the plugin-id is tested for substrings in a fixed order, so an id
					// containing both "mbr" and "encoder" is classified as encoder because that
					// test comes first. An id matching none of them is undefined.
					string pluginId = (valuesProperties.GetKeyAndPropertyAt(0).Value as Properties).getString("plugin-id", "");
					if (pluginId.ToLower().Contains("encoder"))
					{
						return PluginTypes.encoder;
					}
					if (pluginId.ToLower().Contains("upload") || pluginId.ToLower().Contains("youtube"))//Stop trying to distinguish!
					{
						return PluginTypes.destination;
					}
					 if (pluginId.ToLower().Contains("mbr"))
					{
						return PluginTypes.mbrencoder;
					}
					 if (pluginId.ToLower().Contains ("execute")) {
					 	return PluginTypes.execute;
					 }
					 	if (pluginId.ToLower().Contains ("mail")) {
					 		return PluginTypes.mail;
					}
					 	return PluginTypes.undefined;
				case "edl-source":
					return PluginTypes.edlsource;
				case "iseq-source":
					return PluginTypes.iseqsource;
			}
			return PluginTypes.undefined;
		}
		
		/// <summary>
		/// Reverse mapping used when writing: all task-like types share the "task" key, and
		/// edlsource and undefined throw.
		/// </summary>
		string PropertyNameFromPluginType(PluginTypes pluginType)
		{
			switch (pluginType) {
				case PluginTypes.filesource:
					return "file-source";
				case PluginTypes.monitorsource:
					return "monitor-source";
				case PluginTypes.iseqsource:
					return "iseq-source";
				
				case PluginTypes.encoder:
				case PluginTypes.mbrencoder:
				case PluginTypes.destination:
				case PluginTypes.execute:
				case PluginTypes.mail:
					return "task";
					
				default:
					throw new Exception("No mapping for PluginType is available: " + pluginType);
			}
		}
		
		
	}
}
