/*
 * Hosts a URL picking form beside a bookmark file browser and keeps the two in step. Init builds a
 * fixed, ordered list of browse formats and wires one UrlPickerViewModel as the shared DataContext
 * of the picker, the browser row and the bottom panel. It then fills the model's fields from a
 * starting URL and rebuilds the URL. When the user selects an item in the browser, GetSelectedUrl
 * reads it according to the pick type, UpdatedBrowseFormat splits it into the model's fields and
 * returns the matching format index, and the model rebuilds its URL. The password box is synced
 * with the model by hand in both directions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Ico.DataModel;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Shapes;

namespace Obratia.Ico.FileBrowsing
{
    public partial class UrlPickerControl : UserControl
    {
        /// <summary>
        /// Chooses which of the browser's selections GetSelectedUrl reads: the selected file, the
        /// selected folder, or the browser's general selected URL.
        /// </summary>
        public enum PickType {Folders, Files, FilesAndFolders};

        /// <summary>
        /// Read and written only through OkSelected; nothing in this control changes it on its own.
        /// </summary>
        private bool okSelected = false;
        /// <summary>
        /// Holds the form fields (path, user, domain, password, port, browse name) and the URL
        /// built from them; it is created in Init and can be replaced through UrlPickerModel.
        /// </summary>
        private UrlPickerModel model;

        /// <summary>
        /// Ordered list of supported schemes; positions in it are what GetBrowseFormat and
        /// UpdatedBrowseFormat return, so the entries must stay in file, smb, ftp, wiretap order.
        /// </summary>
        private ObservableCollection<BrowseFormatModel> browseFormats;

        // This flag just stores what they asked for directly from the user of this control class. It doesn't
        // get overridden
        private PickType pickType = PickType.FilesAndFolders;

        /// <summary>
        /// Setting this only stores the value; the form itself is filled from the URL passed to
        /// Init.
        /// </summary>
        public static readonly DependencyProperty DefaultUrlProperty =
            DependencyProperty.Register("DefaultUrl", typeof(UrlModel), typeof (UrlPickerControl),
                                        new UIPropertyMetadata(null, OnDefaultUrlPropertyChanged));

        /// <summary>
        /// Defaults to false, and WPF calls the change callback only when the value actually
        /// changes, so the panels keep their XAML visibility until this is set to a different
        /// value.
        /// </summary>
        public static readonly DependencyProperty BrowserVisibleProperty =
            DependencyProperty.Register("BrowserVisible", typeof (bool), typeof (UrlPickerControl),
                                        new UIPropertyMetadata(false, OnBrowserVisiblePropertyChanged));

        /// <summary>
        /// Passes no window, so the view model is created with a null window and no bookmark name
        /// is applied.
        /// </summary>
        public UrlPickerControl()
        {
            Init(null, null);
        }

        public UrlPickerControl(UrlModel defaultUrl)
        {
            Init(defaultUrl, null);
        }

        public int GetBrowseFormat(string url)
        {
            string urlScheme = UrlModel.UrlScheme(url);
            int retVal = 0;

            int count = 0;
            foreach (BrowseFormatModel model in this.browseFormats)
            {
                if (urlScheme == model.Protocol)
                {
                    retVal = count;
                    break;
                }

                count++;
            }

            return retVal;
        }

        /// <summary>
        /// An empty bookmark name means the model's BookmarkName is left untouched.
        /// </summary>
        public void Init(UrlModel defaultUrl, Window window)
        {
            Init(defaultUrl, window, String.Empty);
        }

        public void Init(UrlModel defaultUrl, Window window, string bookmarkName)
        {
            // Must run first, because the named elements used below (combo box, browser, password
            // box, panels) only exist once the XAML is loaded.
            InitializeComponent();

            this.browseFormats = new ObservableCollection<BrowseFormatModel>();
            // The order of these Add calls fixes the indices that the scheme checks in
            // UpdatedBrowseFormat rely on.
            this.browseFormats.Add(new BrowseFormatModel("file", "Local", true, "Path", "", false, false, false, false, false, false));
            this.browseFormats.Add(new BrowseFormatModel("smb", "Network share", true, "Host", "Share", true, true, true, true, false, false));
            this.browseFormats.Add(new BrowseFormatModel("ftp", "FTP", true, "Host", "Path", true, true, false, true,true, true, "21"));

            this.browseFormats.Add(new BrowseFormatModel("wiretap", "Autodesk", true, "Host", "Path", true, false, false, false, true, false, "7549"));

            // The index is chosen up front because the matching entry becomes the view model's
            // current format further down.
            int selectedIndex = 0;
            if (defaultUrl == null)
            {
                selectedIndex = this.GetBrowseFormat(null);
            }
            else
            {
                selectedIndex = this.GetBrowseFormat(defaultUrl.Url);
            }

            model = new UrlPickerModel(this.browseFormatsComboBox, this.browseName, this.fullUrl);
            model.BrowseFormats = this.browseFormats;
            // One view model is shared by the picker, the browser row and the bottom panel, so all
            // three bind to the same state; the Register result of each of its commands is added
            // to this control's CommandBindings.
            urlPicker.DataContext = new UrlPickerViewModel(model, bookmarkFileBrowser, window);
            UrlPickerViewModel pickerViewModel = (UrlPickerViewModel)urlPicker.DataContext;
            CommandBindings.Add(pickerViewModel.AddBookmarkCommand.Register(typeof(UrlPickerViewModel)));
            CommandBindings.Add(pickerViewModel.BrowseCommand.Register(typeof(UrlPickerViewModel)));
            CommandBindings.Add(pickerViewModel.CancelBookmarkCommand.Register(typeof(UrlPickerViewModel)));
            bookmarkFileBrowserRow.DataContext = urlPicker.DataContext;
            this.urlPickerBottom.DataContext = urlPicker.DataContext;


            (urlPicker.DataContext as UrlPickerViewModel).Model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(UrlPicker_PropertyChanged);

            ((UrlPickerViewModel)urlPicker.DataContext).CurrentBrowseFormatModel = this.browseFormats[selectedIndex];

            // Runs after the PropertyChanged subscription above, so a UserPwd change raised while
            // parsing the starting URL reaches the password box.
            UpdatedBrowseFormat(defaultUrl);

            // Rebuilds the URL once the fields and the current format are both in place.
            model.UpdateURL();

            // An empty name leaves whatever bookmark name the model already has.
            if (bookmarkName != string.Empty)
            {
                model.BookmarkName = bookmarkName;
            }
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property in WPF and cannot be bound, so this
        /// copies model password changes into the box by hand; the inequality check stops
        /// pwdText_PasswordChanged from writing the same value back in a loop.
        /// </summary>
        public void UrlPicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserPwd")
            {
                if (pwdText.Password !=
                    (pwdText.DataContext as UrlPickerViewModel).Model.UserPwd)
                {
                    pwdText.Password = (pwdText.DataContext as UrlPickerViewModel).Model.UserPwd;
                }
            }
        }


        public UrlModel DefaultUrl
        {
            get { return (UrlModel) GetValue(DefaultUrlProperty); }
            set { SetValue(DefaultUrlProperty, value); }
        }

        public static void OnDefaultUrlPropertyChanged(DependencyObject d,
                                                       DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Passes through to the embedded browser and writes only when the value differs.
        /// </summary>
        public bool ShowToolbar
        {
            get
            {
                // Dirty past sin, passing through
                return bookmarkFileBrowser.ShowToolbar;
            }
            set
            {
                if (bookmarkFileBrowser.ShowToolbar != value)
                {
                    bookmarkFileBrowser.ShowToolbar = value;      // Dirty past sin, passing through
                }
            }
        }

        public bool ShowFiles
        {
            get
            {
                // Dirty past sin, passing through
                return bookmarkFileBrowser.ShowFiles;
            }
            set
            {
                if (bookmarkFileBrowser.ShowFiles != value)
                {
                    bookmarkFileBrowser.ShowFiles = value;      // Dirty past sin, passing through
                }
            }
        }

        /// <summary>
        /// Setting this goes through OnBrowserVisiblePropertyChanged into ShowBrowser.
        /// </summary>
        public bool BrowserVisible
        {
            get { return (bool)GetValue(BrowserVisibleProperty); }
            set { SetValue(BrowserVisibleProperty, value); }
        }

        /// <summary>
        /// Unlike ShowBrowser, this uses Collapsed, so a hidden picker gives up its layout space.
        /// </summary>
        public bool UrlWizardVisible
        {
            get { return urlPicker.Visibility == Visibility.Visible; }
            set { urlPicker.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public static void OnBrowserVisiblePropertyChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {
            (d as UrlPickerControl).ShowBrowser((bool)e.NewValue);
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the layout space of the browser, browse button and
        /// bottom panel, so the rest of the form does not shift when they are hidden.
        /// </summary>
        public void ShowBrowser(bool editable)
        {

            bookmarkFileBrowser.Visibility = editable ? Visibility.Visible : Visibility.Hidden;
            browseButton.Visibility = editable ? Visibility.Visible : Visibility.Hidden;
            urlPickerBottom.Visibility = editable ? Visibility.Visible : Visibility.Hidden;
        }

        public PickType PickerPickType
        {
            get
            {
                return this.pickType;
            }
            set
            {
                this.pickType = value;
            }
        }

        /// <summary>
        /// Returns the model's current UrlModel; the string overload of UpdatedBrowseFormat swaps
        /// in a new instance, so the returned object can differ after each browser selection.
        /// </summary>
        public UrlModel SelectedUrl
        {
            get { return model.Url; }
        }

        public UrlPickerModel UrlPickerModel
        {
            get { return this.model; }
            set { this.model = value; }
        }


        public bool OkSelected
        {
            get
            {
                return this.okSelected;
            }
            set
            {
                this.okSelected = value;
            }
        }

        public int UpdatedBrowseFormat(string defaultUrl)
        {
            int selectedIndex = 0;

            if (defaultUrl != null)
            {
                model.Url = new UrlModel();
                model.Url.Url = defaultUrl;

                model.Path = UrlModel.UrlPath(defaultUrl);
                model.Path = model.Path.Trim(new char[] { '/' });

                model.UserName = UrlModel.UrlUser(defaultUrl);
                model.Domain = UrlModel.UrlDomain(defaultUrl);
                model.UserPwd = UrlModel.UrlPassword(defaultUrl);
                model.Port = UrlModel.UrlSerivce(defaultUrl);

                string urlScheme = UrlModel.UrlScheme(defaultUrl);
                // These indices must match the Add order in Init; file URLs show a local path as
                // the browse name, while the other schemes show the host.
                if (urlScheme == "file")
                {
                    selectedIndex = 0;
                    model.BrowseName = UrlModel.PathFromFileUrl(defaultUrl);
                }
                if (urlScheme == "smb")
                {
                    selectedIndex = 1;
                    model.BrowseName = UrlModel.UrlHost(defaultUrl);
                }
                if (urlScheme == "ftp")
                {
                    selectedIndex = 2;
                    model.BrowseName = UrlModel.UrlHost(defaultUrl);
                }
                if (urlScheme == "wiretap")
                {
                    selectedIndex = 3;
                    model.BrowseName = UrlModel.UrlHost(defaultUrl);
                }
            }

            return selectedIndex;
        }

        /// <summary>
        /// Same parsing as the string overload, but it stores the caller's UrlModel instance as
        /// model.Url instead of creating a new one.
        /// </summary>
        public int UpdatedBrowseFormat(UrlModel defaultUrl)
        {
            int selectedIndex = 0;

            if (defaultUrl != null)
            {
                model.Url = defaultUrl;

                model.Path = UrlModel.UrlPath(defaultUrl.Url);
                model.Path = model.Path.Trim(new char[] { '/' });

                model.UserName = UrlModel.UrlUser(defaultUrl.Url);
                model.Domain = UrlModel.UrlDomain(defaultUrl.Url);
                model.UserPwd = UrlModel.UrlPassword(defaultUrl.Url);
                model.Port = UrlModel.UrlSerivce(defaultUrl.Url);

                string urlScheme = UrlModel.UrlScheme(defaultUrl.Url);
                if (urlScheme == "file")
                {
                    selectedIndex = 0;
                    model.BrowseName = UrlModel.PathFromFileUrl(defaultUrl.Url);
                }
                if (urlScheme == "smb")
                {
                    selectedIndex = 1;
                    model.BrowseName = UrlModel.UrlHost(defaultUrl.Url);
                }
                if (urlScheme == "ftp")
                {
                    selectedIndex = 2;
                    model.BrowseName = UrlModel.UrlHost(defaultUrl.Url);
                }

                if (urlScheme == "wiretap")
                {
                    selectedIndex = 3;
                    model.BrowseName = UrlModel.UrlHost(defaultUrl.Url);
                }
            }

            return selectedIndex;
        }

        /// <summary>
        /// Returns an empty string when the relevant selection is missing; in Folders mode, a
        /// selected folder with no Url also counts as missing.
        /// </summary>
        public string GetSelectedUrl()
        {
            string url = string.Empty;

            switch (this.pickType)
            {
                case PickType.Files:
                    if (this.bookmarkFileBrowser.SelectedFileViewModel != null)
                    {
                        url = this.bookmarkFileBrowser.SelectedFileViewModel.Url.Url;
                    }
                    break;
                case PickType.FilesAndFolders:
                    if (this.bookmarkFileBrowser.SelectedUrl != null)
                    {
                        url = this.bookmarkFileBrowser.SelectedUrl.Url;
                    }
                    break;
                case PickType.Folders:
                    if ((this.bookmarkFileBrowser.SelectedFolderViewModel != null) && (this.bookmarkFileBrowser.SelectedFolderViewModel.Url != null))
                    {
                        url = this.bookmarkFileBrowser.SelectedFolderViewModel.Url.Url;
                    }
                    break;
            }

            return url;
        }

        /// <summary>
        /// An empty result means nothing usable is selected, so the form is left as it is.
        /// </summary>
        public void bookmarkFileBrowser_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string url = this.GetSelectedUrl();

            if (url != String.Empty)
            {
                int selectedIndex = this.UpdatedBrowseFormat(url);

                UrlPickerViewModel urlPickerViewModel = (UrlPickerViewModel)this.urlPicker.DataContext;
                // The flag is false only for this one assignment and set back to true right after,
                // so the format change driven by a browser selection is made with it off, while
                // every other format change sees it on.
                urlPickerViewModel.BrowseFormatUpdatesBrowser = false;
                urlPickerViewModel.CurrentBrowseFormatModel = this.browseFormats[selectedIndex];
                urlPickerViewModel.BrowseFormatUpdatesBrowser = true;

                // Rebuilds the URL after the fields and the format both reflect the new selection.
                model.UpdateURL();
            }
        }

        /// <summary>
        /// Same steps as the tree selection handler, but for the routed Selected event.
        /// </summary>
        public void bookmarkFileBrowser_Selected(object sender, RoutedEventArgs e)
        {
            string url = this.GetSelectedUrl();

            if (url != String.Empty)
            {
                int selectedIndex = this.UpdatedBrowseFormat(url);

                UrlPickerViewModel urlPickerViewModel = (UrlPickerViewModel)this.urlPicker.DataContext;
                urlPickerViewModel.BrowseFormatUpdatesBrowser = false;
                urlPickerViewModel.CurrentBrowseFormatModel = this.browseFormats[selectedIndex];
                urlPickerViewModel.BrowseFormatUpdatesBrowser = true;

                model.UpdateURL();
            }
        }

        /// <summary>
        /// Rebuilds the URL once the host window has loaded.
        /// </summary>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.model.UpdateURL();
        }

        /// <summary>
        /// Counterpart of UrlPicker_PropertyChanged: copies what the user types into the model,
        /// writing only on a difference so the two handlers do not keep re-setting each other.
        /// </summary>
        public void pwdText_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if ((pwdText.DataContext as UrlPickerViewModel).Model.UserPwd != pwdText.Password)
            {
                (pwdText.DataContext as UrlPickerViewModel).Model.UserPwd = pwdText.Password;
            }
        }
    }
}
