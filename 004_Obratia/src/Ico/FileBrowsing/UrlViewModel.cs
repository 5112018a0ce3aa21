using System;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.Editor
{
    /// <summary>
    /// One URL in a source's file list, selectable in the list.
    /// </summary>
    [Serializable]
    public class UrlViewModel : ViewModelBase
    {
        private UrlModel urlModel;
        private bool isSelected;

        public UrlViewModel()
        {
        }

        public UrlViewModel(UrlModel urlModel)
        {
            this.urlModel = urlModel;
        }

        public UrlModel UrlModel
        {
            get { return urlModel; }
            set { urlModel = value; SendPropertyChanged("UrlModel"); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    SendPropertyChanged("IsSelected");
                }
            }
        }
    }

    /// <summary>
    /// A URL listed in the preview window.
    /// </summary>
    [Serializable]
    public class PreviewUrlViewModel : UrlViewModel
    {
        public PreviewUrlViewModel(UrlModel urlModel) : base(urlModel)
        {
        }
    }
}
