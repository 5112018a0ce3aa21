/*
 * Holds the observable state of one node: address, role flags, display name, slot count and icon.
 * Each setter stores the new value and calls SendPropertyChanged only when the value differs, so
 * assigning the same value again raises nothing. Assigning ID compares it with the local node ID
 * from UserDataHelper and marks the node local on a match. Assigning NodeState sets IconPath from
 * its machine info.
 */
using System;
using System.Linq;
using Obratia.Outrun.Utilities;

namespace Obratia.Ico.DataModel
{
	public class NodeModel : DataModelBase
	{
		private bool isFromBonjour;
		public bool IsFromBonjour {
			get { return this.isFromBonjour; }
			set { if (this.isFromBonjour != value) { this.isFromBonjour = value; SendPropertyChanged("IsFromBonjour"); } }
		}

		private string name = "Unnamed Node";
		public string Name {
			get { return this.name; }
			set { if (this.name != value) { this.name = value; SendPropertyChanged("Name"); } }
		}

		private bool isLocalNode;
		public bool IsLocalNode {
			get { return this.isLocalNode; }
			// Private, so only the ID setter sets it. It also notifies "DoesContainMyLocalNode" so
			// that bindings to that name refresh too.
			private set { if (this.isLocalNode != value) { this.isLocalNode = value; SendPropertyChanged("IsLocalNode");  SendPropertyChanged("DoesContainMyLocalNode"); } }
		}

		private string iconPath;
		public string IconPath {
			get { return this.iconPath; }
			set { if (this.iconPath != value) { this.iconPath = value; SendPropertyChanged("IconPath"); } }
		}

		private bool isPrivate;
		public bool IsPrivate {
			get { return this.isPrivate; }
			set { if (this.isPrivate != value) { this.isPrivate = value; SendPropertyChanged("IsPrivate"); } }
		}

		/// <summary>
		/// A string rather than a number, holding "?" until a value is assigned.
		/// </summary>
		private string numberOfSlots = "?";
		public string NumberOfSlots {
			get { return this.numberOfSlots; }
			set { if (this.numberOfSlots != value) { this.numberOfSlots = value; SendPropertyChanged("NumberOfSlots"); } }
		}

		private Obratia.Outrun.Properties nodeState;
		public Obratia.Outrun.Properties NodeState {
			get
			{
				return this.nodeState;

			} 
			set {
				if (this.nodeState != value)
				{
					nodeState = value;
					// Get machine icon
					if (nodeState.hasProperty("machine-info"))
					{
						Obratia.Outrun.Properties machineInfo = nodeState.getProperties("machine-info");
						// Case-sensitive match: a kernel-name containing "Darwin" picks the Mac
						// icon. Any other name, or a missing one read as empty, gives the Windows
						// icon.
						if (machineInfo.getString("kernel-name", string.Empty).Contains("Darwin"))
						{
							this.IconPath = "Images/MacIcon16.png";
						}
						else
						{
							this.IconPath = "Images/WindowsIcon16.png";
						}
					}

					// Raised after IconPath, so listeners see the icon change before the state
					// change.
					SendPropertyChanged("NodeState");
				}
			}
		}

		private string hostName;
		public string HostName {
			get { return this.hostName; }
			set
			{
				if (this.hostName != value) {
					this.hostName = value;
					SendPropertyChanged("HostName");
				}
			}
		}

		private string id;
		public string ID
		{
			get { return this.id; }
			set 
			{
				if (this.id != value)
				{
					this.id = value;

					// Look for the local node
					if (this.id == Obratia.Outrun.Utilities.UserDataHelper.Instance.LocalNodeID)
					{
						this.IsLocalNode = true;
					}

					SendPropertyChanged("ID");
				}
			}
		}

		private string host;
		public string Host
		{
			get { return this.host; }
			set
			{
				if (this.host != value)
				{
					this.host = value;
					SendPropertyChanged("Host");
				}
			}
		}
		private long port;
		public long Port
		{
			get { return this.port; }
			set
			{
				if (this.port != value)
				{
					this.port = value;
					SendPropertyChanged("Port");
				}
			}
		}
		private bool isMaster;
		public bool IsMaster
		{
			get { return this.isMaster; }
			set
			{
				if (this.isMaster != value)
				{
					this.isMaster = value;
					SendPropertyChanged("IsMaster");
				}
			}
		}

		private bool isBackup;
		public bool IsBackup
		{
			get { return this.isBackup; }
			set
			{
				if (this.isBackup != value)
				{
					this.isBackup = value;
					SendPropertyChanged("IsBackup");
				}
			}
		}
	}
}
