using System;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// URL of a file, folder or share: file:///C%3a/dir/file, smb://domain;user:pwd@host:port/path,
    /// ftp://user:pwd@host:21/path, wiretap://host:7549/path. Path and user parts are kept escaped
    /// in Url; the static helpers read and replace one part of a URL string.
    /// </summary>
    [Serializable]
    public class UrlModel : INotifyPropertyChanged
    {
        public enum FileTypes { Unknown, File, Directory }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private string url = string.Empty;
        private FileTypes fileType = FileTypes.Unknown;
        private int sslMode = 1;

        public string Url
        {
            get { return url; }
            set
            {
                url = value ?? string.Empty;
                OnPropertyChanged("Url");
                OnPropertyChanged("LocalPath");
                OnPropertyChanged("UrlPwd");
                OnPropertyChanged("Name");
            }
        }

        /// <summary>Local path of a file URL (path &lt;-&gt; file URL).</summary>
        public string LocalPath
        {
            get { return PathFromFileUrl(url); }
            set { Url = FileUrlFromPath(value); }
        }

        /// <summary>
        /// Display form: the URL with its password shown as asterisks. Setting it back with the
        /// asterisks unchanged keeps the stored password; a plain path becomes a file URL.
        /// </summary>
        public string UrlPwd
        {
            get
            {
                string pwd = UrlPassword(url);
                return pwd.Length == 0 ? url : UrlNewPwd(url, new string('*', pwd.Length));
            }
            set
            {
                string text = FileUrlFromPath(value ?? string.Empty);
                string pwd = UrlPassword(text);
                string oldPwd = UrlPassword(url);
                if (oldPwd.Length != 0 && pwd == new string('*', oldPwd.Length))
                {
                    text = UrlNewPwd(text, oldPwd);
                }
                Url = text;
            }
        }

        /// <summary>Last path segment, or the host when the path is empty.</summary>
        public string Name
        {
            get
            {
                string path = UrlPath(url).TrimEnd('/');
                if (path.Length == 0)
                {
                    return UrlHost(url);
                }
                return path.Substring(path.LastIndexOf('/') + 1);
            }
        }

        public FileTypes FileType
        {
            get { return fileType; }
            set { fileType = value; OnPropertyChanged("FileType"); }
        }

        public int SslMode
        {
            get { return sslMode; }
            set { sslMode = value; OnPropertyChanged("SslMode"); }
        }

        public override bool Equals(object obj)
        {
            UrlModel other = obj as UrlModel;
            return other != null && other.url == url;
        }

        public override int GetHashCode()
        {
            return url.GetHashCode();
        }

        public override string ToString()
        {
            return url;
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region Static helpers

        private const string PathChars = "-._~!$&'()*+,=@/";
        private const string UserChars = "-._~!$&'()*+,=";

        /// <summary>
        /// C:\dir\file -> file:///C%3a/dir/file, \\host\share\x -> file://host/share/x, /tmp/x ->
        /// file:///tmp/x (the platform's separator becomes '/'). A string that already is a URL is
        /// returned as it is.
        /// </summary>
        public static string FileUrlFromPath(string path)
        {
            if (string.IsNullOrEmpty(path) || UrlScheme(path).Length != 0)
            {
                return path ?? string.Empty;
            }
            string p = path.Replace(Path.DirectorySeparatorChar, '/');
            if (p.StartsWith("//"))
            {
                p = p.Substring(2);
                int slash = p.IndexOf('/');
                string host = slash < 0 ? p : p.Substring(0, slash);
                return "file://" + host + Escape(slash < 0 ? "/" : p.Substring(slash), PathChars);
            }
            if (!p.StartsWith("/"))
            {
                p = "/" + p;
            }
            return "file://" + Escape(p, PathChars);
        }

        /// <summary>Reverse of FileUrlFromPath; a URL of another scheme is returned as it is.</summary>
        public static string PathFromFileUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || UrlScheme(url) != "file")
            {
                return url ?? string.Empty;
            }
            string host = UrlHost(url);
            string path = UrlPath(url);
            char sep = Path.DirectorySeparatorChar;
            if (host.Length != 0)
            {
                return (sep.ToString() + sep + host + path).Replace('/', sep);
            }
            if (path.Length >= 3 && path[0] == '/' && path[2] == ':' && char.IsLetter(path[1]))
            {
                path = path.Substring(1);
                sep = '\\';
            }
            return path.Replace('/', sep);
        }

        private struct Parts
        {
            public string Scheme, Domain, User, Pwd, Host, Port, Path;
        }

        private static Parts Parse(string url)
        {
            Parts parts = new Parts { Scheme = "", Domain = "", User = "", Pwd = "", Host = "", Port = "", Path = "" };
            string rest = url ?? string.Empty;
            int schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd > 0 && rest.Substring(0, schemeEnd).IndexOfAny(new char[] { '/', '\\', ':' }) < 0)
            {
                parts.Scheme = rest.Substring(0, schemeEnd).ToLowerInvariant();
                rest = rest.Substring(schemeEnd + 3);
            }
            else if (rest.StartsWith("//"))
            {
                rest = rest.Substring(2);
            }
            else
            {
                parts.Path = Unescape(rest);
                return parts;
            }
            int slash = rest.IndexOf('/');
            string authority = slash < 0 ? rest : rest.Substring(0, slash);
            parts.Path = slash < 0 ? "" : Unescape(rest.Substring(slash));
            int at = authority.LastIndexOf('@');
            if (at >= 0)
            {
                string user = authority.Substring(0, at);
                authority = authority.Substring(at + 1);
                int semi = user.IndexOf(';');
                if (semi >= 0)
                {
                    parts.Domain = Unescape(user.Substring(0, semi));
                    user = user.Substring(semi + 1);
                }
                int colon = user.IndexOf(':');
                if (colon >= 0)
                {
                    parts.Pwd = Unescape(user.Substring(colon + 1));
                    user = user.Substring(0, colon);
                }
                parts.User = Unescape(user);
            }
            int portColon = authority.LastIndexOf(':');
            if (portColon >= 0)
            {
                parts.Port = authority.Substring(portColon + 1);
                authority = authority.Substring(0, portColon);
            }
            parts.Host = authority;
            return parts;
        }

        private static string Build(Parts parts)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(parts.Scheme.Length != 0 ? parts.Scheme + "://" : "//");
            if (parts.User.Length != 0)
            {
                if (parts.Domain.Length != 0)
                {
                    sb.Append(Escape(parts.Domain, UserChars)).Append(';');
                }
                sb.Append(Escape(parts.User, UserChars));
                if (parts.Pwd.Length != 0)
                {
                    sb.Append(':').Append(Escape(parts.Pwd, UserChars));
                }
                sb.Append('@');
            }
            sb.Append(parts.Host);
            if (parts.Port.Length != 0)
            {
                sb.Append(':').Append(parts.Port);
            }
            sb.Append(Escape(parts.Path, PathChars));
            return sb.ToString();
        }

        private static string Escape(string text, string keep)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text ?? string.Empty))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || keep.IndexOf(c) >= 0))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("x2"));
                }
            }
            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text);
        }

        public static string UrlScheme(string url) { return Parse(url).Scheme; }
        public static string UrlHost(string url) { return Parse(url).Host; }
        public static string UrlPath(string url) { return Parse(url).Path; }
        public static string UrlUser(string url) { return Parse(url).User; }
        public static string UrlPassword(string url) { return Parse(url).Pwd; }
        public static string UrlDomain(string url) { return Parse(url).Domain; }
        public static string UrlSerivce(string url) { return Parse(url).Port; }

        public static string UrlNewScheme(string url, string scheme)
        {
            Parts p = Parse(url); p.Scheme = (scheme ?? "").ToLowerInvariant(); return Build(p);
        }

        public static string UrlNewHost(string url, string host)
        {
            Parts p = Parse(url); p.Host = host ?? ""; return Build(p);
        }

        public static string UrlNewPath(string url, string path)
        {
            Parts p = Parse(url);
            path = (path ?? "").Replace('\\', '/');
            p.Path = path.Length == 0 || path.StartsWith("/") ? path : "/" + path;
            return Build(p);
        }

        public static string UrlNewUser(string url, string user)
        {
            Parts p = Parse(url); p.User = user ?? ""; return Build(p);
        }

        public static string UrlNewPwd(string url, string pwd)
        {
            Parts p = Parse(url); p.Pwd = pwd ?? ""; return Build(p);
        }

        public static string UrlNewDomain(string url, string domain)
        {
            Parts p = Parse(url); p.Domain = domain ?? ""; return Build(p);
        }

        public static string UrlNewService(string url, string service)
        {
            Parts p = Parse(url); p.Port = service ?? ""; return Build(p);
        }

        #endregion
    }
}
