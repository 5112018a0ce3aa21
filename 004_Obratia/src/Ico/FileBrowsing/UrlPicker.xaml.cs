/*
 * Window that hosts a UrlPickerControl and passes configuration and results straight through to
 * it. It keeps no state of its own. Each constructor calls InitializeComponent first, because that
 * creates urlPickerControl. It then calls Init with an optional starting URL, the window itself
 * and, in one overload, a bookmark name.
 */
using System.Windows;
using System.Windows.Controls;
using Obratia.Ico.DataModel;
using System.Web;

namespace Obratia.Ico.FileBrowsing
{
    /// <summary>
    /// Interaction logic for UrlPicker.xaml
    /// </summary>
    public partial class UrlPicker : Window
    {
        /// <summary>
        /// Forwards the window's Loaded event to the control with the same sender and arguments.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            urlPickerControl.Window_Loaded(sender ,e);
        }

        public UrlPicker()
        {
        InitializeComponent();
        // null means the picker starts without a URL.
        urlPickerControl.Init(null, this);
        }

        public UrlPicker(UrlModel defaultUrl)
        {
        InitializeComponent();
        urlPickerControl.Init(defaultUrl, this);
        }


        public UrlPicker(UrlModel defaultUrl, string bookmarkName)
            {
            InitializeComponent();
            urlPickerControl.Init(defaultUrl, this, bookmarkName);
            }


        #region PROPERTIES

        public bool ShowFiles
            {
            get
                {
                return urlPickerControl.ShowFiles;
                }
            set
                {
                // Writes only when the value differs, so setting the current value leaves the
                // control untouched.
                if (urlPickerControl.ShowFiles != value)
                    urlPickerControl.ShowFiles = value;
                }
            }


        public UrlPickerControl.PickType PickerPickType
            {
            set { urlPickerControl.PickerPickType = value; }
            get { return urlPickerControl.PickerPickType; }
            }


        /// <summary>
        /// Read from the control's model on each access, so it reflects the latest selection; there
        /// is no setter.
        /// </summary>
        public UrlModel SelectedUrl
            {
            get { return urlPickerControl.UrlPickerModel.Url; }
            }

        public bool OkSelected
            {
            set {urlPickerControl.OkSelected = value;}
            get {return urlPickerControl.OkSelected;}
            }

        public string BookmarkName
            {
            // Like SelectedUrl, this is read live from the control's model and cannot be set
            // through the window.
            get { return urlPickerControl.UrlPickerModel.BookmarkName; }
            }

       
        #endregion
    }
}
