/*
 * Describes one browse format: a protocol string, a display name, labels for the browse-name and
 * path fields, and flags for the browse name, path, user, domain, password, port and SSL inputs.
 * It also builds a URL string from a UrlPickerModel. Both constructors go through Init, which
 * writes the fields directly, so no property-change notifications fire during construction.
 * Afterwards, each setter calls SendPropertyChanged only when the value actually changes.
 * ConstructUrl assembles the URL through a chain of UrlModel calls, each taking the URL built so
 * far and returning a new one.
 */
using System;
using System.IO;
using System.Linq;

namespace Obratia.Ico.DataModel
{
    public class BrowseFormatModel : DataModelBase
    {
        /// <summary>
        /// Set only through Init. The constructor without a port argument leaves it null.
        /// </summary>
        private string defaultPort;
        private bool hasBrowseName;
        private bool hasPath;
        private bool hasPort;
        private bool hasSSL;
        private bool hasPwd;
        private bool hasUser;
        private bool hasDomain;
        private bool isSelected;
        private string name;
        private string protocol;
        private string browseNameLabel; // label for browseName field
        private string pathLabel; // label for path field

        /// <summary>
        /// Flag order here is hasPort, hasSSL, then defaultPort.
        /// </summary>
        public BrowseFormatModel(
            string protocol,
            string name,
            bool hasBrowseName,
            string browseNameLabel,
            string pathLabel,
            bool hasPath,
            bool hasUser,
            bool hasDomain,
            bool hasPwd,
            bool hasPort,
            bool hasSSL,
            string defaultPort
            )
        {
            Init(
                protocol,
                name,
                hasBrowseName,
                browseNameLabel,
                pathLabel,
                hasPath,
                hasUser,
                hasDomain,
                hasPwd,
                hasPort,
                hasSSL,
                defaultPort);
        }

        /// <summary>
        /// The last two flags come as hasSSL, hasPort, the reverse of the other constructor. Init
        /// receives them by name, so each lands in its own field. Callers passing arguments by
        /// position must follow this order.
        /// </summary>
        public BrowseFormatModel(
            string protocol,
            string name,
            bool hasBrowseName,
            string browseNameLabel,
            string pathLabel,
            bool hasPath,
            bool hasUser,
            bool hasDomain,
            bool hasPwd,
            bool hasSSL,
            bool hasPort
            )
        {
            Init(
                protocol,
                name,
                hasBrowseName,
                browseNameLabel,
                pathLabel,
                hasPath,
                hasUser,
                hasDomain,
                hasPwd,
                hasPort,
                hasSSL,
                null);
        }

        public bool HasPath
        {
            get
            {
                return hasPath;
            }
            set
            {
                // Every setter in this class follows the same pattern: assigning an equal value
                // raises no notification.
                if (hasPath != value)
                {
                    hasPath = value;
                    SendPropertyChanged("HasPath");
                }
            }
        }

        public bool HasBrowseName
        {
            get
            {
                return hasBrowseName;
            }
            set
            {
                if (hasBrowseName != value)
                {
                    hasBrowseName = value;
                    SendPropertyChanged("HasBrowseName");
                }
            }
        }

        public bool HasPort
        {
            get
            {
                return hasPort;
            }
            set
            {
                if (hasPort != value)
                {
                    hasPort = value;
                    SendPropertyChanged("HasPort");
                }
            }
        }

        public bool HasSSL
        {
            get
            {
                return hasSSL;
            }
            set
            {
                if (hasSSL != value)
                {
                    hasSSL = value;
                    SendPropertyChanged("HasSSL");
                }
            }
        }

        public bool HasPwd
        {
            get
            {
                return hasPwd;
            }
            set
            {
                if (hasPwd != value)
                {
                    hasPwd = value;
                    SendPropertyChanged("HasPwd");
                }
            }
        }

        public bool HasUser
        {
            get
            {
                return hasUser;
            }
            set
            {
                if (hasUser != value)
                {
                    hasUser = value;
                    SendPropertyChanged("HasUser");
                }
            }
        }

        public bool HasDomain
        {
            get
            {
                return hasDomain;
            }
            set
            {
                if (hasDomain != value)
                {
                    hasDomain = value;
                    SendPropertyChanged("HasDomain");
                }
            }
        }

        /// <summary>
        /// Derived from Protocol with a case-sensitive comparison, so "File" counts as not local.
        /// The Protocol setter raises a change for this property too.
        /// </summary>
        public bool IsNotLocal
        {
            get
            {
                return Protocol != "file";
            }
        }

        /// <summary>
        /// The setter is private, and nothing in this class assigns it.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            private set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    SendPropertyChanged("IsSelected");
                }
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    SendPropertyChanged("Name");
                }
            }
        }

        public string PathLabel
        {
            get
            {
                return pathLabel;
            }
            set
            {
                if (pathLabel != value)
                {
                    pathLabel = value;
                    SendPropertyChanged("PathLabel");
                }
            }
        }

        public string Protocol
        {
            get
            {
                return protocol;
            }
            set
            {
                if (protocol != value)
                {
                    protocol = value;
                    SendPropertyChanged("Protocol");
                    // IsNotLocal has no field of its own, so its change has to be raised here
                    // whenever Protocol changes.
                    SendPropertyChanged("IsNotLocal");
                }
            }
        }

        public string DefaultPort
        {
            get
            {
                return defaultPort;
            }
            private set
            {
                if (defaultPort != value)
                {
                    defaultPort = value;
                    SendPropertyChanged("DefaultPort");
                }
            }
        }

        public string BrowseNameLabel
        {
            get
            {
                return browseNameLabel;
            }
            set
            {
                if (browseNameLabel != value)
                {
                    browseNameLabel = value;
                    SendPropertyChanged("BrowseNameLabel");
                }
            }
        }

        /// <summary>
        /// Writes fields rather than properties, so construction raises no change notifications.
        /// </summary>
        private void Init(
            string protocol,
            string name,
            bool hasBrowseName,
            string browseNameLabel,
            string pathLabel,
            bool hasPath,
            bool hasUser,
            bool hasDomain,
            bool hasPwd,
            bool hasPort,
            bool hasSSL,
            string defaultPort
            )
        {
            this.protocol = protocol;
            this.name = name;
            this.pathLabel = pathLabel;
            this.hasBrowseName = hasBrowseName;
            this.hasUser = hasUser;
            this.hasDomain = hasDomain;
            this.hasPwd = hasPwd;
            this.hasPort = hasPort;
            this.hasSSL = hasSSL;
            this.defaultPort = defaultPort;
            this.browseNameLabel = browseNameLabel;
            this.hasPath = hasPath;
        }

        /// <summary>
        /// Returns an empty string when the format has no browse name, when the picker model is
        /// empty, or when BrowseName is null.
        /// </summary>
        public string ConstructUrl(UrlPickerModel urlModel)
        {
            string url = "";
            string restOfPath = string.Empty;
            if (hasBrowseName && !urlModel.IsEmpty && urlModel.BrowseName != null)
            {
                // For "file", the browse name is turned into a URL as a path by
                // UrlModel.FileUrlFromPath. It is not split, so restOfPath stays empty.
                if (protocol == "file")
                {
                    url = UrlModel.FileUrlFromPath(urlModel.BrowseName);
                }
                else
                {
                    string host = urlModel.BrowseName;
                    // Splits a browse name such as "host/share/dir" into a host and the rest of
                    // the path.
                    if (host.Contains("/") || host.Contains("\\"))
                    {
                        string[] components = host.Split(new string[] { "/", "\\" }, StringSplitOptions.None);
                        string firstComponent = components[0];
                        // Trace for "host/share/dir": components[0] is "host", so restOfPath is
                        // "/share/dir", keeping its leading separator. For "/share", components[0]
                        // is "", so host becomes "" and restOfPath is the whole string.
                        restOfPath = host.Substring(firstComponent.Length, host.Length - firstComponent.Length);
                        host = firstComponent;
                    }

                    url = UrlModel.UrlNewHost("", host);
                }
                
                if (hasPath)
                {
                    // The path taken from the browse name is used only when Path is exactly
                    // string.Empty. Any other Path value, including null, is passed on as it is.
                    if (urlModel.Path == string.Empty && restOfPath != string.Empty)
                    {
                        url = UrlModel.UrlNewPath(url, restOfPath);
                    }
                    else
                    {
                        url = UrlModel.UrlNewPath(url, urlModel.Path);
                    }
                }

                // The scheme is set from protocol after host and path are in place. For "file" it
                // is applied to the URL that FileUrlFromPath returned.
                url = UrlModel.UrlNewScheme(url, protocol);

                // Domain and password are added only when a non-empty user name was added first.
                if ((hasUser) && (urlModel.UserName != null) && (urlModel.UserName.Length != 0))
                {
                    url = UrlModel.UrlNewUser(url, urlModel.UserName);
                    if ((hasDomain) && (!String.IsNullOrEmpty(urlModel.Domain)))
                    {
                        url = UrlModel.UrlNewDomain(url, urlModel.Domain);
                    }

                    if ((hasPwd) && (urlModel.UserPwd != null) && (urlModel.UserPwd.Length != 0))
                    {
                        url = UrlModel.UrlNewPwd(url, urlModel.UserPwd);
                    }
                }

                // The port string is applied through UrlNewService, and only when it is non-null
                // and non-empty.
                if ((hasPort) && (urlModel.Port != null) && (urlModel.Port.Length != 0))
                {
                    url = UrlModel.UrlNewService(url, urlModel.Port);
                }
            }

            return url;
        }
    }
}
