/*
 * Keeps the URL picker's fields as notifying string properties and turns them into a URL on
 * demand. UpdateURL picks a BrowseFormatModel and lets it build the URL text from this model. It
 * writes the result into the single UrlModel instance held here and mirrors its UrlPwd into the
 * label. Reading Url always runs UpdateURL first, while setting a field never does. Any of the
 * three controls may be null, and each is checked before use.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// Fields of the URL picker (format, host or local path, share/path, user, domain, password,
    /// port); UpdateURL builds Url from them with the selected BrowseFormatModel and shows it in
    /// the full URL label, password masked.
    /// </summary>
    public class UrlPickerModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly ComboBox browseFormatsComboBox;
        private readonly TextBox browseNameTextBox;
        private readonly Label fullUrlLabel;

        private ObservableCollection<BrowseFormatModel> browseFormats;
        /// <summary>
        /// Never null, because the Url setter swaps null for a new UrlModel.
        /// </summary>
        private UrlModel url = new UrlModel();
        private string browseName = string.Empty;
        private string bookmarkName = string.Empty;
        private string urlLabel = string.Empty;
        private string userName = string.Empty;
        private string userPwd = string.Empty;
        private string domain = string.Empty;
        private string port = string.Empty;
        private string path = string.Empty;

        public UrlPickerModel(ComboBox browseFormatsComboBox, TextBox browseNameTextBox, Label fullUrlLabel)
        {
            this.browseFormatsComboBox = browseFormatsComboBox;
            this.browseNameTextBox = browseNameTextBox;
            this.fullUrlLabel = fullUrlLabel;
        }

        public ObservableCollection<BrowseFormatModel> BrowseFormats
        {
            get { return browseFormats; }
            set { browseFormats = value; SendPropertyChanged("BrowseFormats"); }
        }

        /// <summary>The URL built from the fields (UpdateURL runs on each read).</summary>
        public UrlModel Url
        {
            get { UpdateURL(); return url; }
            // Replaces the instance that UpdateURL writes into; null becomes an empty UrlModel.
            set { url = value ?? new UrlModel(); SendPropertyChanged("Url"); }
        }

        /// <summary>
        /// These setters notify only on a real change, while BookmarkName and BrowseFormats notify
        /// on every assignment.
        /// </summary>
        public string BrowseName { get { return browseName; } set { Set(ref browseName, value, "BrowseName"); } }
        public string BookmarkName { get { return bookmarkName; } set { bookmarkName = value; SendPropertyChanged("BookmarkName"); } }
        public string UrlLabel { get { return urlLabel; } set { Set(ref urlLabel, value, "UrlLabel"); } }
        public string UserName { get { return userName; } set { Set(ref userName, value, "UserName"); } }
        public string UserPwd { get { return userPwd; } set { Set(ref userPwd, value, "UserPwd"); } }
        public string Domain { get { return domain; } set { Set(ref domain, value, "Domain"); } }
        public string Port { get { return port; } set { Set(ref port, value, "Port"); } }
        public string Path { get { return path; } set { Set(ref path, value, "Path"); } }

        /// <summary>
        /// Depends on BrowseName alone, so a name made only of spaces counts as not empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return String.IsNullOrEmpty(browseName); }
        }

        public void ClearFields()
        {
            // Fields are written directly and then notified by name. BookmarkName, UrlLabel and
            // the built URL are left as they were.
            browseName = string.Empty;
            path = string.Empty;
            userName = string.Empty;
            userPwd = string.Empty;
            domain = string.Empty;
            port = string.Empty;
            foreach (string name in new string[] { "BrowseName", "Path", "UserName", "UserPwd", "Domain", "Port" })
            {
                SendPropertyChanged(name);
            }
        }

        /// <summary>Builds Url (same instance) from the fields with the selected format; the
        /// fields themselves do not rebuild it, so parsing a URL into them leaves it intact.</summary>
        public void UpdateURL()
        {
            // The format is chosen in order: the combo box selection, else the format whose
            // Protocol equals UrlLabel, else the first format. With no combo selection and no
            // formats, Url is left unchanged.
            BrowseFormatModel format = browseFormatsComboBox != null ? browseFormatsComboBox.SelectedItem as BrowseFormatModel : null;
            if (format == null && browseFormats != null)
            {
                format = browseFormats.FirstOrDefault(f => f.Protocol == urlLabel) ?? browseFormats.FirstOrDefault();
            }
            if (format == null)
                return;
            // ConstructUrl receives this model, so it reads the current field values.
            url.Url = format.ConstructUrl(this);
            if (fullUrlLabel != null)
            {
                fullUrlLabel.Content = url.UrlPwd;
            }
        }

        private void Set(ref string field, string value, string name)
        {
            // != on strings compares by value and is case-sensitive; null and empty count as
            // different.
            if (field != value)
            {
                field = value;
                SendPropertyChanged(name);
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void SendPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
