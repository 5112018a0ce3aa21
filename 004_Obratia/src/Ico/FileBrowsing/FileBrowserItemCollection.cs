using System.Collections.Generic;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.FileBrowsing
{
    /// <summary>
    /// Drag and drop payload of a file browser: the URLs of the dragged items and who sent them.
    /// </summary>
    public class FileBrowserItemCollection
    {
        private readonly object sender;
        private readonly List<UrlModel> items = new List<UrlModel>();

        public FileBrowserItemCollection(object sender)
        {
            this.sender = sender;
        }

        public object Sender
        {
            get { return sender; }
        }

        public List<UrlModel> Items
        {
            get { return items; }
        }
    }
}
