/*
 * Base node of the library tree: each item carries an image path, a name that subclasses may
 * redirect elsewhere, and an observable child collection that bound views follow.
 */
using System.Collections.ObjectModel;
using static Obratia.Ico.Editor.GraphNode;
namespace Obratia.Ico.Library.ViewModel
{
    public class LibraryItem : ViewModelBase
    {
        string imagePath;
        public string ImagePath
        {
            get
            {
                return imagePath;
            }
            set
            {
                imagePath = value;
            }
        }

        public ObservableCollection<LibraryItem> Children
        {
            get
            {
                return children;
            }
            set
            {
                children = value;
            }
        }

        /// <summary>
        /// Initialised per instance so every item starts with its own empty list rather than null.
        /// </summary>
        ObservableCollection<LibraryItem> children = new ObservableCollection<LibraryItem>();

        public virtual string Name { get; set; }
    }
}
